using LcModel.Changes;
using LcInterfaces;
using LccByg3.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using LcModel;

namespace LcModel {
    /// <summary>
    /// Project class.
    /// </summary>
    [XmlRoot("project")]
    public class LcProject : LcNode {

        private bool _projectDirty;

        private string _generator;
        /// <summary>
        /// Depth of nested BulkUpdate scopes. While it is above zero, Bubble and DirtyBubble return
        /// at once, and only the outermost scope's Dispose marks the project dirty and
        /// recalculates.
        /// </summary>
        private int _bulkDepth;

        private string _interfacemode;

        [XmlIgnore]
        protected LcSystem _lcaModules;

        /// <summary>
        /// Read-only event hub for node changes. Never null.
        /// </summary>
        [XmlIgnore]
        public LcModel.Changes.ChangeHub ChangeHub { get; }
            = new LcModel.Changes.ChangeHub();

        /// <summary>
        /// Initializes a new instance of the <see cref="LcProject"/>
        /// class.
        /// </summary>
        public LcProject() {
            Date = (DateTime)DateTime.Now;
            // Every change raised on this hub is passed on to UndoRouter.Route for the life of the
            // project.
            ChangeHub.Changed += LcModel.Changes.UndoRouter.Route;
        }

        /// <summary>
        /// File name.
        /// </summary>
        [XmlIgnore]
        public string FileName { get; set; }

        /// <summary>
        /// Flags that the project has unsaved changes.
        /// </summary>
        [XmlIgnore]
        public bool ProjectDirty {
            get {
                return _projectDirty;
            }
            set {
                _projectDirty = value;
                RaisePropertyChanged("ProjectDirty");
            }
        }

        /// <summary>
        /// Determines whether [should serialize date as text].
        /// </summary>
        /// <returns>
        ///   <c>true</c> if [should serialize date as text]; otherwise,
        ///   <c>false</c>.
        /// </returns>
        public override bool ShouldSerializeDateAsText() {
            return true;
        }

        /// <summary>
        /// Dirties the bubble.
        /// </summary>
        /// <param name="originator">The originator.</param>
        public override void DirtyBubble(LcNode originator) {
            // Inside a bulk scope the dirty flag is not set here; closing the outermost scope sets
            // it once.
            if (_bulkDepth > 0) {
                return;
            }
            ProjectDirty = true;
        }
        /// <summary>
        /// Scopes may nest. Dispose them in a using block so the depth always goes back to zero; a
        /// scope that is never disposed leaves Bubble and DirtyBubble silenced.
        /// </summary>
        public IDisposable BulkUpdate() => new BulkScope(this);
        private sealed class BulkScope : IDisposable {
            private readonly LcProject _project;
            /// <summary>
            /// Guards against a second Dispose decrementing the shared depth twice.
            /// </summary>
            private bool _closed;
            public BulkScope(LcProject project) { _project = project; _project._bulkDepth++; }
            public void Dispose() {
                if (_closed) {
                    return;
                }
                _closed = true;
                // Inner scopes only unwind the count; the work below runs once, when the last
                // scope closes.
                if (--_project._bulkDepth > 0) {
                    return;
                }
                _project.ProjectDirty = true;
                // A scheduler, when present, takes over the recalculation; without one the project
                // is calculated synchronously here.
                if (_project.RecalcScheduler != null) {
                    _project.RecalcScheduler.Request();
                }
                else {
                    _project.CalculateProject();
                }
            }
        }
        [XmlIgnore]
        public LcInterfaces.ICalulationService CalulationService { get; set; }

        [XmlIgnore]
        public IRecalcScheduler RecalcScheduler { get; set; }

        /// <summary>
        /// Generator version.
        /// </summary>
        [XmlAttribute("generator")]
        public string Generator {
            get {
                return _generator;
            }
            set {
                _generator = value;
                RaisePropertyChanged("Generator");
            }
        }

        /// <summary>
        /// Updates the generator.
        /// </summary>
        /// <param name="newgenerator">The newgenerator.</param>
        /// <returns>true if the previous generator version is not newer than the new one</returns>
        /// <summary>
        /// Clears the undo history of every node in the project.
        /// </summary>
        public void ClearMementos() {
            LcNodeFunctions.ClearMementos(this);
        }

