/*
 * Defines a supply node with local unit price, sum, start, end, units, index development and
 * source details, which counts in the calculation only when its supply cost is positive.
 */
using System.Xml.Serialization;

namespace LcModel
{
    public class LcSupply:LcNode
    {
        public LcSupply()
        {
            base._offsetyear = 1;
            base._hassourcedetails = true;
            base._haslocalresultvalues = true;
            base._haslocalunitprice = true;
            base._haslocalsum = true;
            base._haslocalstart = true;
            base._haslocalend = true;
            base._haslocalunits = true;
            base._haslocalindexdevelopment = true;
            base._haslocaldescription = true;
        }

        [XmlIgnore]
        public override bool HasImpactOnCalculation
        {
            get
            {
                return (SupplyCost > 0);
            }
        }

        public override string CostType
        {
            get { return "supply"; }
        }

        /// <summary>
        /// A Duration, when present, is the occurrence count; otherwise the parent's count is used.
        /// </summary>
        [XmlIgnore]
        public override int? OccurrenceCount
        {
            get
            {
                if (Duration != null)
                {
                    return Duration;
                }
                else
                {
                    return _parent?.OccurrenceCount;
                }
            }
        }

        /// <summary>
        /// Adds every year from Start (null taken as 0) up to but not including End, e.g. start 1
        /// and end 4 give 1, 2, 3; a null End leaves the list empty.
        /// </summary>
        public override void CalulateEventYears()
        {
            _eventyears.Clear();
            int x ;

            for (x = Start ?? 0; x < End; x++)
            {
                _eventyears.Add(x);
            }
        }
    }
}
