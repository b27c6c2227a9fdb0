/*
 * A cost row whose results and flags come from its children. CalculateCore clears the row's own
 * result values and sums its children into them. It then turns them into LCC postings, weighted by
 * the annuity factors of the named development set, and into LCA postings, both over the row's End
 * horizon. Type takes the cost type of the first child. Each HasLocal* property asks the row's
 * Flats and is true when any of them has the same flag. The constructor turns off the row's undo
 * container, so rows do not record their own undo steps.
 */
using LccByg3.Model;
using System;
using System.Linq;
using System.Diagnostics.CodeAnalysis;
using System.Xml.Serialization;

namespace LcModel {
    /// <summary>
    /// Group or row node.
    /// </summary>
    public class LcRow : LcNode {

        /// <summary>
        /// Restore points for the row. The field is only read and written through RestorePoints and
        /// is not serialized.
        /// </summary>
        [XmlIgnore]
        private LccByg3.Model.LcIntervals _restorepoints;

        /// <summary>
        /// Backing field for Results. It stays null until Results is first read.
        /// </summary>
        [XmlIgnore]
        private LcResults _results;

        /// <summary>
        /// Initializes a new instance of the <see cref="LcRow"/> class.
        /// </summary>
        public LcRow() {
            // These flags tell shared node logic that a row keeps its own result values and unit
            // price and counts as a row, not a group.
            _haslocalresultvalues = true;
            _isrow = true;
            _haslocalunitprice = true;
            // The memento container is made for the Row section but with Active = false, so edits
            // on a row are not captured by it until something turns it on.
            _memento = new LccMementoContainer(ProjectMementoSection.Row) { Active = false };
        }