        /// <summary>
        /// Generator is always overwritten, even when the new version is older. For example, old
        /// "2.10.3" (2010003) against new "2.9.0" (2009000) returns false. An unset old generator
        /// counts as 0, so the result is then true.
        /// </summary>
        public bool UpdateGenerator(string newgenerator) {
            int oldversion = VersionToNumber(_generator);
            int newversion = VersionToNumber(newgenerator);
            Generator = newgenerator;
            return oldversion <= newversion;
        }

        /// <summary>
        /// Turns "major.minor.build" into one comparable integer. Null or empty gives 0. Parts
        /// after the third are ignored. A part that is not a number gives 0, because a failed
        /// TryParse leaves its out value 0.
        /// </summary>
        private static int VersionToNumber(string ver) {
            if (string.IsNullOrEmpty(ver)) {
                return 0;
            }

            string[] ssnumbers = ver.Split(".");
            int ima = 0;
            int imi = 0;
            int imb = 0;
            if (ssnumbers.Length >= 1) {
                int.TryParse(ssnumbers[0], out ima);
            }

            if (ssnumbers.Length > 1) {
                int.TryParse(ssnumbers[1], out imi);
            }

            if (ssnumbers.Length > 2) {
                int.TryParse(ssnumbers[2], out imb);
            }

            // Each part is capped at 999 so it cannot spill into the next part's digits. The
            // largest result, 999999999, stays below int.MaxValue. For example, "3.1.12" gives
            // 3001012.
            ima = Math.Min(999, ima);
            imi = Math.Min(999, imi);
            imb = Math.Min(999, imb);
            return (ima * 1000000) + (imi * 1000) + imb;
        }

        /// <summary>
        /// User interface mode.
        /// </summary>
        [XmlAttribute("interfacemode")]
         public string InterfaceMode {
            get {
                return _interfacemode;
            }
            set {
                _interfacemode = value;
                RaisePropertyChanged("InterfaceMode");
            }
        }

        /// <summary>
        /// Returns false for an empty or null mode and for the value "default"; any other value
        /// returns true.
        /// </summary>
        public bool ShouldSerializeInterfacemode() {
            if (string.IsNullOrEmpty(_interfacemode)) {
                return false;
            }
            if (_interfacemode == "default") {
                return false;
            }
            return true;
        }

        #region Optimised "get" values

        /// <summary>
        /// Type of note.
        /// </summary>
        /// <value>The type.</value>
        public override string Type {
            get {
                return "project";
            }
        }

        /// <summary>
        /// Gets the maintenance interval.
        /// </summary>
        /// <value>
        /// The maintenance interval.
        /// </value>
        public override int? MaintenanceInterval {
            get {
                return 1;
            }
        }

        /// <summary>
        /// Gets the end.
        /// </summary>
        /// <value>
        /// The end.
        /// </value>
        public override int? End {
            get {
                if (_end != null) {
                    return _end;
                }

                // When no end is set, the project horizon is 120. Rows use the same value as their
                // own fallback.
                return 120;
            }
        }

        /// <summary>
        /// Gets the start.
        /// </summary>
        /// <value>
        /// The start.
        /// </value>
        public override int? Start {
            get {
                if (_start != null) {
                    return _start;
                }

                // When no start is set, the project starts at 0.
                return 0;
            }
        }

        /// <summary>
        /// Gets the frequency.
        /// </summary>
        /// <value>
        /// The frequency.
        /// </value>
        public override decimal? Frequency {
            get {
                int freq = 1;
                return freq;
            }
        }

        /// <summary>
        /// Gets the restore.
        /// </summary>
        /// <value>
        /// The restore.
        /// </value>
        public override decimal? Restore {
            get {
                int standardRestore = 100;
                if (_restore != null) {
                    return _restore;
                }

                // When no restore value is set, it is 100.
                return standardRestore;
            }
        }

