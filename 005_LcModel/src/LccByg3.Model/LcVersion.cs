/*
 * A calculation version. Its Criteria child is created on demand and kept in line, by name, with
 * the criteria of the first version under the same parent. CalculateCore marks the results state
 * and clears the result values. SummCalculatations then rebuilds Totals from the flat rows.
 * Finally LCC and LCA postings are summed from the LcGroup children, with an optional plan
 * maintenance line folded into the LCC postings. Names must be unique among siblings, and edits
 * are recorded in the Version undo section.
 */
using LccByg3.Model;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Serialization;
using System.Diagnostics.CodeAnalysis;

namespace LcModel {
    /// <summary>
    /// Node holding calculations.
    /// </summary>
    public class LcVersion : LcNode {

        /// <summary>
        /// Set while UpdateCriteria runs, so a nested call returns at once. Every exit path shown
        /// resets it.
        /// </summary>
        private bool _updateCriteriaLock;

        [XmlIgnore]
        private LcResults _results;

        /// <summary>
        /// Initializes a new instance of the <see cref="LcVersion"/> class.
        /// </summary>
        public LcVersion() {
            _haslocalresultvalues = true;
            _namemustbeunique = true;
            _memento = new LccMementoContainer(ProjectMementoSection.Version);
        }

        /// <summary>
        /// Type of node.
        /// </summary>
        /// <value>The type.</value>
        public override string Type {
            get {
                return "version";
            }
        }

        /// <summary>
        /// Gets or sets the maintenance line.
        /// </summary>
        /// <value>The maintenance line.</value>
        [XmlIgnore]
        public decimal[] PlanMaintenanceLine {
            get; set;
        }

        /// <summary>
        /// Gets or sets the selected tab in the results/groups page.
        /// </summary>
        /// <value>The groups page tab index.</value>
        [XmlIgnore]
        public int GroupsPageTabIndex { get; set; }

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
        /// Gets the criteria.
        /// </summary>
        [XmlIgnore]
        public LcCriteria Criteria {
            get {
                // The memento state is saved and undo recording is paused, so creating the
                // required criteria child is not recorded as a user edit. Recording resumes only
                // if it was on before, so a paused system stays paused.
                bool memstate = LccMementoContainer.GetMementoSystemState();
                LccMementoContainer.PauseMementoSystem();
                //Have to create criteria here because it seems to be a requirement that it exists.
                if (Children == null) {
                    Children = new ObservableCollection<LcNode>();
                }

                if (!Children.Where(c => c is LcCriteria).Any()) {
                    // New criteria go in at index 0 as the first child.
                    this.AddChild(new LcCriteria(), 0);
                }

                if (memstate == true) {
                    LccMementoContainer.ResumeMementoSystem();
                }

                // Never null here, because a criteria child was added above when none existed.
                return Children.Where(c => c is LcCriteria).First() as LcCriteria;
            }
        }

        /// <summary>
        /// Updates the criteria.
        /// </summary>
        public void UpdateCriteria() {
            if (_updateCriteriaLock) {
                return;
            }

            _updateCriteriaLock = true;
            // The first child of the parent is the template. When this version is the template,
            // there is nothing to synchronise.
            LcVersion templateversion = Parent.Children?.First() as LcVersion;
            if (templateversion == this) {
                _updateCriteriaLock = false;
                return;
            }

            if (templateversion.Criteria == null) {
                _updateCriteriaLock = false;
                return;
            }

            // Criteria whose names are missing from the template are collected with ToList before
            // deleting, so DeleteChild does not change a sequence that is still being read.
            // Template criteria missing here are added afterwards. For example, template {A, B}
            // and this version {B, C} gives delete C, then add A.
            var removecriteria = Criteria.Children.Where(c => !templateversion.Criteria.Children.Select(t => t.Name).Contains(c.Name)).ToList();
            var synchroniseCriteria = templateversion.Criteria.Children.Where(c => !Criteria.Children.Select(t => t.Name).Contains(c.Name));

            foreach (var item in removecriteria) {
                Criteria.DeleteChild(item, true);
            }

            foreach (var item in synchroniseCriteria) {
                Criteria.SynroniseAdd(item);
            }
            _updateCriteriaLock = false;
        }

        #region Bulk Action methods
        /// <summary>
        /// Order matters: the state is updated, the values are reset, and Totals are rebuilt before
        /// the postings are summed.
        /// </summary>
        public override void CalculateCore() {
            Results.UpdateState(true);
            ResetResultValues();
            SummCalculatations(ResultValues);
            // Only LcGroup children add to the postings, so criteria and knowledge children are
            // skipped.
            Results.PostingsLcc = LcPostingsUtils.SumNodePostings(Children.Where(c => c is LcGroup));

            // The plan line is wrapped as a "maintain" result line. It is priced with the same
            // development set annuity factors over End, default 120, and its postings are added to
            // the group postings.
            if (PlanMaintenanceLine != null) {
                LcResultValues plan = new LcResultValues();
                plan.GetLine("maintain", 120).Values = PlanMaintenanceLine;
                int end = End ?? 120;
                LcDevelopmentSet devset = (LcDevelopmentSet)Project.DevelopmentSets.GetChildByName(DevelopmentSet);
                decimal[] devvalues = devset.Annuityfactors(end);
                LccPostings planpost = LcPostingsUtils.CreatePostings(plan, devvalues, end);
                Results.PostingsLcc = LcPostingsUtils.SumPostings(new[] { Results.PostingsLcc, planpost });
            }

            Results.PostingsLca = LcPostingsUtils.SumNodePostingsLca(Children.Where(c => c is LcGroup));
        }
	 #endregion

        #region Calculations

        /// <summary>
        /// Sums up Results.
        /// </summary>
        /// <param name="destination">Reference of the destination ResultSet.</param>
        public override void SummCalculatations(LcResultValues destination) {
            // Here a missing End becomes 0, unlike the 120 used in CalculateCore. Totals is
            // replaced with a new LcNewTotals object, not updated in place.
            if (Project == null) {
                return;
            }
            int vend = End ?? 0;
            LcSystem csys = Project?.CodeSystem;
            if (ResultValues != null) {
                this.Totals = new LcNewTotals(csys, this.FlatRows, vend, Project.HasLCA, PlanMaintenanceLine);
                LcDevelopmentSet devset = (LcDevelopmentSet)Project.DevelopmentSets.GetChildByName(DevelopmentSet);
                decimal[] devvalues = devset.Annuityfactors(vend);
                // Annuity values over the same horizon are added to the default cost line, using
                // the version's gross floor area.
                Totals.MainTotals.AddAnnuityValues(LcConstants.CostTypes.DefaultCostlineName, devvalues, vend, GrossFloorArea);

                RaisePropertyChanged("Totals");
            }
        }
        #endregion Summarize

        #region Get/set own VALUES. (Used for indirection and cloning)

        #region Local value

        /// <summary>
        /// Results of this version, created on first access. The setter
        /// ignores the value.
        /// </summary>
        [XmlIgnore]
        public override LcResults Results {
            // Created once, bound to this version, and reused. Values passed to the setter are
            // ignored.
            get {
                if (_results == null) {
                    _results = new LcResults(this);
                }
                return _results;
            }
            set {
            }
        }
        #endregion Local value

        #endregion
    }
}
