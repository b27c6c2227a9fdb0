/*
 * Defines life-cycle model node types and a posting row that copies values out of a node.
 * Development nodes turn their yearly rate children into a table of 121 yearly factors. They
 * rebuild it on init, whenever their children change, and whenever a subscribed rate changes a
 * property; they then tell a parent development set, which calls NotifyVersions. The development
 * set divides the "discountrate" factors by the "inflationgeneral" factors and sums them into
 * annuity factors. Groups total the LCC and LCA postings of their flat rows, and the container
 * nodes add nothing in SummCalculatations.
 */
using System;
using System.Xml.Serialization;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Collections.Specialized;

#nullable enable
namespace LcModel
{
    /// <summary>
    /// A flat posting row read from one node. Which properties get filled depends on the level
    /// passed to the constructor, and every property that level does not touch stays null.
    /// </summary>
    public record LcRowPostings
    {
        string _type, _task;
        [XmlAttribute("sfb")]
        public string SfB { get; init; }
        [XmlAttribute("bimtypecode")]
        public string BIMTypeCode { get; init; }
        [XmlAttribute("forvaltningsklassifikation")]
        public string Forvaltningsklassifikation { get; init; }
        [XmlAttribute("bossinff")]
        public string BOSSINF { get; init; }
        [XmlAttribute("label")]
        public string Label { get; init; }
        [XmlAttribute("type")]
        public string Type { get; set; }
        [XmlAttribute("variant")]
        public string Variant { get; init; }
        [XmlAttribute("description")]
        public string Description { get; init; }
        [XmlAttribute("amount")]
        public decimal? Amount { get; init; }
        [XmlAttribute("units")]
        public string Units { get; init; }
        [XmlAttribute("unitprice")]
        public decimal? UnitPrice { get; init; }
        [XmlAttribute("sum")]
        public decimal? Sum { get; init; }
        [XmlAttribute("percent")]
        public decimal? Percent { get; init; }
        [XmlAttribute("occurencecost")]
        public decimal? OccurenceCost { get; init; }
        [XmlAttribute("lifetime")]
        public decimal? Lifetime { get; init; }
        [XmlAttribute("interval")]
        public decimal? Interval { get; init; }
        [XmlAttribute("frequency")]
        public decimal? Frequency { get; init; }
        [XmlAttribute("netpresentvalue")]
        public decimal? NetPresentValue { get; init; }
        [XmlAttribute("annuityvalue")]
        public decimal? AnnuityValue { get; init; }
        [XmlAttribute("gwpprice")]
        public decimal? GwpPrice { get; init; }
        /// <summary>
        /// Each level reads a different part of the node, so a caller needs one instance per level
        /// to collect all of a node's data.
        /// </summary>
        public LcRowPostings(LcNode r, int level)
        {
            switch (level)
            {
                case 0:
                    Label = r.Label;
                    Description = r.Description;
                    // The two strings are joined with nothing between them, so Task "paint" and
                    // Material "oak" give "paintoak".
                    Variant = r.Task + r.Material;
                    // When the node has no attribute set, this and the next three codes come out
                    // null.
                    SfB = r.Attributes?.GetChildCodeByName("SfB");
                    BIMTypeCode = r.Attributes?.GetChildCodeByName("BIMTypeCode");
                    BOSSINF = r.Attributes?.GetChildCodeByName("BOSSINF");
                    Forvaltningsklassifikation = r.Attributes?.GetChildCodeByName("Forvaltningsklassifikation");

                    // The LCC totals are copied only when postings have been calculated; otherwise
                    // the three values stay null.
                    if (r.Results.PostingsLcc != null)
                    {
                        NetPresentValue = r.Results.PostingsLcc.NetPresentValue;
                        AnnuityValue = r.Results.PostingsLcc.AnnuityValue;
                        GwpPrice = r.Results.PostingsLcc.GwpPrice;
                    }

                    break;
                // Amount, price, sum, lifetime and description come from the first child, but Type
                // and Units come from the node itself.
                case 1:
                    Type = r.Type;
                    Amount = r.FirstChild?.Amount;
                    UnitPrice = r.FirstChild?.Unitprice;
                    Units = r.Units;
                    Sum = r.FirstChild?.Sum;
                    // The cast to decimal runs only when a lifetime exists, so a missing lifetime
                    // stays null.
                    Lifetime = r.FirstChild?.Lifetime is not null ? (decimal)r.FirstChild.Lifetime : null;
                    Description = r.FirstChild?.Description;
                    // Frequency is copied only for cleaning children and stays null for every
                    // other child type.
                    if (r.FirstChild is LcCleaning) Frequency = r.FirstChild?.Frequency;
                    break;
                case 2:
                    // Levels 2 and 3 read the same fields from two different LcMaintain
                    // descendants, chosen by the argument pairs (0,0) and (1,0).
                    var m = r.GetDecendantOfType<LcMaintain>(0, 0);
                    Type = "maintain";
                    OccurenceCost = m?.OccurrenceCost;
                    Interval = m?.Interval is not null ? (decimal)m.Interval : null;
                    Percent = m?.CalulatedPercentage;
                    Description = m?.Description;
                    break;
                case 3:
                    var m2 = r.GetDecendantOfType<LcMaintain>(1, 0);
                    Type = "maintain";
                    OccurenceCost = m2?.OccurrenceCost;
                    Interval = m2?.Interval is not null ? (decimal)m2.Interval : null;
                    Percent = m2?.CalulatedPercentage;
                    Description = m2?.Description;
                    break;
                // Restore rows fill everything a maintain row does except Percent.
                case 4:
                    var r0 = r.GetDecendantOfType<LcRestore>(0, 0);
                    Type = "restore";
                    OccurenceCost = r0?.OccurrenceCost;
                    Interval = r0?.Interval is not null ? (decimal)r0.Interval : null;
                    Description = r0?.Description;
                    break;
                // Any other level leaves every property null, Type included.
                default:
                    break;
            }
        }
    }

