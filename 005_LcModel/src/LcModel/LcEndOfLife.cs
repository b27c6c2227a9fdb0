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
