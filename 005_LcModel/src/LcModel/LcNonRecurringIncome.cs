/*
 * Defines a one-off income node, marked as not an expense, with local sum, unit price, start and
 * description; it counts in the calculation only when its acquisition cost is above zero.
 */
namespace LcModel
{
    public class LcNonRecurringIncome:LcNode
    {

        public LcNonRecurringIncome()
        {
            _haslocalresultvalues = true;
            _isexpence = false;
            _haslocalsum = true;
            _haslocalunitprice = true;
            _haslocalstart = true;
            _haslocaldescription = true;
        }

        public override string CostType
        {
            get { return "nonrecurringincome"; }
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