    /// <summary>
    /// An account plan node with a fixed type that adds nothing to result summation.
    /// </summary>
    public class LcAccountplan : LcNode
    {
        public LcAccountplan() : base() { }

        public override void SummCalculatations(LcResultValues destination)
        {
        }

        public override bool ShouldSerializeDateAsText() { return true; }
        public override string Type { get { return "accountplan"; } }
    }

    /// <summary>
    /// a = annual rate
    /// description: built to handle analysis periods different from the rate data-eriods
    /// The years in the annual rate end-year point is the same time as the annual-calulation-end-point
    /// </summary>
    public class LcaDevelopment : LcDevelopment
    {
        public LcaDevelopment() : base() { }

        /// <summary>
        /// Stores the rate itself as a fraction instead of a compounded factor. A listed year's
        /// rate carries forward until the next listed year. For example, year 1 = 2.3 and year 5 =
        /// 3.0 give 0.023 for years 1 to 4 and 0.03 for years 5 to 120. Years before the first
        /// listed rate get 0.
        /// </summary>
        protected override void CalculateFactors()
        {
            decimal value = 0m;

            for (int t = 1; t <= (120); t++)
            {
                foreach (LcRate ratevalue in this.Children)
                {
                    // Every child is scanned for every year, so when two rates share a year, the
                    // later child wins.
                    if (ratevalue.Year == t) value = ratevalue.Value;
                }
                _factors[t] = value * 0.01m; // 0.01 convert from (e.g. 2.3%) to (e.g. 0.023)
            }
            _factors[0] = 1.0m;
        }
    }

    /// <summary>
    /// A cost breakdown whose child names must be unique. Its type can be overridden by a stored
    /// value.
    /// </summary>
    public class LcCostdataBreakdown : LcNode
    {
        public LcCostdataBreakdown() : base() { _namemustbeunique = true; }

        public override void SummCalculatations(LcResultValues destination)
        {
        }

        public override bool ShouldSerializeDateAsText() { return true; }

        public override string Type
        {
            get
            {
                // A stored non-empty type takes precedence over the default name.
                if (!string.IsNullOrEmpty(_type)) return _type;
                return "costdatabreakdown";
            }
        }

        /// <summary>
        /// Groups flat rows by DynamicId and returns each id that occurs more than once, with its
        /// count. Ids A, B, A, A give (A, 3); with no repeats the list is empty.
        /// </summary>
        public List<Tuple<string, int>> GetDuplicateRows()
        {
            return this.FlatRows
        .GroupBy(x => x.DynamicId)
        .Where(g => g.Count() > 1)
        .Select(y => new Tuple<string, int>(y.Key, y.Count()))
        .ToList();
        }
    }

