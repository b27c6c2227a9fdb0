/*
 * Defines a management cost node with local sum, start, end and description, which affects the
 * calculation only when its acquisition cost is above zero; a null cost compares as false.
 */
namespace LcModel
{
    public class LcManage:LcNode
    {

        public LcManage()
        {
            _offsetyear = 1;
            base._haslocalresultvalues = true;
            base._haslocalsum = true;
            base._haslocalstart = true;
            base._haslocalend = true;
            base._haslocaldescription = true;
        }


        public override string CostType
        {
            get { return "manage"; }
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
