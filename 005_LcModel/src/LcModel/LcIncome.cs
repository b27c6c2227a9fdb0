using System.Xml.Serialization;

namespace LcModel
{
    public class LcIncome:LcNode
    {
        public LcIncome()
        {
            base._offsetyear = 1;
            base._isexpence = false;
            base._haslocalresultvalues = true;
            base._haslocalunitprice = true;
            base._haslocalsum = true;
            base._haslocalstart = true;
            base._haslocalend = true;
            base._haslocaldescription = true;
        }

        public override string CostType
        {
            get { return "income"; }
        }

        [XmlIgnore]
        public override bool HasImpactOnCalculation
        {
            get
            {
                return (Income > 0);
            }
        }
    }
}
