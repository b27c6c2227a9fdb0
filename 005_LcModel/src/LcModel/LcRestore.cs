/*
 * Models a restore cost node whose cost is a percentage of amount times unit price, and whose
 * event years repeat every restore interval from its start until just before End. With no local
 * interval, the parent's interval is used, capped at the parent's lifetime, and the default start
 * is the parent's start plus that interval. CalulateEventYears fills the list that OccurrenceCount
 * and maintenance nodes read, so it has to run before those years are used. Setting Percentage
 * clears an explicit cost, and setting the cost clears a local percentage.
 */
using LcModel.Changes;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace LcModel
{
    public class LcRestore:LcNode
    {
        /// <summary>
        /// The event list is created here so CalulateEventYears and OccurrenceCount can use it
        /// directly; lifetime, amount and sum are marked as not local.
        /// </summary>
        public LcRestore()
        {
            _eventyears = new System.Collections.Generic.List<int>();
            base._haslocaloccurrencecost = true;
            base._haslocalresultvalues = true;
            base._haslocalrestoreinterval = true;
            base._haslocalrestore = true;
            base._haslocalrestoreinterval = true;
            base._haslocallifetime = false;
            base._haslocalamount = false;
            base._haslocalsum = false;
            base._haslocalstart = true;
            base._haslocalend = true;
            base._haslocalpercentage = true;
            base._haslocaldescription = true;
        }


        public override bool ShouldSerializeType()
        {
            return false;
        }



        public override string CostType
        {
            get { return "restore"; }
        }


        /// <summary>
        /// Requires a restore interval, a non-zero occurrence cost and a start that is set and lies
        /// before End; with a null End the Start &gt;= End test is false and does not reject.
        /// </summary>
        [XmlIgnore]
        public override bool HasImpactOnCalculation
        {
            get
            {
                if (RestoreInterval == null)
                {
                    return false;
                }
                if (OccurrenceCost == null)
                {
                    return false;
                }
                if (OccurrenceCost == 0)
                {
                    return false;
                }
                if (this.Start >= this.End)
                {
                    return false;
                }
                if (this.Start == null)
                {
                    return false;
                }

                return true;
            }
        }

        [XmlIgnore]
        public override int? OccurrenceCount => _eventyears == null ? _parent?.OccurrenceCount : EventYears.Count;


        /// <summary>
        /// An explicit cost wins; otherwise the cost is amount × unit price × Restore / 100, e.g.
        /// 10 × 150 × 20 % = 300, and any null operand gives null.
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

                var d = Amount * Unitprice;
                var m = d * Restore * (1M / 100M);
                
                return m;
            }
            // A local percentage is cleared before the explicit cost is stored under the
            // restore-specific property id.
            set
            {
                if (!PercentageIsInherited)
                {
                    Percentage = null;
                }
                SetValue(ref _occurrencecost, value, PropId.OccurrenceCostRestore);
            }
        }




        /// <summary>
        /// The percentage is stored as the base Restore value; setting it drops any explicit
        /// occurrence cost so the cost is derived again.
        /// </summary>
        [XmlIgnore]
        public override decimal? Percentage
        {
            get { return base.Restore; }
            set {
                _occurrencecost = null;
                base.Restore = value;
                RaisePropertyChanged("Percentage");

            }
        }


        [XmlIgnore]
        public override bool PercentageIsInherited
        {
            get { return RestoreIsInherited; }
        }

        [XmlIgnore]
        public override int? Interval
        {
            get
            {
                return RestoreInterval;
            }
            set
            {
                RestoreInterval = value;
            }
        }

        [XmlIgnore]
        public override bool IntervalIsInherited
        {
            get
            {
                return RestoreIntervalIsInherited;
            }
        }

        /// <summary>
        /// Returns 3 when no local interval is stored but one is available, 2 when a local one is
        /// stored and the parent has one too, or when the stored value differs from the parent's,
        /// and 0 otherwise.
        /// </summary>
        [XmlIgnore]
        public override int IntervalSource
        {
            get
            {
                if (!_restoreinterval.HasValue && RestoreInterval != null)
                {
                    return 3;
                }
                if (_restoreinterval.HasValue && _parent?.RestoreInterval != null)
                {
                    return 2;
                }

                if (_restoreinterval != _parent?.RestoreInterval)
                {
                    return 2;
                }

                return 0;
            }
        }

        /// <summary>
        /// A local value comes first, then null when there is no parent. Otherwise the parent's
        /// interval is used, replaced by the parent's lifetime when the parent has no interval or
        /// its lifetime is shorter, e.g. parent interval 30 and lifetime 25 gives 25.
        /// </summary>
        [XmlIgnore]
        public override int? RestoreInterval
        {
            get
            {
                if (_restoreinterval != null)
                {
                    return _restoreinterval;
                }
                if (_parent == null)
                {
                    return null;
                }

                if (_parent.RestoreInterval == null || _parent.Lifetime < _parent.RestoreInterval)
                {
                    return _parent.Lifetime;
                }
                return _parent.RestoreInterval;
            }
            // After storing, the change is passed to NotifyLeafAndDirtyBubble and dependent
            // properties are announced, including Start, whose default derives from this interval.
            set
            {
                base.RestoreInterval = value;
                NotifyLeafAndDirtyBubble("", this);
                RaisePropertyChanged("Interval");
                RaisePropertyChanged("Start");
                RaisePropertyChanged("MaintenanceIntervalIsInherited");
                RaisePropertyChanged("IntervalIsIrregular");
                RaisePropertyChanged("DecendantCanUseRestoreInterval");
            }
        }

        /// <summary>
        /// True when this node's lifetime is below the parent's interval and that interval is not a
        /// whole multiple of this one, e.g. parent 30 with own 20 is irregular but own 10 is not;
        /// the zero check avoids a modulo by zero.
        /// </summary>
        [XmlIgnore]
        public override bool IntervalIsIrregular  
        {
            get
            {
                if (Lifetime < Parent.RestoreInterval && RestoreInterval != 0 && Parent.RestoreInterval % RestoreInterval != 0)
                {
                    return true;
                }

                return false;

            }
        }

        /// <summary>
        /// A stored start wins, then the computed default, then the parent's start; values of 0 or
        /// below become null.
        /// </summary>
        [XmlIgnore]
        public override int? Start
        {
            get
            {
                int? calstart = CalulateRetoreStart();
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
        /// The default first restore year is the parent's start plus one interval, e.g. 2 + 25 =
        /// 27; a sum of 0 or less gives null. Unlike maintenance, there is no lifetime check.
        /// </summary>
        private int? CalulateRetoreStart()
        {

            int v = (RestoreInterval ?? 0) + (_parent?.Start ?? 0);
            if (v > 0)
            {
                return v;
            }
            return null;
        }

        /// <summary>
        /// The start is written only when one is stored locally and it differs from the computed
        /// default, so a start equal to the default is not serialized.
        /// </summary>
        public override bool ShouldSerializeStartAsText()
        {
            if (CalulateRetoreStart() == _start)
            {
                return false;
            }

            return _start ==null? false: true ;
        }

        /// <summary>
        /// Nothing is added when Start (null taken as 0) is not before End, and one year is added
        /// when there is no interval. Otherwise years run from Start in interval steps and exclude
        /// End, e.g. start 27, interval 25, end 80 gives 27, 52 and 77.
        /// </summary>
        public override void CalulateEventYears()
        {
            _eventyears.Clear();

            if ((Start ?? 0) >= End)
            {
                return;
            }

            if (Interval == null || Interval == 0)
            {
                _eventyears.Add(Start ?? 0);
                return;
            }

            var iv = Interval.Value;
            for (int i = Start ?? 0; i < End; i = i + iv)
            {
                _eventyears.Add(i);
            }
        }


    }
}
