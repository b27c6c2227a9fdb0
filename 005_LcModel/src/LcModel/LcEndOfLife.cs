using System.Xml.Serialization;

namespace LcModel
{
    public class LcEndOfLife:LcNode
    {
        public LcEndOfLife()
        {
            base._haslocaloccurrencecost = true;
            base._haslocalresultvalues = true;
            base._haslocaldescription = true;
            _eventyears = new System.Collections.Generic.List<int>();
        }

        public override void CalulateEventYears()
        {
            _eventyears.Clear();
            _eventyears.Add(End ?? 0);
        }

        public override string CostType
        {
            get { return "endoflife"; }
        }

        [XmlIgnore]
        public override bool HasImpactOnCalculation
        {
            get
            {
                return (OccurrenceCost != null && OccurrenceCost != 0);
            }
        }
    }
}