        /// <summary>
        /// True if the first child has a unit price.
        /// </summary>
        [XmlIgnore]
        public override bool HasKeyData {
            // False on null or empty children. Otherwise only the first child decides: it must be
            // an LcBaseNode whose Unitprice has a value. Any other node type gives false.
            get {
                if (Children == null) {
                    return false;
                }

                if (!Children.Any()) {
                    return false;
                }
                if (Children[0] is LcBaseNode) {
                    return Children[0].Unitprice.HasValue;
                } else // is flat
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is verified in sources.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is verified in sources; otherwise, <c>false</c>.
        /// </value>
        [XmlIgnore]
        public override bool VerifiedInSources {
            // Looks only at locked children of the project's "sources" node. The result is true as
            // soon as any flat row under one of them reports KeyDataMatches for this row. With no
            // project or no sources node the row counts as unverified.
            get {
                if (Project?.CostDataBreakdowns == null) {
                    return false;
                }

                foreach (LcNode location in Project.CostDataBreakdowns.Children.Where(c => c.Locked == true)) {
                    if (location.FlatRows.Where(d => d.KeyDataMatches(this)).Any()) {
                        return true;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Gets the type of cost item
        /// </summary>
        /// <value>The type.</value>
        public override string Type {
            // A stored "hide" wins over everything. Otherwise the first child's CostType picks the
            // type, and a missing first child takes the default branch.
            get {
                if (_type == "hide") {
                    return _type;
                }
                // Unknown or missing cost types default to "acquiremaintainrestore".
                switch (FirstChild?.CostType ?? string.Empty) {
                    // "acquire" stays only while FlatsUnfiltered has fewer than three items. For
                    // example, 2 items gives "acquire" and 3 items gives "acquiremaintainrestore".
                    case "acquire": {
                            return FlatsUnfiltered.Count() < 3 ? FirstChild.CostType : "acquiremaintainrestore";
                        }
                    case "cleaning":
                    case "income":
                    case "manage":
                    case "supply":
                    case "nonrecurringcost":
                    case "nonrecurringincome":
                        return FirstChild.CostType;
                    default:
                        return "acquiremaintainrestore";
                }
            }
        }

        /// <summary>
        /// Raises a change of every property of the row (its type and values follow its children).
        /// </summary>
        public void NotifyBrute() {
            // The null property name is passed on as is, so listeners re-read the derived Type and
            // the values together.
            RaisePropertyChanged(null);
        }

        /// <summary>
        /// Returns without work while the row is not attached to a project, because the development
        /// set lookup below needs Project.
        /// </summary>
        public override void CalculateCore() {
            if (Project == null) {
                return;
            }

            // Results are reset before summing so a repeated calculation does not add onto the
            // previous totals.
            ResetResultValues();
            SumRecursive(ResultValues);

            // The row's DevelopmentSet must name an existing development set. Annuityfactors is
            // called on the lookup result without a null check.
            LcDevelopmentSet devset = (LcDevelopmentSet)Project.DevelopmentSets.GetChildByName(DevelopmentSet);
            // A row without End uses 120 years. The same horizon feeds the annuity factors and
            // both posting builders.
            int rowend = End ?? 120;
            decimal[] devvalues = devset.Annuityfactors(rowend);
            Results.PostingsLcc = LcPostingsUtils.CreatePostings(ResultValues, devvalues, rowend);
            Results.PostingsLca = LcPostingsUtils.CreatePostingsLca(ResultValues, rowend);
        }

        /// <summary>
        /// Gets or sets the Restore Points.
        /// </summary>
        [XmlIgnore]
        public LccByg3.Model.LcIntervals RestorePoints {
            get {
                return _restorepoints;
            }
            set {
                _restorepoints = value;
            }
        }

        /// <summary>
        /// Overrides to not calculate units
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance has local units; otherwise, <c>false</c>.
        /// </value>
        public override bool HasLocalUnits {
            // Always true for rows, so shared logic treats a row's units as its own and does not
            // derive them.
            get {
                return true;
            }
        }

        #region clone
        /// <summary>
        /// Copies into c the editable flag and the effective values as read through the getters.
        /// c._type gets the computed Type, not the raw field, so a clone keeps the type the row
        /// showed at copy time, for example "acquire".
        /// </summary>
        internal override void CopyMyVals(LcNode c) {
            c._iseditable = IsEditable;
            c._type = this.Type;
            c._indexdevelopment = this.Indexdevelopment;
            c._impactdevelopment = this.ImpactDevelopment;
        }
        #endregion

        #region Value propagation indicators
        /// <summary>
        /// This and the HasLocal* properties that follow all work the same way: true when any node
        /// in Flats has the same flag, and false when Flats is empty.
        /// </summary>
        public override bool HasSourceDetails {
            get {
                foreach (LcNode f in Flats) {
                    if (f.HasSourceDetails) {
                        return true;
                    }
                }
                return false;
            }
        }

        public override bool HasLocalAmount {
            get {
                foreach (LcNode f in Flats) {
                    if (f.HasLocalAmount) {
                        return true;
                    }
                }
                return false;
            }
        }

        public override bool HasLocalGWP {
            get {
                foreach (LcNode f in Flats) {
                    if (f.HasLocalGWP) {
                        return true;
                    }
                }
                return false;
            }
        }

        public override bool HasLocalMaintenanceCost {
            get {
                foreach (LcNode f in Flats) {
                    if (f.HasLocalMaintenanceCost) {
                        return true;
                    }
                }
                return false;
            }
        }

        public override bool HasLocalOccurrenceCost {
            get {
                foreach (LcNode f in Flats) {
                    if (f.HasLocalOccurrenceCost) {
                        return true;
                    }
                }
                return false;
            }
        }

        public override bool HasLocalOccurrenceCount {
            get {
                foreach (LcNode f in Flats) {
                    if (f.HasLocalOccurrenceCount) {
                        return true;
                    }
                }
                return false;
            }
        }

        public override bool HasLocalIndexDevelopment {
            get {
                foreach (LcNode f in Flats) {
                    if (f.HasLocalIndexDevelopment) {
                        return true;
                    }
                }
                return false;
            }
        }

        public override bool HasLocalLifetime {
            get {
                foreach (LcNode f in Flats) {
                    if (f.HasLocalLifetime) {
                        return true;
                    }
                }
                return false;
            }
        }

        public override bool HasLocalUnitprice {
            get {
                foreach (LcNode f in Flats) {
                    if (f.HasLocalUnitprice) {
                        return true;
                    }
                }
                return false;
            }
        }

        [XmlIgnore]
        public override bool HasLocalInterval {
            get {
                foreach (LcNode f in Flats) {
                    if (f.HasLocalInterval) {
                        return true;
                    }
                }
                return false;
            }
        }

        [XmlIgnore]
        public override bool HasLocalRestoreInterval {
            get {
                foreach (LcNode f in Flats) {
                    if (f.HasLocalRestoreInterval) {
                        return true;
                    }
                }
                return false;
            }
        }

        [XmlIgnore]
        public override bool HasLocalIntervalOrLocalRestoreInterval {
            get {
                foreach (LcNode f in Flats) {
                    if (f.HasLocalIntervalOrLocalRestoreInterval) {
                        return true;
                    }
                }
                return false;
            }
        }

        [XmlIgnore]
        public override bool HasLocalPercentage {
            get {
                foreach (LcNode f in Flats) {
                    if (f.HasLocalPercentage) {
                        return true;
                    }
                }
                return false;
            }
        }

        [XmlIgnore]
        public override bool HasLocalAmountFactor {
            get {
                foreach (LcNode f in Flats) {
                    if (f.HasLocalAmountFactor) {
                        return true;
                    }
                }
                return false;
            }
        }

        [XmlIgnore]
        public override bool HasLocalFrequency {
            get {
                foreach (LcNode f in Flats) {
                    if (f.HasLocalFrequency) {
                        return true;
                    }
                }
                return false;
            }
        }

        [XmlIgnore]
        public override bool HasLocalDescription {
            get {
                foreach (LcNode f in Flats) {
                    if (f.HasLocalDescription) {
                        return true;
                    }
                }
                return false;
            }
        }
        /// <summary>
        /// End year
        /// </summary>
        /// <value>The end.</value>
        public override bool HasLocalEnd {
            // Reports whether any flat holds its own End value. It does not return the end year
            // itself.
            get {
                foreach (LcNode f in Flats) {
                    if (f.HasLocalEnd) {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Start year
        /// </summary>
        /// <value>The start.</value>
        public override bool HasLocalStart {
            // Reports whether any flat holds its own Start value, the same way as HasLocalEnd.
            get {
                foreach (LcNode f in Flats) {
                    if (f.HasLocalStart) {
                        return true;
                    }
                }
                return false;
            }
        }
        #endregion

        #region Get/set own VALUES. Usually not calculated.

        #region Local value

        /// <summary>
        /// Results of this row, created on first access. The setter
        /// ignores the value.
        /// </summary>
        [XmlIgnore]
        public override LcResults Results {
            // The results object is created once, bound to this row, and reused. Assignments
            // through the setter are dropped, so the instance never changes.
            get {
                if (_results == null) {
                    _results = new LcResults(this);
                }
                return _results;
            }
            set {
            }
        }
        #endregion

        #endregion
    }
}
