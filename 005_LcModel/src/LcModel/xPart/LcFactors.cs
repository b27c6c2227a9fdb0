/*
 * Turns a series of year-stamped LcValues children into a 121-slot "gwpimpact" line of relative
 * factors. For each year from the node's Year to 120 years later, GetTargetFactors finds the
 * surrounding children and the fraction between them, and PosVal interpolates their GWP.
 * CalculateFactors divides that by the value at the starting year. The line is rebuilt on parent
 * changes, on InitMe and when a change bubbles through, and SummCalculatations adds nothing from
 * it.
 */
using System;
using System.Collections.Specialized;

namespace LcModel
{
    public class LcFactors : LcNode
    {
        #region Public Constructors

        #endregion Public Constructors

        #region Public Properties

        public LcResultValues Resultvalues
        {
            get
            {
                return _resultvalues;
            }
        }

        #endregion Public Properties

        #region Public Methods
        #endregion Public Methods

        #region Internal Constructors

        public LcFactors()
        {
            _resultvalues = new();
        }
        #endregion Internal Constructors

        #region Internal Methods
        /// <summary>
        /// Ignores which property changed, recomputes the line and raises a change with a null
        /// property name.
        /// </summary>
        protected override void ParentPropertyChanged(string propertyname, bool bubblethis = true)
        {
            CalculateFactors();
            RaisePropertyChanged(null);
        }

        public override void SummCalculatations(LcResultValues destination)
        {
            //fall through.
        }

        public override void OnChildrenChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            base.OnChildrenChanged(sender, e);
        }

        public override void InitMe()
        {
            CalculateFactors();
        }

        public override void Bubble(LcNode originator)
        {
            CalculateFactors();
            // Recomputed before passing the change on, so nodes reached by base.Bubble see the new
            // values.
            base.Bubble(originator);
        }

        #endregion Internal Methods

        #region Private Properties
        #endregion Private Properties

        #region Private Methods


        public override string Type
        {
            get
            {
                return "factors";
            }
        }

        /// <summary>
        /// Relies on _children being ordered by year: start is the last child at or before year,
        /// end is the first at or after it. Example: children 2020 and 2030 with year 2025 give pos
        /// 0.5, while year 2010 gives 2020 twice with pos 0.
        /// </summary>
        private (LcValues start, LcValues end, decimal pos) GetTargetFactors(int year)
        {
            if (_children.Count == 0)
            {
                return (null, null, 0);
            }

            (LcValues start, LcValues end, decimal pos) returnvalue = (null, null, 0);
            IEnumerable<LcNode> islower = _children.Where(x => x.Year <= year);
            IEnumerable<LcNode> ishigher = _children.Where(x => x.Year >= year);
            returnvalue.start = islower.Count() > 0 ? (LcValues)islower.Last() : (LcValues)_children.First();
            returnvalue.end = ishigher.Count() > 0 ? (LcValues)ishigher.First() : (LcValues)_children.Last();
            int? diff = returnvalue.end.Year - returnvalue.start.Year;
            if (diff == 0)
            {
                return returnvalue;
            }
            int? diffstartandme = year - returnvalue.start.Year;
            returnvalue.pos = ((decimal)diffstartandme.Value / (decimal)diff.Value);
            returnvalue.pos = Math.Clamp(returnvalue.pos, 0, 1);
            return returnvalue;
        }


        internal virtual void CalculateFactors()
        {
            if (Parent == null)
            {
                return;
            }

            // 121 slots: index i holds the factor for projectyear + i, from 0 to 120 years ahead.
            _resultvalues.Reset(121);
            int projectyear = Year.HasValue ? Year.Value : 0;
            (LcValues start, LcValues end, decimal pos) baseline = GetTargetFactors(projectyear);
            decimal baseline1 = PosVal(baseline.start?.GWP, baseline.end?.GWP, baseline.pos);
            //DO THE PROCESSING..
            LcValuesLine gwpimpactline = _resultvalues.GetLine("gwpimpact", 120);
            for (int i = 0; i <= 120; i++)
            {
                (LcValues start, LcValues end, decimal pos) factors2 = GetTargetFactors(i + projectyear);
                decimal pfactor2 = PosVal(factors2.start?.GWP, factors2.end?.GWP, factors2.pos);
                // The factor is GWP at that year over GWP at the starting year, e.g. 5 / 10 = 0.5.
                // A zero baseline gives 0 for the whole line instead of dividing by zero.
                gwpimpactline.Values[i] = baseline1 == 0 ? 0 : pfactor2 / baseline1;
            }
        }

        /// <summary>
        /// Linear blend, e.g. s 10, e 20, pos 0.25 gives 12.5. A missing side, including when there
        /// are no children at all, yields 1.
        /// </summary>
        private static decimal PosVal(decimal? s, decimal? e, decimal pos)
        {
            if (!s.HasValue || !e.HasValue)
            {
                return 1;
            }

            return s.Value * (1 - pos) + e.Value * pos;
        }

        #endregion Private Methods
    }
}
