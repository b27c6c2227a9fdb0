namespace LcModel
{
    public class LcAcquire:LcNode
    {

        public LcAcquire()
        {
            _haslocalresultvalues = true;
            _haslocalamount = true;
            _haslocalunitprice = true;
            _haslocallifetime = true;
            _haslocalsum = true;
            _haslocalstart = true;
            _haslocalend = true;
            _haslocaldescription = true;
            _eventyears = new System.Collections.Generic.List<int>();
        }

        public override void CalulateEventYears()
        {
            _eventyears.Clear();
            _eventyears.Add(Start ?? 0);
        }

        public override string CostType
        {
            get { return "acquire"; }
        }

        [System.Xml.Serialization.XmlIgnore]
        public override bool HasImpactOnCalculation
        {
            get
            {
                return (AcquisitionCost > 0);
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        public override decimal? AcquisitionCost
        {
            get { return OccurrenceCost; }
        }

        [System.Xml.Serialization.XmlIgnore]
        public override decimal? OccurrenceCost
        {
            get
            {
                if (_occurrencecost != null)
                {
                    return _occurrencecost;
                }
                return Amount * Unitprice;
            }
            set
            {
                SetValue(ref _occurrencecost, value, LcModel.Changes.PropId.OccurrenceCostAcquire);
            }
        }

    }
}