    /// <summary>
    /// The development contains a collection of rates and their corresponding yearly values
    /// It calculates a factor for each year, Forexample Inflation starting with 1.0
    /// </summary>
    public class LcDevelopment : LcNode
    {
        /// <summary>
        /// Limits a value to the range -25 to 50, so 60 becomes 50 and -30 becomes -25.
        /// </summary>
        public override decimal ClampValue(decimal inval)
        {
            if (inval > 50.0m) return 50.0m;
            if (inval < -25.0m) return -25.0m;
            return inval;
        }

        [XmlIgnore]
        public override bool IsShowLevel { get { return true; } }

        public override void InitMe()
        {
            CalculateFactors();
        }

        /// <summary>
        /// Builds cumulative discount factors. Each year uses the latest listed rate at or before
        /// it, compounded from the factor of the year before that rate began. Example with year 1 =
        /// 5 and year 3 = 10: t1 = 1.05^-1 = 0.95238, t2 = 1.05^-2 = 0.90703, t3 = 0.90703 × 1.1^-1
        /// = 0.82457, t4 = 0.90703 × 1.1^-2 = 0.74961. Years before the first listed rate get
        /// factor 1.
        /// </summary>
        protected virtual void CalculateFactors()
        {
            decimal value = 0m;
            decimal previous = 1.0m;
            int y0 = 0;
            for (int t = 1; t <= (120); t++)
            {
                bool year_found_in_list = false;
                foreach (LcRate ratevalue in this.Children)
                {
                    if (ratevalue.Year == t)
                    {
                        value = ratevalue.Value; // Value is the float(%-point) value for that rate-year. Forexample 8.5%
                        year_found_in_list = true;
                    }
                }

                if (year_found_in_list)
                {
                    previous = t == 1 ? 1.0m : _factors[t - 1];
                    y0 = t - 1;
                }
                // The power is computed in double and cast back to decimal, so the factors carry
                // double precision only.
                _factors[t] = previous * (decimal)Math.Pow((1.0d + (double)(value) * 0.01d), -(t - y0));
            }
            _factors[0] = 1.0m;
        }

        /// <summary>
        /// Factors are rebuilt on every collection change. Added rates are subscribed and removed
        /// ones unsubscribed, so later edits to a rate also trigger a rebuild. Each item is cast to
        /// LcNode, so items of any other type throw.
        /// </summary>
        public override void OnChildrenChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            base.OnChildrenChanged(sender, e);
            CalculateFactors();
            if (e.NewItems != null)
                foreach (var newItem in e.NewItems) ((LcNode)newItem).PropertyChanged += new PropertyChangedEventHandler(OnRatePropertyChanged);
            if (e.OldItems != null)
                foreach (var newItem in e.OldItems) ((LcNode)newItem).PropertyChanged -= new PropertyChangedEventHandler(OnRatePropertyChanged);
        }
        /// <summary>
        /// Rebuilds the factors first, so the parent set sees current values when it is notified.
        /// The notice goes out only when the parent is a development set.
        /// </summary>
        void OnRatePropertyChanged(object? sender, PropertyChangedEventArgs e) { CalculateFactors(); (Parent as LcDevelopmentSet)?.SomethingChanged(Name); }

        /// <summary>
        /// Returns the live array, which each recalculation overwrites in place. Assigned values
        /// are ignored.
        /// </summary>
        [XmlIgnore]
        public decimal[] Factors { get { return _factors; } set { } }

