/*
 * Defines a one-off cost node with local sum, unit price, start and description, which takes part
 * in the calculation only when its acquisition cost is positive; null means no impact.
 */
namespace LcModel
{
    public class LcNonrecurringCost:LcNode
    {

        public LcNonrecurringCost()
        {
            _haslocalresultvalues = true;
            _haslocalunitprice = true;
            _haslocalsum = true;
            _haslocalstart = true;
            _haslocaldescription = true;

        }

        public override string CostType
        {
            get { return "nonrecurringcost"; }
        }

        [System.Xml.Serialization.XmlIgnore]
        public override bool HasImpactOnCalculation
        {
            get
            {
                return (AcquisitionCost > 0);
            }
        }



    }
}
