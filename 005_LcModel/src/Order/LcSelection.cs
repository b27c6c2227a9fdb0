/*
 * Node of type "selection" wrapping a fixed set of posting objects given at construction. Has*
 * properties report which posting kinds are present. RoundedPostings exposes the results of
 * LcPostingsUtils.RoundPostings for XML serialization under lcc or gwp elements, and
 * GetRoundedPostings does the same with a caller-given factor. Delete overrides do nothing, and
 * calculation updates re-announce Postings and Children.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace LcModel
{
    public class LcSelection : LcNode
    {
        public LcSelection()
        { 
        }


        /// <summary>
        /// Null after the parameterless constructor; the Has* properties then throw on the null
        /// sequence, while the rounding members return null.
        /// </summary>
        IEnumerable<object>? _postings;

        public LcSelection(IEnumerable<object> postings)
        {
            _postings = postings;
        }

        /// <summary>
        /// Wraps a single lcc postings object as a one-item list.
        /// </summary>
        public LcSelection(LccPostings singlepostings)
        {
            var postings = new List<object>();
            postings.Add (singlepostings);

            _postings = postings;
        }

        /// <summary>
        /// Stored in order: lcc first, then lca.
        /// </summary>
        public LcSelection(LccPostings postingslcc, LcaPostings postingslca)
        {
            var postings = new List<object>();
            postings.Add(postingslcc);
            postings.Add(postingslca);

            _postings = postings;
        }

        /// <summary>
        /// Each flag is a type test over the wrapped objects; row and area postings can only come
        /// in through the sequence constructor.
        /// </summary>
        public bool HasLcaPostings { get => _postings.Where(c => c is LcaPostings).Any(); }
        public bool HasLccPostings { get => _postings.Where(c => c is LccPostings).Any(); }
        public bool HasRowPostings { get => _postings.Where(c => c is LcRowPostings).Any(); }
        public bool HasAreaPostings { get => _postings.Where(c => c is LcAreaPostings).Any();  }
        /// <summary>
        /// No-op overrides, so a selection ignores delete requests for itself and its children.
        /// </summary>
        public override void DeleteMe()
        { }

        public override void DeleteChild(LcNode child, bool purge = true)
        { }

        public override string Type { get => "selection"; }

        /// <summary>
        /// Elements are named by runtime type: LccPostings as lcc and LcaPostings as gwp; the empty
        /// setter discards any value given to it.
        /// </summary>
        [XmlElementAttribute(ElementName = "lcc", Type = typeof(LccPostings))]
        [XmlElementAttribute(ElementName = "gwp", Type = typeof(LcaPostings))]
        public List<object>? RoundedPostings
        {
            get
            {
                if (_postings == null)
                    return null;

                var rounded = new List<object>();

                foreach (var p in _postings)
                {
                    // Null entries are skipped and the rest are rounded with factor 1.
                    if (p != null)
                        rounded.Add(LcPostingsUtils.RoundPostings(p, 1));
                }

                return rounded;

            }
            set {
            }
        }

        /// <summary>
        /// Same as RoundedPostings but with the caller's factor, passed straight to RoundPostings.
        /// </summary>
        public List<object>? GetRoundedPostings(decimal conversionFactor)
        {
            if (_postings == null)
                return null;

            var rounded = new List<object>();

            foreach (var p in _postings.Where(p => p != null))
            {
                
                    rounded.Add(LcPostingsUtils.RoundPostings(p, conversionFactor));
            }

            

            return rounded;

        }

        [XmlIgnore()]
        public IEnumerable<object>? Postings { get {

                return _postings;

            } }

        public override void CalculationWasUpdated()
        {
            base.CalculationWasUpdated();
            RaisePropertyChanged("Postings");
            RaisePropertyChanged("Children");
        }

    }
}
