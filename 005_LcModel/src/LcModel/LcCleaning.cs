using System.Xml.Serialization;

namespace LcModel
{
    public class LcCleaning:LcNode
    {
        public LcCleaning()
        {
            base._offsetyear = 1;
            base._haslocalresultvalues = true;
            base._haslocalfrequency = true;
            base._haslocalunitprice = true;
            base._haslocalsum = true;
            base._haslocalstart = true;
            base._haslocalend = true;
            base._haslocaldescription = true;
        }

        [XmlIgnore]
        public override bool HasImpactOnCalculation
        {
            get
            {
                return (CleaningCost > 0);
            }
        }

        public override string CostType
        {
            get { return "cleaning"; }
        }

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
