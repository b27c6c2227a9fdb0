/*
 * Models a maintenance cost node whose cost is a percentage of amount times unit price, and whose
 * event years are spaced by the maintenance interval but restart after each restore event. The
 * node finds its restore node by climbing to the nearest ancestor of cost type "acquire" and
 * taking that ancestor's first descendant of cost type "restore", then caches it.
 * CalulateEventYears recomputes the restore node's years first and then builds its own list, which
 * OccurrenceCount reads back. Percentage and OccurrenceCost are two views of one value: setting
 * the percentage clears an explicit cost, and setting the cost clears a local percentage.
 */
using LcModel.Changes;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace LcModel
{
    public class LcMaintain:LcNode
    {
        /// <summary>
        /// Marks which properties this node keeps locally; the event-year list is created here so
        /// CalulateEventYears can clear it straight away.
        /// </summary>
        public LcMaintain()
        {
            _eventyears  = new System.Collections.Generic.List<int>();
            base._offsetyear = 1;
            base._haslocaloccurrencecost = true;
            base._haslocalresultvalues = true;
            base._hasLocalmaintenancecost = true;
            base._haslocalmaintenance = true;
            base._haslocalrestore = true;
            base._haslocalmaintenanceinterval = true;
            base._haslocalstart = true;
            base._haslocalend = true;
            base._haslocaldescription = true;
            base._haslocalpercentage = true;
        }

        /// <summary>
        /// Filled by RestoreNode on the first lookup that finds an acquire ancestor, and not reset
        /// anywhere in this class.
        /// </summary>
        [XmlIgnore]
        private LcRestore _restorenode;

        public override bool ShouldSerializeType()
        {
            return false;
        }

        public override string CostType
        {
            get { return "maintain"; }
        }

        /// <summary>
        /// Counts only with a non-zero occurrence cost, a start before the end, a non-zero interval
        /// and a restore node, where maintenance must be more frequent than restore unless its
        /// interval is 1; e.g. maintenance every 5 years with restore every 4 gives false,
        /// maintenance every 1 year with restore every 4 gives true.
        /// </summary>
        [XmlIgnore]
        public override bool HasImpactOnCalculation
        {
            get
            {
                if (OccurrenceCost == null)
                {
                    return false;
                }
                if (OccurrenceCost == 0)
                {
                    return false;
                }
                // If Start or End is null, the lifted comparison is false, so a missing bound does
                // not reject the node here.
                if (this.Start >= this.End)
                {
                    return false;
                }
                if (MaintenanceInterval == null || MaintenanceInterval == 0)
                {
                    return false;
                }

                if (RestoreNode == null || (this.MaintenanceInterval >= RestoreNode.Interval && MaintenanceInterval > 1))
                {
                    return false;
                }

                // This rejects a yearly maintenance interval when the restore interval is 1 or
                // less, the case the previous check let through.
                if (RestoreNode.Interval <= 1)
                {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Maps the base class's generic Interval onto the maintenance interval in both directions.
        /// </summary>
        [XmlIgnore]
        public override int? Interval
        {
            get
            {
                return MaintenanceInterval;
            }
            set
            {
                MaintenanceInterval = value;
            }
        }

        [XmlIgnore]
        public override bool IntervalIsInherited
        {
            get
            {
                return MaintenanceIntervalIsInherited;
            }
        }

        /// <summary>
        /// Returns 3 when no local interval is stored but one is available, 2 when a local one is
        /// stored and the parent also has one, 1 when the stored value differs from the parent's,
        /// such as a local value with no parent value, and 0 otherwise.
        /// </summary>
        [XmlIgnore]
        public override int IntervalSource
        {
            get
            {
                if (!_maintenanceinterval.HasValue && MaintenanceInterval != null)
                {
                    return 3;
                }
                if (_maintenanceinterval.HasValue && _parent?.MaintenanceInterval != null)
                {
                    return 2;
                }

                if (_maintenanceinterval != _parent?.MaintenanceInterval)
                {
                    return 1;
                }

                return 0;
            }
        }

        /// <summary>
        /// When cost and percentage are inherited, scales the percentage by the interval, e.g. 2 %
        /// every 5 years gives 10. Otherwise it derives the percentage from the occurrence cost,
        /// e.g. cost 300 on amount 10 × unit price 150 gives 300·100/1500 = 20. The zero checks
        /// keep the division defined, and Percentage is the fallback.
        /// </summary>
        [XmlIgnore]
        public override decimal? CalulatedPercentage
        {
            get
            {
                if (OccurrenceCostAndPercentIsInherited)
                {
                    decimal? m1 = Percentage;
                    decimal? m2 = MaintenanceInterval;
                    decimal? m = m1 * m2;
                    return m;
                }
                else
                {
                    if (Amount != null && Unitprice != null && (!Equals(Amount, new decimal(0))) && !Equals(Unitprice, new decimal(0)))
                    {
                        decimal? m1 = OccurrenceCost * 100M;
                        decimal? m2 = Amount * Unitprice;
                        decimal? m = m1 / m2;
                        return m;
                    }

                    return Percentage;
                }
            }
            set { base.CalulatedPercentage = value; }
        }

        /// <summary>
        /// The percentage is stored as the Maintenance value; the setter drops any explicit
        /// occurrence cost so OccurrenceCost is derived from the new percentage again.
        /// </summary>
        [XmlIgnore]
        public override decimal? Percentage
        {
            get { return Maintenance; }
            set {
                _occurrencecost = null;
                Maintenance = value;
                RaisePropertyChanged("Percentage");
            }
        }


        [XmlIgnore]
        public override bool PercentageIsInherited
        {
            get { return MaintenanceIsInherited; }
        }


        /// <summary>
        /// The first maintenance year is the parent's start plus one interval, e.g. parent start 2
        /// with interval 3 gives 5. The result is null when the interval (null taken as 0) reaches
        /// the lifetime, or when the sum is not positive.
        /// </summary>
        private int? CalulateMaintainStart()
        {
            if ((MaintenanceInterval ?? 0) >= Lifetime)
            {
                return null;
            }

            int v = (MaintenanceInterval ?? 0) + (_parent?.Start ?? 0);
            if (v > 0)
            {
                return v;
            }

            return null;
        }

        /// <summary>
        /// A stored start wins, then the computed one, then the parent's; a result of 0 or below
        /// becomes null, so callers see only positive years or null.
        /// </summary>
        [XmlIgnore]
        public override int? Start
        {
            get
            {
                int? calstart = CalulateMaintainStart();
                int? start = null;
                if (_start != null)
                {
                    start = _start;
                }
                else if (calstart != null)
                {
                    start = calstart;
                }
                else if (_parent?.Start != null)
                {
                    start = _parent?.Start;
                }

                if (start <= 0)
                {
                    return null;
                }
                else
                {
                    return start;
                }
            }
            set
            {
                base.Start = value;
            }
        }



        /// <summary>
        /// When no acquire ancestor exists it returns null without caching, so the lookup is
        /// retried on the next access; the cast expects the first restore descendant to be an
        /// LcRestore.
        /// </summary>
        [XmlIgnore]
        private LcRestore RestoreNode
        {
            get
            {
                if (_restorenode == null)
                {
                    var t = GetAncestorByCostType("acquire");
                    if (t == null)
                    {
                        return null;
                    }
                    _restorenode = (LcRestore)t.GetFirstDesendantByCostType("restore");
                }
                return _restorenode;
            }
        }


        /// <summary>
        /// Leaves the list empty when the interval is 0, no restore node exists, or maintenance is
        /// not more frequent than restore; a null interval counts as 1.
        /// </summary>
        public override void CalulateEventYears()
        {
            _eventyears.Clear();
            int x = 0;
            int maintenanceInterval = MaintenanceInterval ?? 1;
            if (maintenanceInterval == 0)
            {
                return;
            }

            if (RestoreNode == null)
            {
                return;
            }


            if (maintenanceInterval >= RestoreNode.Interval)
            {
                return;
            }


            // The restore years are recomputed first because the loop below reads them.
            int mpos = Start ?? 0;
            RestoreNode.CalulateEventYears();
            // Without restore events, or with yearly maintenance, years run from Start to End
            // inclusive in interval steps; a null End adds nothing.
            if (RestoreNode.EventYears.Count == 0 || maintenanceInterval == 1)
            {
                for (; mpos <= End; mpos += maintenanceInterval)
                {
                    _eventyears.Add(mpos);
                }
            }
            else
            {
                // Whenever the next maintenance would fall on or after the next restore year, it
                // is moved to one interval after that restore so the schedule restarts, e.g. start
                // 3, interval 3, restore at 8, end 15 gives 3, 6, 11, 14.
                int r = 0;
                for (; mpos <= End; x++)
                {
                    _eventyears.Add(mpos);
                    mpos += maintenanceInterval;
                    if (r < RestoreNode.EventYears.Count)
                    {
                        if (mpos >= RestoreNode.EventYears[r])
                        {
                            mpos = RestoreNode.EventYears[r] + maintenanceInterval;
                            r++;
                        }
                    }
                }
            }
        }



        /// <summary>
        /// The list is created in the constructor, so this normally counts the years from the last
        /// CalulateEventYears call; the parent's count is used only if the list is null.
        /// </summary>
        [XmlIgnore]
        public override int? OccurrenceCount => _eventyears == null? _parent?.OccurrenceCount : EventYears.Count;




        /// <summary>
        /// An explicitly set cost wins. Otherwise the cost is amount × unit price × Maintenance /
        /// 100, and it is multiplied by the interval when inherited, e.g. 10 × 150 × 2 % = 30, or
        /// 150 with interval 5. Any null operand gives null.
        /// </summary>
        [XmlIgnore]
        public override decimal? OccurrenceCost
        {

            get
            {


                if (_occurrencecost != null)
                {
                    return _occurrencecost;
                }

                decimal? interval;
                if (OccurrenceCostAndPercentIsInherited)
                {
                    interval = MaintenanceInterval;
                }
                else
                {
                    interval = 1;
                }
                var c = Amount * Unitprice;
                var d = c * Maintenance * (1M / 100M);

                var m = d * interval;

                return m;
            }



            // A local percentage is cleared so it cannot contradict the explicit cost, which
            // SetValue then stores under the maintenance-specific property id.
            set
            {
                if (!PercentageIsInherited)
                {
                    Percentage = null;
                }
                SetValue(ref _occurrencecost, value, PropId.OccurrenceCostMaintain);

            }
        }





    }
}
