using System.Collections.Generic;

namespace LccByg3.Model
{
    /// <summary>
    /// The years (from the start of the period) at which a row's restore events fall.
    /// </summary>
    public class LcIntervals : List<int>
    {
        public LcIntervals()
        {
        }

        public LcIntervals(IEnumerable<int> years) : base(years)
        {
        }
    }
}