        /// <summary>
        /// Gets the project.
        /// </summary>
        [XmlIgnore]
        public override LcProject Project {
            get {
                return this;
            }
        }
        #endregion
        #region Calculations
        public override void SummCalculatations(LcResultValues destination) {
        }

        /// <summary>
        /// Bubbles the given originator.
        /// </summary>
        /// <param name="originator">The originator.</param>
        public override void Bubble(LcNode originator) {
            // Order matters: the dirty flag is set before the originator checks. A rate change
            // raises "Rate" and still falls through to recalculation, while a values change raises
            // "Values" and returns without recalculating.
            if (_bulkDepth > 0) {
                return;
            }
            ProjectDirty = true;
            if (originator is LcRate) {
                ParentPropertyChanged("Rate", true);
            }

            if (originator is LcValues) {
                ParentPropertyChanged("Values", true);
                return;
            }
            // As in BulkScope, a scheduler takes precedence over immediate calculation.
            if (RecalcScheduler != null) {
                RecalcScheduler.Request();
                return;
            }
            CalculateProject();
        }
        #endregion
        #region Calculation-related methods

        /// <summary>
        /// Writes the field directly, so no property change is raised here.
        /// </summary>
        public void UpdateLabelQuietly(string newlabel) {
            _label = newlabel;
        }

        /// <summary>
        /// Calculates the project.
        /// </summary>
        public void CalculateProject() {
            // While calculation is suspended, nothing runs, including the report notification
            // below.
            if (_suspendcalculation) {
                return;
            }

            // An injected calculation service replaces the built-in calculate-and-sum over
            // Versions.
            if (CalulationService != null) {
                CalulationService.Calculate(this);
            } else {
                Versions?.CalculateThenSum();
            }

            // Reports are told after either calculation path has finished.
            Reports?.CalculationWasUpdated();
        }

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        public void Initialize() {
            // DevelopmentSets and Versions are dereferenced without null checks and must exist;
            // ImpactScenarios and its children are optional.
            foreach (LcDevelopmentSet item in DevelopmentSets.Children) {
                item.SomethingChanged("");
            }

            if (Project.ImpactScenarios?.Children != null) {
                foreach (LcFactorSet item in ImpactScenarios.Children) {
                    item.SomethingChanged();
                }
            }

            if (Project.Reports == null) {
                // This must run before the Reports loop further down, which reads Reports.Children
                // without a null check.
                AddChild(new LcReports(), -1);
            }

            // Undo history is cleared only after the refresh steps above, so the changes made by
            // those steps cannot be undone.
            foreach (LcVersion item in Versions.Children) {
                item.Memento.Clear();
            }

            foreach (LcDevelopmentSet item in DevelopmentSets.Children) {
                item.Memento.Clear();
            }

            foreach (LcReport item in Reports.Children) {
                item.Memento.Clear();
            }

            Project.DevelopmentSets.Memento?.Clear();
            Project.Versions.Memento?.Clear();
            Project.Reports?.Memento?.Clear();
            // Identities are assigned after the history is cleared. The count is kept in
            // AssignedIdentities.
            AssignedIdentities = EnsureIdentities();
        }

        /// <summary>
        /// Number of nodes that received a new identity during the last
        /// call to <see cref="Initialize"/>.
        /// </summary>
        [XmlIgnore]
        public int AssignedIdentities { get; private set; }

        /// <summary>
        /// Walk Versions + Reports subtrees; for any version, group, row
        /// or report with <c>UUID == Guid.Empty</c>, call
        /// <c>LcNode.EnsureIdentity()</c>. Returns the count of
        /// nodes that received a new identity.
        /// </summary>
        public int EnsureIdentities() {
            int assigned = 0;
            Walk(this.Versions, ref assigned);
            Walk(this.Reports, ref assigned);
            return assigned;

            // Every node is visited, but only versions, groups, rows and reports with an empty
            // UUID get an identity and are counted. A null subtree counts 0.
            static void Walk(LcNode node, ref int assigned) {
                if (node == null) {
                    return;
                }
                if (node is LcVersion || node is LcGroup || node is LcRow || node is LcReport) {
                    if (node.UUID == Guid.Empty) {
                        node.EnsureIdentity();
                        assigned++;
                    }
                }
                if (node.Children == null) {
                    return;
                }
                foreach (LcNode child in node.Children) {
                    Walk(child, ref assigned);
                }
            }
        }
        #endregion
        #region Child objects
        /// <summary>
        /// Gets the systems.
        /// </summary>
        [XmlIgnore]
        public LcSystems Systems {
            get {
                return GetFirstChildByType("systems") as LcSystems;
            }
        }