        /// <summary>
        /// CalculateFactors fills indexes 1 to 120 and sets index 0 to 1.0.
        /// </summary>
        protected decimal[] _factors = new decimal[121]; // Store 120 years, 0-index is not used.
    }

    /// <summary>
    /// The DevelopmentSet is the wild card which holds development that are so much intervoven 
    /// so that if one is changed the others must also be checked and potentially updated. 
    /// </summary>
    public class LcDevelopmentSet : LcSystem
    {
        public override string Type { get { return "developmentset"; } }

        public override bool ShouldSerializeDateAsText() { return true; }

        /// <summary>
        /// Adds only the direct children to the flat list, not their descendants.
        /// </summary>
        public override void AddChildrenTree(ObservableCollection<LcNode> flats)
        {
            foreach (var acc in _children) flats.Add((LcNode)acc);
        }

        /// <summary>
        /// Running sum of discount factor divided by inflation factor for years 1 to endyear; index
        /// 0 stays 0. Example: 0.95/0.98 = 0.9694 for year 1, plus 0.90/0.96 = 0.9375 gives 1.9069
        /// for year 2. Children named "discountrate" and "inflationgeneral" must exist, and an
        /// endyear above 120 runs past the 121-entry factor arrays.
        /// </summary>
        public decimal[] Annuityfactors(int endyear)
        {
            var discountfactors = GetDiscountRates().Factors; // not inflation corrected
            var inflationfactors = GetInflationRates().Factors;
            var annuityFactor = new decimal[endyear + 1];

            decimal acc = 0.0m;
            for (int i = 1; i <= endyear; i++)
            {
                acc += discountfactors[i] / inflationfactors[i];
                annuityFactor[i] = acc;
            }
            return annuityFactor;
        }

        internal List<Tuple<int, decimal>> GetDiscountRatesTuples()
        {
            var discountRates = new List<Tuple<int, decimal>>();
            // A rate with no year is listed as year 0.
            foreach (LcRate child in GetDiscountRates().Children) discountRates.Add(new Tuple<int, decimal>(child.Year ?? 0, child.Value));
            return discountRates;
        }
        private LcDevelopment? GetDiscountRates()
        {
            // Returns the first child with this exact name. The loop casts every child it reaches
            // to LcDevelopment.
            foreach (LcDevelopment child in Children) if (child.Name == "discountrate") { return child; }
            return null;
        }

        private LcDevelopment? GetInflationRates()
        {
            foreach (LcDevelopment child in Children) if (child.Name == "inflationgeneral") { return child; }
            return null;
        }

        public override void InitMe()
        {
            SomethingChanged("");
        }

        /// <summary>
        /// The name is not used; any change refreshes all versions through NotifyVersions.
        /// </summary>
        public void SomethingChanged(string developmentname)
        {
            NotifyVersions();
        }

        public LcDevelopmentSet() : base()
        {
            _namemustbeunique = true;
            _memento = new LccMementoContainer(ProjectMementoSection.DevelopmentsSet);
        }
    }

    public class LcDevelopmentSets : LcNode
    {
        public LcDevelopmentSets() : base()
        {
            _memento = new LccMementoContainer(ProjectMementoSection.DevelopmentsSets);
        }

        public override void SummCalculatations(LcResultValues destination)
        {
        }

        public override string Type { get { return "developmentsets"; } }
    }

    /// <summary>
    /// A group whose results are summed from all of its flat rows, whatever their node types.
    /// </summary>
    public class LcGroup : LcNode
    {
        public LcGroup() : base() { _memento = new LccMementoContainer(ProjectMementoSection.Group); }

        [XmlIgnore]
        public override string AggregatedType
        {
            // Gives the common type when all flat rows share one, "mixed" when any row differs,
            // and "group" when there are no rows.
            get
            {
                if (FlatRows.Count() > 0)
                {
                    string type = FlatRows.First().Type;
                    foreach (var n in FlatRows) if (n.Type != type) return "mixed";
                    return type;
                }
                return "group";
            }
        }

        [XmlAttribute("type")]
        public override string Type { get { return "group"; } }
        [XmlIgnore]
        public override bool NameMustBeUnique
        {
            get
            {
                // Names must be unique only for groups directly under a version.
                if (_parent is LcVersion) return true;
                return false;
            }
        }

        /// <summary>
        /// Created on first access to Results and kept for the node's lifetime.
        /// </summary>
        [XmlIgnore]
        LcResults? _results = null;

        public override void CalculateCore()
        {
            // Old values are cleared before the new totals are assigned, so results from a
            // previous run cannot carry over.
            ResetResultValues();
            Results.PostingsLcc = LcPostingsUtils.SumNodePostings(FlatRows); // Use Group summation function which work for any node type
            Results.PostingsLca = LcPostingsUtils.SumNodePostingsLca(FlatRows); // Use Group summation function which work for any node type
        }

        public override void SummCalculatations(LcResultValues destination)
        {
        }

        [XmlIgnore]
        public override LcResults Results { get { if (_results == null) _results = new LcResults(this); return _results; } set { } }
    }

    /// <summary>
    /// A maintenance prerequisites node with its own memento section that adds nothing in
    /// SummCalculatations.
    /// </summary>
    public class LcMaintenancePrerequisites : LcNode
    {
        public LcMaintenancePrerequisites() : base() { _memento = new LccMementoContainer(ProjectMementoSection.MaintenancePrerequisites); }

        public override string Type { get { return "maintenanceprerequisites"; } }

        public override void SummCalculatations(LcResultValues destination)
        {
        }

    }
}
