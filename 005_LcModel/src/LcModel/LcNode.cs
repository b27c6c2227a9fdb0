/*
 * Holds the backing state of a cost-model tree node and the routines that work over its whole
 * subtree: recursive calculation and summing of result values, cloning, cached flattened views and
 * row filtering. Calculation is post-order: CalcRecursive runs the children's CalculateCore before
 * the node's own, and SumRecursive with SummCalculatations adds each child's cached result lines
 * into a destination and derives NPV values from it. Clone copies fields through CopyVals and, for
 * cost nodes not already under an LcBaseNode, wraps the copy in a new LcBaseNode. Flats and
 * FlatsUnfiltered give pre-order views of the descendants without and with base-node wrappers,
 * while FlatRows, Rows and Row locate row nodes and filter them by selection or search text.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Linq;
using System.Data;
using System.Data.Common;
using System.Runtime.InteropServices;
using System.Diagnostics.CodeAnalysis;
using LcInterfaces;
using System.Runtime.CompilerServices;
using LcModel.Changes;

namespace LcModel
{
    [Serializable]
    public partial class LcNode : ObservableObject, ICloneable, INode
    {
        /// <summary>
        /// Net-present-value lines, created empty on the first read of NpvResultValues;
        /// OnChildrenChanged drops it on a newly added child that must have a unique name.
        /// </summary>
        private LcResultValues _npvresultvalues;
        [XmlIgnore]
        public LcResultValues NpvResultValues
        {
            
            get
            {
                if (_npvresultvalues == null)
                {
                    _npvresultvalues = new LcResultValues() ;
                }
                return _npvresultvalues;
            }
        }

        /// <summary>
        /// Optional translation hook shared by all nodes; Localize returns its input unchanged
        /// while this is unset.
        /// </summary>
        public static Func<string, string>? Localizer;

        /// <summary>
        /// Local memento container; Memento only uses it while it is Active and no ancestor's
        /// memento overrides children.
        /// </summary>
        protected LccMementoContainer _memento;

        [XmlIgnore] private bool _isexpanded;

        /// <summary>
        /// Switches Name between the stored name and the _editingName buffer.
        /// </summary>
        [XmlIgnore] private bool _isediting;

        [XmlIgnore] protected bool _passonlabel;

        /// <summary>
        /// When set, children with an empty description show this node's Description.
        /// </summary>
        protected bool _passondescription;

        protected LcNode _selectednode;

        protected bool _haslocalmaintenance;

        protected bool _haslocalrestore;

        protected bool _haslocaloccurrencecost;
        protected bool _haslocaloccurrencecount;

        protected bool _haslocalpercentage;

        /// <summary>
        /// Gates the ResultValues getter; without it the node exposes no result values.
        /// </summary>
        protected bool _haslocalresultvalues;

        /// <summary>
        /// AddRowChildrenTree stops at a node with this set, so its rows never appear in FlatRows.
        /// </summary>
        protected bool _excludefromrowflats;


        protected LcNode _parent;
        protected ObservableCollection<LcNode> _children;
        private string _name;
        protected string _label;
        protected bool _labeldoesnotinheritname;
        /// <summary>
        /// Read by OnChildrenChanged when a child is added; the Name setter reads it through
        /// NameMustBeUnique.
        /// </summary>
        protected bool _namemustbeunique;
        private string _description;
        /// <summary>
        /// Marks row nodes; AddRows, AddRowChildrenTree and ChildrenUntilRows stop descending at
        /// them.
        /// </summary>
        protected bool _isrow;

        protected bool _hassourcedetails;

        protected bool _haslocalamount;
        protected bool _haslocalamountfactor;
        protected bool _haslocalunitprice;
        protected bool _hasLocalmaintenancecost;

        protected bool _haslocalmaintenanceinterval;
        protected bool _haslocalrestoreinterval;

        protected bool _haslocallifetime;
        protected bool _haslocalfrequency;
        protected bool _haslocalsum;

        protected bool _haslocalmaterial;
        protected bool _haslocalend;
        protected bool _haslocalstart;

        protected bool _haslocalunits;

        protected bool _haslocalindexdevelopment;

        protected bool _haslocaldescription;

        /// <summary>
        /// Added to the parent's Start when Start is inherited, and to Duration.
        /// </summary>
        protected internal int _offsetyear;
       

        /// <summary>
        /// Both this and _mergedflats hold deferred LINQ queries, not lists; Flats recreates them
        /// when _flatsdirty is set and materialises a fresh list on each read.
        /// </summary>
        [XmlIgnore] private IEnumerable<LcNode> _flats;

        [XmlIgnore] private IEnumerable<LcNode> _mergedflats;

        [XmlIgnore] private IEnumerable<LcNode> _lccflats;

        [XmlIgnore] private IEnumerable<LcNode> _lcaflats;

        /// <summary>
        /// Rebuilt on every FlatRows read; _cashedFlatRows is only refreshed when GetCachedFlatRows
        /// asks for it or is empty.
        /// </summary>
        [XmlIgnore] private ObservableCollection<LcNode> _flatrows;

        [XmlIgnore] private List<LcRow> _cashedFlatRows;

        /// <summary>
        /// Nearest LcRow ancestor, stored on the first successful lookup and then returned without
        /// walking the ancestors again.
        /// </summary>
        [XmlIgnore] private LcRow _row;
        /// <summary>
        /// Built by AddRows on the first Rows read and reused on later reads.
        /// </summary>
        private List<LcNode> _rows;

        [XmlIgnore] private string _owner;

        /// <summary>
        /// Starts suspended; NotifyVersions does nothing while this is set.
        /// </summary>
        [XmlIgnore] protected bool _suspendcalculation = true;

        [XmlIgnore] public int ItemsPerPage { set; get; } = 15;

        /// <summary>
        /// Edit buffer used by Name while IsEditing is on; IsEditing copies it back on exit when
        /// the text changed.
        /// </summary>
        private string _editingName;

        /// <summary>
        /// Stored lower-cased by SearchText; an empty value makes Rows filter by selection instead
        /// of text.
        /// </summary>
        private string _searchtext = "";
        protected bool _isexpence = true;
        private bool _nameWasEdited;
        private string _primary;
        private string _secondary;
        protected LcNewTotals _totals;
        protected LcResultValues _resultvalues;

        [XmlIgnore] private string _version;
        private LcNode _selectednodeOrSelf;

        protected bool _haslocalGWP;
        /// <summary>
        /// Each impact value is null when it inherits from the parent; the paired flag is exposed
        /// through the matching HasLocal property.
        /// </summary>
        protected decimal? _gwp;

        protected bool _haslocalODP;
        protected decimal? _odp;

        protected bool _haslocalPOCP;
        protected decimal? _pocp;

        protected bool _haslocalAP;
        protected decimal? _ap;

        protected bool _haslocalEP;
        protected decimal? _ep;

        protected bool _haslocalADPE;
        protected decimal? _adpe;

        protected bool _haslocalADPF;
        protected decimal? _adpf;

        protected bool _haslocalSENR;
        protected decimal? _senr;

        protected bool _haslocalSER;
        protected decimal? _ser;

        protected bool _haslocalPENR;
        protected decimal? _penr;

        protected bool _haslocalPER;
        protected decimal? _per;

        internal string _impactscenario;

        internal string _shadowpricescenario;

        private XmlNode _content;
        protected NodeBlock _information;
        private bool _haslca;
        private LcNode _basedOnNode;
        protected LcSystem _codesystem;
        protected string _code;
        [XmlIgnore] private string _fullcode;
        /// <summary>
        /// [NonSerialized] only affects runtime serialization of this [Serializable] class;
        /// XmlSerializer ignores private fields anyway, and the image reaches XML through
        /// ImageData.
        /// </summary>
        [NonSerialized] private string _bitmapheader;
        [NonSerialized] private string _base64data;

        [NonSerialized]
        internal string _text;
        private decimal _value;
        protected int? _year;

        private Guid _uuid;

        private string _color;
        private string _namessystemname;
        private string _labelssystemname;
        private string _primarysystemname;
        private string _secondarysystemname;
        private string _materialssystemname;
        private string _material;
        private LcProject _project;
        /// <summary>
        /// XmlSerializer writes public fields as elements, so [XmlIgnore] keeps these two public
        /// fields out of the XML.
        /// </summary>
        [XmlIgnore]
        public string _languagecode;
        [XmlIgnore]
        public string _type;
        protected string _units;
        internal string _indexdevelopment;
        internal string _maintenancecalculationtype; //renamed from _buildingtype to maintenancecalculationtype
        internal string _impactdevelopment;
        private string _task;
        private string _developmentset;
        internal int? _lifetime;
        internal bool? _iseditable;
        private decimal? _grossfloorarea;
        [XmlIgnore] protected decimal? _amount;
        protected decimal? _unitprice;
        internal decimal? _maintenance;
        protected decimal? _restore;
        protected decimal? _amountfactor;
        protected decimal? _percentage;
        protected decimal? _occurrencecost;
        private decimal? _managecost;
        private decimal? _cleaningcost;
        private decimal? _supplycost;
        internal bool? _mandatory;
        internal bool? _locked;
        internal bool _exclude;
        private decimal? _income;
        protected decimal? _frequency;

        /// <summary>
        /// Excluded from runtime serialization only; XML carries the intervals through their AsText
        /// attributes.
        /// </summary>
        [NonSerialized] internal int? _maintenanceinterval;

        [NonSerialized] internal int? _restoreinterval;

        protected int? _start;
        protected int? _end;
        private string _comment;
        /// <summary>
        /// A non-null list marks a node with its own event years; EventYears otherwise asks the
        /// parent.
        /// </summary>
        [XmlIgnore] protected List<int> _eventyears;

        /// <summary>
        /// Resets the local result values up to the effective End, or 0 when there is none; nodes
        /// without local result values are left alone.
        /// </summary>
        public virtual void ResetResultValues()
        {
            if (ResultValues == null) {return;}

            int resetend;
            resetend = End.GetValueOrDefault();
            if (End.HasValue) { resetend = Math.Min(resetend, End.Value); }

            (ResultValues as LcResultValues)?.Reset(resetend);
        }

        /// <summary>
        /// Does nothing for an excluded node. Otherwise each child's cached result lines are added
        /// element by element into destinationvalues, skipping "maintain" lines while a maintenance
        /// calculation type is set. The NPV values are then reset up to End and refilled from the
        /// destination, and totals, NetpresentValue and Residual are announced.
        /// </summary>
        public virtual void SummCalculatations(LcResultValues destinationvalues)
        {
            if (Exclude) { return; }

            int calceend;
            calceend = End.GetValueOrDefault();
            if (End.HasValue) { calceend = Math.Min(calceend, End.Value); }
            bool mSaving = !System.String.IsNullOrEmpty(MaintenanceCalculationType);

            foreach (LcNode source in _children)
            {
                if (source._resultvalues == null)
                {
                    continue;
                }

                foreach (LcValuesLine line in source._resultvalues.Costs)
                {
                    if (mSaving && line.CostType == "maintain")
                    {
                        continue;
                    }
                    // The loop writes indices 0 through 120, so every source and destination line
                    // must hold at least 121 entries.
                    decimal[] destinationline = destinationvalues.GetLineValues(line.CostType, 120);
                    decimal[] sourceline = line.Values;
                    for (int index = 0; index < 121; index++)
                    {
                        destinationline[index] += sourceline[index];
                    }
                }
            }

            (NpvResultValues as LcResultValues).Reset(calceend);
            (NpvResultValues as LcResultValues).AddNpvValues(null, destinationvalues, calceend);
            (ResultValues as LcResultValues)?.NotiyTotalChanged();
            RaisePropertyChanged("NetpresentValue");
            RaisePropertyChanged("Residual");
        }
        
        /// <summary>
        /// Post-order: every descendant is reset before this node.
        /// </summary>
        private void ResetRecursive()
        {
            foreach (LcNode child in _children)
            {
                child.ResetRecursive();
            }
            ResetResultValues();
        }

        /// <summary>
        /// Post-order, so each node's CalculateCore runs after all of its descendants have
        /// calculated.
        /// </summary>
        private void CalcRecursive()
        {
            foreach (LcNode child in _children)
            {
                child.CalcRecursive();
            }
            CalculateCore();
        }

        /// <summary>
        /// An excluded node skips its whole subtree; otherwise the children are summed first and
        /// this node adds its children's lines afterwards.
        /// </summary>
        protected void SumRecursive(LcResultValues destinationvalues)
        {
            if (Exclude) {return;}
            foreach (LcNode child in _children)
            {
                child.SumRecursive(destinationvalues);
            }
            SummCalculatations(destinationvalues);
        }

        /// <summary>
        /// Runs only the calculation pass; summing is done separately through SumRecursive.
        /// </summary>
        public void CalculateThenSum()
        {
            CalcRecursive();
        }

        /// <summary>
        /// Per-node calculation hook; the base does nothing.
        /// </summary>
        public virtual void CalculateCore()
        {
            
        }

        /// <summary>
        /// Reads and writes through FirstChild, which skips attribute nodes and descends through
        /// LcBaseNode wrappers; without such a child reads give null and writes are dropped.
        /// </summary>
        [XmlIgnore]
        public decimal? FirstNodeAmount
        {
            get { return FirstChild?.Amount; }
            set
            {
                if (FirstChild != null)
                {
                    FirstChild.Amount = value;
                }
            }
        }

        [XmlIgnore]
        public decimal? FirstChildNodeUnitprice
        {
            get { return FirstChild?.Unitprice; }
            set
            {
                if (FirstChild != null)
                {
                    FirstChild.Unitprice = value;
                }
            }
        }

        /// <summary>
        /// Serialises with the runtime type, so subclass members and the Children element map
        /// apply; an XmlWriter over a StringWriter declares the encoding as UTF-16.
        /// </summary>
        public string ToXmlString()
        {
            System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(GetType());
            StringWriter stringWriter = new StringWriter();
            using (System.Xml.XmlWriter writer = System.Xml.XmlWriter.Create(stringWriter))
            {
                serializer.Serialize(writer, this);
                return stringWriter.ToString();
            }
        }

        /// <summary>
        /// Returns s unchanged while no Localizer is installed.
        /// </summary>
        public static string Localize(string s)
        {
            if (Localizer != null)
            {
                return Localizer(s);
            }
            return s;
        }

        public IEnumerable<INode> INodeChildren => Children;

        /// <summary>
        /// Each XmlElement attribute ties an element name to a subclass, so loading creates the
        /// matching type and saving picks the name from the runtime type; XmlSerializer rejects
        /// children whose runtime type is not listed here.
        /// </summary>
        [XmlElement(ElementName = "maintenanceprerequisites", Type = typeof(LcMaintenancePrerequisites))]
        [XmlElement(ElementName = "knowledge", Type = typeof(LcKnowledge))]
        [XmlElement(ElementName = "questions", Type = typeof(LcQuestions))]
        [XmlElement(ElementName = "question", Type = typeof(LcQuestion))]
        [XmlElement(ElementName = "answer", Type = typeof(LcAnswer))]
        [XmlElement(ElementName = "reference", Type = typeof(LcReference))]
        [XmlElement(ElementName = "attributes", Type = typeof(LcAttributes))]
        [XmlElement(ElementName = "facet", Type = typeof(LcFacet))]
        [XmlElement(ElementName = "tag", Type = typeof(LcTag))]
        [XmlElement(ElementName = "insert", Type = typeof(LcInsert))]
        [XmlElement(ElementName = "shadowpricescenarios", Type = typeof(LcShadowpriceScenarios))]
        [XmlElement(ElementName = "shadowpriceset", Type = typeof(LcShadowpriceSet))]
        [XmlElement(ElementName = "shadowprice", Type = typeof(LcShadowprice))]
        [XmlElement(ElementName = "ghost", Type = typeof(LcGhostNode))]
        [XmlElement(ElementName = "construction", Type = typeof(LcContruction))]
        [XmlElement(ElementName = "impactscenarios", Type = typeof(LcImpactScenarios))]
        [XmlElement(ElementName = "factorset", Type = typeof(LcFactorSet))]
        [XmlElement(ElementName = "factors", Type = typeof(LcFactors))]
        [XmlElement(ElementName = "values", Type = typeof(LcValues))]
        [XmlElement(ElementName = "product", Type = typeof(LcProduct))]
        [XmlElement(ElementName = "module", Type = typeof(LcModule))]
        [XmlElement(ElementName = "stage", Type = typeof(LcStage))]
        [XmlElement(ElementName = "emission", Type = typeof(LcEmission))]
        [XmlElement(ElementName = "lcadevelopment", Type = typeof(LcaDevelopment))]
        [XmlElement(ElementName = "base", Type = typeof(LcBaseNode))]
        [XmlElement(ElementName = "sources", Type = typeof(LcSources))]
        [XmlElement(ElementName = "costdatabreakdown", Type =typeof(LcCostdataBreakdown))]
        [XmlElement(ElementName = "reportsections", Type =typeof(LcReportSections))]
        [XmlElement(ElementName = "reportsection", Type =typeof(LcReportSection))]
        [XmlElement(ElementName = "reports", Type =typeof(LcReports))]
        [XmlElement(ElementName = "report", Type =typeof(LcReport))]
        [XmlElement(ElementName = "selection", Type =typeof(LcSelection))]
        [XmlElement(ElementName = "image", Type =typeof(LcReportImageSubSection))]
        [XmlElement(ElementName = "input", Type =typeof(LcReportInputSubSection))]
        [XmlElement(ElementName = "inputarea", Type =typeof(LcReportInputAreaSubSection))]
        [XmlElement(ElementName = "output", Type =typeof(LcReportOutputSubSection))]
        [XmlElement(ElementName = "summary", Type =typeof(LcReportSummarySubSection))]
        [XmlElement(ElementName = "spreadsheet", Type =typeof(LcReportSpreadSheetSubSection))]
        [XmlElement(ElementName = "table", Type =typeof(LcReportTableSubSection))]
        [XmlElement(ElementName = "charts", Type =typeof(LcReportChartsSubSection))]
        [XmlElement(ElementName = "rate", Type = typeof(LcRate))]
        [XmlElement(ElementName = "development", Type = typeof(LcDevelopment))]
        [XmlElement(ElementName = "developmentset", Type = typeof(LcDevelopmentSet))]
        [XmlElement(ElementName = "developmentsets", Type = typeof(LcDevelopmentSets))]
        [XmlElement(ElementName = "systems", Type = typeof(LcSystems))]
        [XmlElement(ElementName = "system", Type = typeof(LcSystem))]
        [XmlElement(ElementName = "criteria", Type = typeof(LcCriteria))]
        [XmlElement(ElementName = "criterion", Type = typeof(LcCriterion))]
        [XmlElement(ElementName = "versions", Type = typeof(LcVersions))]
        [XmlElement(ElementName = "version", Type = typeof(LcVersion))]
        [XmlElement(ElementName = "accountplan", Type = typeof(LcAccountplan))]
        [XmlElement(ElementName = "group", Type = typeof(LcGroup))]
        [XmlElement(ElementName = "row", Type = typeof(LcRow))]
        [XmlElement(ElementName = "acquire", Type = typeof(LcAcquire))]
        [XmlElement(ElementName = "nonrecurringcost", Type = typeof(LcNonrecurringCost))]
        [XmlElement(ElementName = "maintain", Type = typeof(LcMaintain))]
        [XmlElement(ElementName = "manage", Type = typeof(LcManage))]
        [XmlElement(ElementName = "restore", Type = typeof(LcRestore))]
        [XmlElement(ElementName = "supply", Type = typeof(LcSupply))]
        [XmlElement(ElementName = "cleaning", Type = typeof(LcCleaning))]
        [XmlElement(ElementName = "income", Type = typeof(LcIncome))]
        [XmlElement(ElementName = "nonrecurringincome", Type = typeof(LcNonRecurringIncome))]
        [XmlElement(ElementName = "endoflife", Type = typeof(LcEndOfLife))]
        [XmlElement(ElementName = "node", Type = typeof(LcNode))]
        public virtual ObservableCollection<LcNode> Children
        {
            get { return _children; }
            set { _children = value; }
        }

        public virtual bool ShouldSerializeChildren()
        {
            return true;
        }


        /// <summary>
        /// The base has no results and ignores assignments; ShouldSerializeResults allows writing
        /// only inside a version subtree.
        /// </summary>
        [XmlElement("results")]
        public virtual LcResults Results
        {
            get { return null; }
            set { }
        }

        public bool ShouldSerializeResults()
        {
            if (IsVersionOrChildOfVersion(this)) { return true; }
            return false;
        }

        /// <summary>
        /// Tests the node itself and then each ancestor.
        /// </summary>
        private bool IsVersionOrChildOfVersion(LcNode node)
        {
            while (node != null)
            {
                if (node is LcVersion)
                {
                    return true;
                }
                node = node.Parent;
            }
            return false;
        }

        /// <summary>
        /// Sets the flag on this node and every non-null descendant.
        /// </summary>
        public virtual void SuspendCalculation()
        {
            _suspendcalculation = true;
            foreach (var v in Children)
            {
                v?.SuspendCalculation();
            }
        }

        /// <summary>
        /// Clears the flag through the subtree; calculatenow is only passed down, as the base does
        /// not calculate.
        /// </summary>
        public virtual void ResumeCalculation(bool calculatenow = true)
        {
            _suspendcalculation = false;
            if (Children != null)
            {
                foreach (var v in Children)
                {
                    v?.ResumeCalculation(calculatenow);
                }
            }
        }

        public LccMementoContainer GetLocalMenento()
        {
            return _memento;
        }

        /// <summary>
        /// An ancestor's memento that overrides children wins; otherwise the local one while
        /// Active; otherwise the parent's effective memento.
        /// </summary>
        [XmlIgnore]
        public LccMementoContainer Memento
        {
            get
            {
                if (_parent?.Memento?.OverridesChildren ?? false)
                {
                    return _parent.Memento;
                }
                if (_memento != null)
                {
                    if (_memento.Active)
                    {
                        return _memento;
                    }
                }
                return _parent?.Memento;
            }
        }

        /// <summary>
        /// Compares the parent's child count with this node's index plus one; a root compares null
        /// with null and so reports true.
        /// </summary>
        [XmlIgnore]
        public bool IsLastChild
        {
            get { return _parent?.Children.Count == (_parent?.Children.IndexOf(this) + 1); }
        }

        [XmlIgnore]
        public virtual bool IsExpanded
        {
            get { return _isexpanded; }
            set
            {
                _isexpanded = value;
                RaisePropertyChanged("IsExpanded");
            }
        }

        /// <summary>
        /// Entering edit mode copies the stored name into the buffer and resets the edited flag;
        /// leaving writes the buffer back through Name only when it was changed, so trimming and
        /// uniqueness apply then.
        /// </summary>
        [XmlIgnore]
        public virtual bool IsEditing
        {
            get { return _isediting; }
            set
            {
                _isediting = value;
                if (_isediting)
                {
                    _editingName = _name;
                    _nameWasEdited = false;
                }
                else
                {
                    if (_nameWasEdited)
                    {
                        Name = _editingName;
                    }
                    _nameWasEdited = false;
                    _editingName = null;
                }
                RaisePropertyChanged("IsEditing");
            }
        }

        /// <summary>
        /// Nodes whose CostType is in the listed set and whose parent is not an LcBaseNode are
        /// cloned as a new LcBaseNode wrapping a new instance of the same type; all other nodes are
        /// cloned as a single new instance.
        /// </summary>
        public virtual object Clone()
        {
            bool requiresBaseNode = false;
            if (!(this.Parent is LcBaseNode))
            {
                switch (CostType)
                {
                    case "income":
                    case "manage":
                    case "supply":
                    case "module":
                    case "nonrecurringincome":
                    case "nonrecurringcost":
                    case "acquire":
                    case "restore":
                    case "product":
                    case "maintain":
                    case "cleaning":
                    case "periodicmaintenance":
                        requiresBaseNode = true;
                        break;
                }
            }

            // When GetMementoSystemState returns true, the memento system is paused around the
            // copying and resumed afterwards.
            bool mementoWasPaused = LccMementoContainer.GetMementoSystemState();

            if (requiresBaseNode)
            {
                LcBaseNode c = new LcBaseNode();
                if (mementoWasPaused) { LccMementoContainer.PauseMementoSystem(); }
                LcNode subNode = (LcNode)Activator.CreateInstance(GetType());
                // CopyVals(c, subNode) writes the field values onto the wrapper but clones the
                // children into subNode, so the wrapper carries the values above a new node that
                // holds the subtree.
                CopyVals( c,subNode );
                // Modules and stages keep the code on the copy, and the wrapper's code is cleared.
                if (subNode is LcModule || subNode is LcStage)
                {
                    subNode._code = c._code;
                    c._code = null;
                }
                // Values the node reads from itself only (not inherited) stay on the copy, as set on the original.
                subNode._occurrencecost = c._occurrencecost;
                c._occurrencecost = null;
                if (subNode is LcMaintain || subNode is LcRestore)
                {
                    subNode._start = c._start;
                    c._start = null;
                }
                if (subNode is LcMaintain)
                {
                    subNode._maintenance = c._maintenance;
                    c._maintenance = null;
                }
                // AddChild links the copy under the wrapper and checks its name; the wrapper's
                // Type is cleared after the copy is attached.
                c.AddChild(subNode, -1);
                if (mementoWasPaused) { LccMementoContainer.ResumeMementoSystem(); }
                c.Type = null;
                return c;
            }

            // The plain path copies values and children into the same new instance.
            LcNode n = (LcNode)Activator.CreateInstance(GetType());
            if (mementoWasPaused) { LccMementoContainer.PauseMementoSystem(); }

            CopyVals( n, n );
            if (mementoWasPaused) { LccMementoContainer.ResumeMementoSystem(); }
            return n;
        }

        /// <summary>
        /// Hook for class-specific fields; subclasses extend it, and CopyVals calls it after the
        /// common fields.
        /// </summary>
        internal virtual void CopyMyVals(LcNode c)
        {
            c._iseditable = this._iseditable;
            c._lifetime = this._lifetime;
            c._type = this._type;
            c._indexdevelopment = this._indexdevelopment;
        }

        /// <summary>
        /// Copies the common fields onto c and deep-clones the children into subnode, then calls
        /// InitMe on c. Value fields and strings are copied as they are, and the project reference
        /// is shared with the original.
        /// </summary>
        private void CopyVals(LcNode c, LcNode subnode )
        {
            c._shadowpricescenario = this._shadowpricescenario;
            c._mandatory = this._mandatory;
            c._code = this._code;
            c._color = this._color;
            c._excludefromrowflats = this._excludefromrowflats;
            c._gwp = this._gwp;
            c._impactdevelopment = this._impactdevelopment;
            c._impactscenario = this._impactscenario;
            // The XML content and the information block are copied through their Clone methods
            // rather than shared.
            c._content = this._content?.Clone();
            c._information = this._information?.Clone();
            c._comment = this._comment;
            c._labeldoesnotinheritname = this._labeldoesnotinheritname;
            c._project = this.Project;
            c._text = this._text;
            c._namemustbeunique = this._namemustbeunique;
            c._name = this._name;
            c._units = this._units;
            c._end = this._end;
            c._start = this._start;
            c._description = this._description;
            c._isrow = this._isrow;
            c._year = this._year;
            c._value = this._value;
            c._bitmapheader = this._bitmapheader;
            c._base64data = this._base64data;
            c._grossfloorarea = this._grossfloorarea;
            c._hassourcedetails = this._hassourcedetails;
            c._isexpence = this._isexpence;
            c._haslocalamount = this._haslocalamount;
            c._haslocalamountfactor = this._haslocalamountfactor;
            c._haslocalunitprice = this._haslocalunitprice;
            c._hasLocalmaintenancecost = this._hasLocalmaintenancecost;
            c._haslocalmaintenanceinterval = this._haslocalmaintenanceinterval;
            c._haslocalrestoreinterval = this._haslocalrestoreinterval;
            c._haslocallifetime = this._haslocallifetime;
            c._haslocalfrequency = this._haslocalfrequency;
            c._haslocalsum = this._haslocalsum;
            c._haslocaloccurrencecount = this._haslocaloccurrencecount;
            c._haslocaloccurrencecost = this._haslocaloccurrencecost;
            c._haslocalindexdevelopment = this._haslocalindexdevelopment;
            c._haslocalmaterial = this._haslocalmaterial;
            c._haslocalstart = this._haslocalstart;
            c._haslocalend = this._haslocalend;
            c._haslocalunits = this._haslocalunits;
            c._namessystemname = this._namessystemname;
            c._primarysystemname = this._primarysystemname;
            c._secondarysystemname = this._secondarysystemname;
            c._materialssystemname = this._materialssystemname;
            c._material = this._material;
            c._task = this._task;
            c._primary = this._primary;
            c._secondary = this._secondary;
            c._amount = this._amount;
            c._amountfactor = this._amountfactor;
            c._unitprice = this._unitprice;
            c._maintenance = this._maintenance;
            c._occurrencecost = this._occurrencecost;
            c._restore = this._restore;
            c._managecost = this._managecost;
            c._cleaningcost = this._cleaningcost;
            c._supplycost = this._supplycost;
            c._income = this._income;
            c._frequency = this._frequency;
            c._developmentset = this._developmentset;
            c._restoreinterval = this._restoreinterval;
            c._label = this._label;
            c._maintenanceinterval = this._maintenanceinterval;
            c._maintenancecalculationtype = this._maintenancecalculationtype;
            CopyMyVals(c);
            // Children of an LcSelection are not copied.
            if (!(this is LcSelection)){
            foreach (LcNode child in _children)
            {
                // Children are added straight to the collection rather than through AddChild;
                // OnChildrenChanged still sets their parent. Each child's Clone may itself wrap it
                // in a base node.
                subnode._children.Add((LcNode) child.Clone());
            }
            }
            // Runs after all values and children are in place.
            c.InitMe();
        }


        public virtual void InitMe()
        {
            
        }
        
        /// <summary>
        /// Null without a project, and null when the scenario or development is not found; a
        /// project without impact scenarios gets 121 zeros. The last scenario with a matching name
        /// is used, and the first matching development within it.
        /// </summary>
        public decimal[] GetEmmisionFactors(string emmisionsceanrio, string emmisiondevelopment, string emmisiontype)
        {
            if (Project == null) { return null; }

            if (Project?.ImpactScenarios == null)
            {
                return new decimal[121];
            }
            LcFactorSet factorset = null;
            foreach (LcFactorSet child in Project.ImpactScenarios.Children)
            {
                if (child.Name == emmisionsceanrio)
                {
                    factorset = child;
                }
            }
            if (factorset == null)
            {
                return null;
            }

            foreach (LcFactors child in factorset.Children)
            {
                if (child.Name == emmisiondevelopment)
                {
                    return child.Resultvalues.GetLine(emmisiontype, 120).Values;
                }
            }
            return null;
        }


        /// <summary>
        /// Builds 121 entries from the first set with the matching name, carrying the last seen
        /// price forward. Example: entries with Year 0 at 5 and Year 3 at 8 give 5, 5, 5, 8, 8 and
        /// so on. Entries before the first listed year stay 0. A project without shadow price
        /// scenarios gets 121 zeros; an unknown name gives null.
        /// </summary>
        public decimal[] GetShadowprices(string shadowpriceSceanrio)
        {
            if (Project == null) { return null; }

            if (Project?.ShadowpriceScenarios == null)
            {
                return new decimal[121];
            }
            LcShadowpriceSet shadowpriceSet = null;
            //find the right scenario
            foreach (LcShadowpriceSet shadowpriceChild in Project.ShadowpriceScenarios.Children)
            {
                if (shadowpriceChild.Name == shadowpriceSceanrio)
                {
                    shadowpriceSet = shadowpriceChild;
                    break;
                }
            }

            if (shadowpriceSet == null)
            {
                return null;
            }

            decimal[] myshadowprices = new decimal[121];
            decimal shadowprice = 0.00M;
            for (int year = 0; year < 121; year++)
            {
                // Only the set's first child is searched, so the set must have at least one child.
                var yearchild = shadowpriceSet.Children[0].Children.Cast<LcNode>().Where(r => r.Year == year).FirstOrDefault();
                if (yearchild != null)
                {
                    shadowprice = yearchild.Value;
                }
                myshadowprices[year] = shadowprice;
            }
            return myshadowprices;
        }

        /// <summary>
        /// Static NPV hook, assignable only inside this assembly.
        /// </summary>
        public static Action<string, string, LcResultValues, LcResultValues> CalculateNpvsFunction { get; internal set; }


        /// <summary>
        /// Leaves are the levels shown.
        /// </summary>
        [XmlIgnore]
        public virtual bool IsShowLevel
        {
            get { return !this.HasChildren; }
        }

        /// <summary>
        /// A childless node answers true; otherwise true only when some LcMaintain in Flats sits
        /// directly in an LcBaseNode whose maintenance interval is not stored locally.
        /// </summary>
        [XmlIgnore]
        public bool DecendantCanUseMaintenaceInterval
        {
            get
            {
                if (Children?.Count == 0)
                {
                    return true;
                }

                IEnumerable<LcNode> enumerable = Flats;
                foreach (LcNode child in enumerable)
                {
                    if (child is LcMaintain && child._parent is LcBaseNode && child._parent.MaintenanceIntervalIsInherited)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Same test for LcRestore nodes and the restore interval.
        /// </summary>
        [XmlIgnore]
        public bool DecendantCanUseRestoreInterval
        {
            get
            {
                if (Children?.Count == 0)
                {
                    return true;
                }

                IEnumerable<LcNode> enumerable = Flats;
                foreach (LcNode child in enumerable)
                {
                    if (child is LcRestore && child._parent is LcBaseNode && child._parent.RestoreIntervalIsInherited)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        [XmlIgnore]
        public bool HasChildren
        {
            get
            {
                if (_children == null)
                {
                    return false;
                }
                if (_children.Count > 0)
                {
                    return true;
                }
                return false;
            }
        }


        [XmlIgnore]
        public bool IsRow
        {
            get { return _isrow; }
        }

        /// <summary>
        /// Judged by the first child only.
        /// </summary>
        [XmlIgnore]
        public bool HasRows
        {
            get { return Children?.Count == 0 ? false : Children?.First() is LcRow; }
        }

        public virtual bool HasSourceDetails
        {
            get { return _hassourcedetails; }
        }

        public bool HasLocalSum
        {
            get { return _haslocalsum; }
        }

        public bool IsExpense
        {
            get { return _isexpence; }
        }

        public virtual bool HasLocalAmount
        {
            get { return _haslocalamount; }
        }

        public virtual bool HasLocalAmountFactor
        {
            get { return _haslocalamountfactor; }
        }

        public virtual bool HasLocalUnitprice
        {
            get { return _haslocalunitprice; }
        }

        public virtual bool HasLocalMaintenanceCost
        {
            get { return _hasLocalmaintenancecost; }
        }

        public virtual bool HasLocalMaintenanceInterval
        {
            get { return _haslocalmaintenanceinterval; }
        }

        public virtual bool HasLocalRestoreInterval
        {
            get { return _haslocalrestoreinterval; }
        }

        public virtual bool HasLocalOccurrenceCost
        {
            get { return _haslocaloccurrencecost; }
        }

        public virtual bool HasLocalOccurrenceCount
        {
            get { return _haslocaloccurrencecount; }
        }

        public virtual bool HasLocalPercentage
        {
            get { return _haslocalpercentage; }
        }

        public virtual bool HasLocalIntervalOrLocalRestoreInterval
        {
            get { return _haslocalmaintenanceinterval || _haslocalrestoreinterval; }
        }

        public virtual bool HasLocalLifetime
        {
            get { return _haslocallifetime; }
        }

        public virtual bool HasLocalFrequency
        {
            get { return _haslocalfrequency; }
        }

        public bool HasLocalMaterial
        {
            get { return _haslocalmaterial; }
        }

        public virtual bool HasLocalStart
        {
            get { return _haslocalstart; }
        }

        public virtual bool HasLocalEnd
        {
            get { return _haslocalend; }
        }

        public virtual bool HasLocalUnits
        {
            get { return _haslocalunits; }
        }

        public virtual bool HasLocalIndexDevelopment
        {
            get { return _haslocalindexdevelopment; }
        }

        public virtual bool HasLocalDescription
        {
            get { return _haslocaldescription; }
        }

        [XmlIgnore]
        public virtual bool HasImpactOnCalculation
        {
            get { return true; }
            set { }
        }

        /// <summary>
        /// Skips attribute nodes and, when the first remaining child is an LcBaseNode wrapper,
        /// returns that wrapper's FirstChild instead, recursively.
        /// </summary>
        [XmlIgnore]
        public LcNode FirstChild
        {
            get
            {
                LcNode t = (Children.Where(c => (!(c is LcAttributes)))!).FirstOrDefault();
                if (t == null)
                {
                    return null;
                }
                if (t is LcBaseNode)
                {
                    return t.FirstChild;
                }
                return t;
            }
        }

        [XmlIgnore]
        public virtual bool HasKeyData
        {
            get { return false; }
        }

        /// <summary>
        /// Setting clears the selection and stores the lower-cased value, so the value must not be
        /// null; Rows is then re-raised.
        /// </summary>
        [XmlIgnore]
        public string SearchText
        {
            get { return _searchtext; }
            set
            {
                _selectednode = null;
                _searchtext = value.ToLower();
                RaisePropertyChanged("SearchText");
                RaisePropertyChanged("Rows");
            }
        }

        /// <summary>
        /// Collects row nodes in pre-order without descending into rows.
        /// </summary>
        private void AddRows(List<LcNode> therows)
        {
            if (_isrow)
            {
                therows.Add(this);
                return;
            }
            foreach (LcNode child in _children)
            {
                child.AddRows(therows);
            }
        }





        /// <summary>
        /// Adds descendants in pre-order, leaving out LcBaseNode wrappers but still descending into
        /// them.
        /// </summary>
        public virtual void AddChildrenTree(ObservableCollection<LcNode> flats)
        {
            foreach (LcNode child in _children)
            {
                if (!(child is LcBaseNode))
                {
                    flats.Add(child);
                }
                child.AddChildrenTree(flats);
            }
        }

        private bool _flatsdirty = true;

        private bool _merged_flats_dirty = true;

        [XmlIgnore] private bool _flatrowsdirty = true;

        [XmlIgnore] private DateTime? _datetime = DateTime.Parse("2000-01-01");

        /// <summary>
        /// The dirty flag only decides when the queries are recreated; every read materialises a
        /// new list from the current tree.
        /// </summary>
        [XmlIgnore]
        public IEnumerable<LcNode> Flats
        {
            get
            {
                if (_flatsdirty)
                {
                    _flats = FlatsUnfiltered;
                    _flatsdirty = false;
                    _mergedflats = _flats.Where(x => !(x is LcBaseNode));
                }
                return _mergedflats.ToList();
            }
        }

        /// <summary>
        /// Pre-order: each child is followed by its own descendants. Null children and children
        /// without a child collection are skipped together with anything below them.
        /// </summary>
        [XmlIgnore] 
        public IEnumerable<LcNode> FlatsUnfiltered
        {
            get

            {
                return Children.Where(c => c?.Children != null).SelectMany(x => (new LcNode[] { x }).Concat(x.FlatsUnfiltered));
            }
        }

        /// <summary>
        /// Ordered by NodeType text, so accountplan, costdatabreakdown, group and row nodes come
        /// out in that order.
        /// </summary>
        [XmlIgnore]
        public IEnumerable<LcNode> StructureNodes
        {
            get { return Children.Where(c => c is LcCostdataBreakdown || c is LcAccountplan || c is LcGroup || c is LcRow).OrderBy(c => c.NodeType); }
        }

        /// <summary>
        /// A child group only when there is exactly one.
        /// </summary>
        [XmlIgnore]
        public LcNode OneGroupChild
        {
            get
            {
                IEnumerable<LcNode> groups = Groups;
                if (!groups.Any())
                {
                    return null;
                }
                if (groups.Count() > 1)
                {
                    return null;
                }
                return groups.First();
            }
        }

        [XmlIgnore]
        public IEnumerable<LcNode> NewRows
        {
            get { return Children.Where(c => c is LcRow); }
        }

        [XmlIgnore]
        public IEnumerable<LcNode> Groups
        {
            get { return Children.Where(c => c is LcGroup).ToList(); }
        }

        /// <summary>
        /// Null unless this node is a group with a parent; otherwise the other groups under that
        /// parent.
        /// </summary>
        [XmlIgnore]
        public IEnumerable<LcNode> SiblingGroups
        {
            get
            {
                if (!(this is LcGroup))
                {
                    return null;
                }
                if (Parent?.Children == null)
                {
                    return null;
                }
                return Parent.Children.Where(c => c is LcGroup && (c != this)).ToList();
            }
        }

        [XmlIgnore]
        public int GroupCount
        {
            get { return Children.Where(f => f is LcGroup).Count(); }
        }

        [XmlIgnore]
        public IEnumerable<LcNode> NotGroups
        {
            get { return Children.Where(f => !(f is LcGroup)); }
        }

        /// <summary>
        /// Adds rows in pre-order without descending into them, and stops at any node flagged to be
        /// left out of row flats, this node included.
        /// </summary>
        private void AddRowChildrenTree(ObservableCollection<LcNode> flats)
        {
            if (_excludefromrowflats) { return; }
            foreach (LcNode child in _children)
            {
                if (child.IsRow)
                {
                    flats.Add(child);
                }
                else
                {
                    child.AddRowChildrenTree(flats);
                }
            }
        }

        /// <summary>
        /// Descends along the first child only; the loop returns during its first pass.
        /// </summary>
        [XmlIgnore]
        protected LcNode FirstRow
        {
            get
            {
                foreach (LcNode child in _children)
                {
                    if (child.IsRow)
                    {
                        return child;
                    }
                    return child.FirstRow;
                }
                return null;
            }
        }

        /// <summary>
        /// The cast requires every node in FlatRows to be an LcRow.
        /// </summary>
        public List<LcRow> GetCachedFlatRows(bool refreshCache)
        {
            if (refreshCache || (_cashedFlatRows == null))
            {
                _cashedFlatRows = FlatRows.Cast<LcRow>().ToList();
            }
            return _cashedFlatRows;
        }

        /// <summary>
        /// A new collection is built on every read.
        /// </summary>
        [XmlIgnore]
        public ObservableCollection<LcNode> FlatRows
        {
            get
            {
                    _flatrows = new ObservableCollection<LcNode>();
                    AddRowChildrenTree(_flatrows);
                return _flatrows;
            }
        }

        /// <summary>
        /// The nearest LcRow ancestor, stored once found.
        /// </summary>
        [XmlIgnore]
        public LcRow Row
        {
            get
            {
                if (_row != null)
                {
                    return _row;
                }
                LcNode parent = _parent;
                while (parent != null)
                {
                    if (parent is LcRow)
                    {
                        _row = (LcRow)parent;
                        break;
                    }
                    parent = parent._parent;
                }
                return _row;
            }
        }

        /// <summary>
        /// With no search text, keeps rows whose parent, grandparent or great-grandparent is the
        /// selected node; otherwise keeps rows matching the search text.
        /// </summary>
        [XmlIgnore]
        public IEnumerable<LcNode> Rows
        {
            get
            {
                if (_rows == null)
                {
                    _rows = new List<LcNode>();
                    AddRows(_rows);
                }
                if (string.IsNullOrEmpty(_searchtext))
                {
                    return _rows.FindAll(this.AncestorSelected);
                }
                return _rows.FindAll(FindBySearchText);
            }
        }

        /// <summary>
        /// Matches the lower-cased search text against the row's CompositeName and those of its
        /// parent and grandparent, which must exist; Code is compared as stored.
        /// </summary>
        private bool FindBySearchText(LcNode node)
        {
            string text = node.CompositeName;
            if (!(string.IsNullOrEmpty(text) || !text.ToLower().Contains(_searchtext)))
            {
                return true;
            }
            if (!(string.IsNullOrEmpty(node.Code) || !node.Code.Contains(_searchtext)))
            {
                return true;
            }
            if ((node.Parent.CompositeName != null) && node.Parent.CompositeName.ToLower().Contains(_searchtext))
            {
                return true;
            }
            if ((node.Parent.Parent.CompositeName != null) && node.Parent.Parent.CompositeName.ToLower().Contains(_searchtext))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Looks at most three levels up for the selected node.
        /// </summary>
        private bool AncestorSelected(LcNode node)
        {
            if (node.Parent == _selectednode)
            {
                return true;
            }
            if (node.Parent?.Parent == _selectednode)
            {
                return true;
            }
            if (node.Parent?.Parent?.Parent == _selectednode)
            {
                return true;
            }
            return false;
        }


        /// <summary>
        /// Broadcasts down the whole subtree so overrides can react.
        /// </summary>
        public virtual void CalculationWasUpdated()
        {
            foreach (var child in _children)
            {
                child.CalculationWasUpdated();
            }
        }

        /// <summary>
        /// Skipped while calculation is suspended or the node has no project; otherwise the
        /// project's Versions node notifies its children and bubbles.
        /// </summary>
        internal virtual void NotifyVersions()
        {
            if (_suspendcalculation) { return; }
            if (this.Project == null) { return; }
            this.Project.Versions.NotifyChildrenAndDirtyBubble("NotifyVersions");
        }





    }
}