        /// <summary>
        /// Gets the development sets.
        /// </summary>
        [XmlIgnore]
        public LcDevelopmentSets DevelopmentSets {
            get {
                return GetFirstChildByType("developmentsets") as LcDevelopmentSets;
            }
        }

        /// <summary>
        /// Gets the impact scenarios.
        /// </summary>
        [XmlIgnore]
        public LcImpactScenarios ImpactScenarios {
            get {
                return GetFirstChildByType("impactscenarios") as LcImpactScenarios;
            }
        }

        /// <summary>
        /// Determines whether the given LCA module is turned on for this
        /// project. Always true; the module name is ignored.
        /// </summary>
        public bool LcaModuleIsActive(string modulename) {
            return true;
        }

        /// <summary>
        /// Gets the impact development names.
        /// </summary>
        [XmlIgnore]
        public LcSystem ImpactDevelopmentNames {
            get {
                // A named child that is not an LcSystem makes this cast throw. The same applies to
                // the other system lookups below.
                return (LcSystem)Systems.GetChildByName(ImpactScenarios?.LabelsSystemName);
            }
        }

        /// <summary>
        /// Gets the shadowprices development names.
        /// </summary>
        /// <value>
        /// The shadowprices development names.
        /// </value>
        [XmlIgnore]
        public LcSystem ShadowpricesDevelopmentNames {
            get {
                return (LcSystem)Systems.GetChildByName(ShadowpriceScenarios?.LabelsSystemName);
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance has impact system.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance has impact system; otherwise, <c>false</c>.
        /// </value>
        [XmlIgnore]
        public bool HasImpactSystem {
            get {
                return Systems.GetChildByName("impactdevelopmenttypes") != null;
            }
        }

        /// <summary>
        /// Gets the development set names.
        /// </summary>
        [XmlIgnore]
        public LcSystem DevelopmentSetNames {
            get {
                return (LcSystem)Systems.GetChildByName(DevelopmentSets.LabelsSystemName);
            }
        }

        /// <summary>
        /// Gets the calculators.
        /// </summary>
        [XmlIgnore]
        public LcSystem Calculators {
            get {
                return (LcSystem)Systems.GetChildByName("calculators");
            }
        }

        /// <summary>
        /// Gets the criteria system.
        /// </summary>
        [XmlIgnore]
        public LcSystem CriteriaSystem {
            get {
                return (LcSystem)Systems.GetChildByName("criteria");
            }
        }

        [XmlIgnore]
        public override LcSystem CodeSystem {
            get {
                // The first non-null result is cached, so later changes to Systems are not seen
                // here.
                if (_codesystem == null) {
                    _codesystem = (LcSystem)Systems.GetChildByName("codes");
                }
                if (_codesystem == null) {
                    // When there is no "codes" system, the first system is used. This throws if
                    // Systems has no children.
                    _codesystem = Systems.Children[0] as LcSystem;
                }

                return _codesystem;
            }
        }

        /// <summary>
        /// Gets the units system.
        /// </summary>
        [XmlIgnore]
        public LcSystem UnitsSystem {
            get {
                return (LcSystem)Systems.GetChildByName("units");
            }
        }

        /// <summary>
        /// Gets the test list.
        /// </summary>
        /// <value>
        /// The test list.
        /// </value>
        [XmlIgnore]
        public List<string> TestList {
            get {
                // A new list is built on every read, so changes to the returned list are not kept.
                return new List<string>() {
                    "200", "210", "2033", "300", "*Lavenergi (40 kwh per m2)"
                };
            }
        }

        /// <summary>
        /// Gets the year system.
        /// </summary>
        /// <value>
        /// The year system.
        /// </value>
        [XmlIgnore]
        public LcSystem YearSystem {
            get {
                return (LcSystem)Systems.GetChildByName("years");
            }
        }

        #region Effective select-variable with project defaults
        /// <summary>
        /// The project's <c>impactdevelopment</c> choice. Defaults to
        /// <c>"general"</c> when not explicitly set.
        /// </summary>
        [XmlIgnore]
        public override string ImpactDevelopment {
            get {
                if (string.IsNullOrEmpty(_impactdevelopment)) {
                    return "general";
                }
                return _impactdevelopment;
            }
        }

        /// <summary>
        /// The project's <c>impactscenario</c> choice. Defaults to
        /// <c>"flat"</c> when not explicitly set.
        /// </summary>
        [XmlIgnore]
        public override string ImpactScenario {
            get {
                if (string.IsNullOrEmpty(_impactscenario)) {
                    return "flat";
                }
                return _impactscenario;
            }
        }

        /// <summary>
        /// The project's <c>shadowpricecenario</c> choice. Defaults to
        /// <c>"noshadowprice"</c> when not explicitly set; first access also
        /// stores that default.
        /// </summary>
        [XmlIgnore]
        public override string ShadowpriceScenario {
            get {
                if (string.IsNullOrEmpty(_shadowpricescenario)) {
                    _shadowpricescenario = "noshadowprice";
                }
                return _shadowpricescenario;
            }
        }
        #endregion
        /// <summary>
        /// Gets the shadowprice scenarios.
        /// </summary>
        /// <value>
        /// The shadowprice scenarios.
        /// </value>
        [XmlIgnore]
        public LcNode ShadowpriceScenarios {
            get {
                // Matched by class rather than by type string, unlike the lookups that use
                // GetFirstChildByType.
                var v = Children.Where(c => c is LcShadowpriceScenarios);
                if (!v.Any()) {
                    return null;
                } else {
                    return v.First();
                }
            }
        }

        /// <summary>
        /// Gets the knowledge.
        /// </summary>
        [XmlIgnore]
        public LcKnowledge Knowledge {
            get {
                var v = Children.Where(c => c is LcKnowledge);
                if (!v.Any()) {
                    return null;
                } else {
                    return (LcKnowledge)v.First();
                }
            }
        }

        /// <summary>
        /// Gets the maintenance prerequisites.
        /// </summary>
        [XmlIgnore]
        public LcMaintenancePrerequisites MaintenancePrerequisites {
            get {
                var v = Children.Where(c => c is LcMaintenancePrerequisites);
                if (!v.Any()) {
                    return null;
                } else {
                    return (LcMaintenancePrerequisites)v.First();
                }
            }
        }

        /// <summary>
        /// Gets the cost data breakdown.
        /// </summary>
        [XmlIgnore]
        public LcNode CostDataBreakdowns {
            get {
                return GetFirstChildByType("sources");
            }
        }

        /// <summary>
        /// Gets the versions.
        /// </summary>
        [XmlIgnore]
        public LcNode Versions {
            get {
                return GetFirstChildByType("versions");
            }
        }

        /// <summary>
        /// Gets the active versions.
        /// </summary>
        [XmlIgnore]
        public IEnumerable<LcVersion> ActiveVersions {
            get {
                // Lazy: the cast runs during enumeration and throws at the first included child
                // that is not an LcVersion. The "versions" child must exist.
                return GetFirstChildByType("versions").Children.Where(c => c.Exclude == false).Cast<LcVersion>();
            }
        }

        /// <summary>
        /// Gets the report, i.e. the first report in the project.
        /// </summary>
        [XmlIgnore]
        public LcReport Report {
            get {
                // Only the project's direct children are searched; the cast throws if the "report"
                // child is not an LcReport.
                return (LcReport)GetFirstChildByType("report");
            }
        }

        /// <summary>
        /// Gets the reports.
        /// </summary>
        [XmlIgnore]
        public LcReports Reports {
            get {
                return (LcReports)GetFirstChildByType("reports");
            }
        }

        public LcNode ReportSections {
            get {
                return this.GetFirstChildByType("reportsections");
            }
        }
        #endregion
    }
}
