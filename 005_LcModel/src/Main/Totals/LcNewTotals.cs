/*
 * Aggregates the per-row result values of a life-cycle analysis into project-wide yearly totals.
 * The constructor walks the flat rows three times. It sums cost and income lines into the main
 * totals, adds net present values to those same totals, and accumulates LCA lines into the GWP
 * totals. An optional plan-maintenance array joins both main-total passes as one extra row.
 * MakeMainTotalDifferences later subtracts another instance's main totals, and GetByType reads any
 * totals field by enum.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LccByg3.Model;
using System.Xml.Serialization;

namespace LcModel
{
	public class LcNewTotals : ObservableObject
	{
		public enum TotalsType
		{
			Maintotals,
			Rowtotals,
			Grouptotals,
			Codetotals,
			Primarytotals,
			Secondarytotals,
			Maintotaldifferences,
			GWPtotals
		}

		private bool _haslca;
		private LcResultValues _maintotals;
		private LcResultValues _rowtotals;
		private LcResultValues _grouptotals;
		private LcResultValues _codetotals;
		private LcResultValues _primarytotals;
		private LcResultValues __secondarytotals;
		private LcResultValues _maintotaldifferences;
		private LcResultValues _gwptotals;
		/// <summary>
		/// The endyear does not indicate the total number of years in the analysispriod. Year number 0 is included
		/// so there is n + 1 years in analysis when, endyear is n.
		/// </summary>
		private int _endyear;

		private ObservableDictionary<string, decimal?> _lcasummery;

		/// <summary>
		/// Any value outside the declared members falls to the default branch and yields null. So
		/// does any field not assigned yet: only main, GWP and difference totals are filled by this
		/// class, and the rest only through their setters.
		/// </summary>
		public LcResultValues GetByType(TotalsType totalstype)
		{
			switch (totalstype)
			{
				case TotalsType.Maintotals: return _maintotals;
				case TotalsType.Rowtotals: return _rowtotals;
				case TotalsType.Grouptotals: return _grouptotals;
				case TotalsType.Codetotals: return _codetotals;
				case TotalsType.Primarytotals: return _primarytotals;
				case TotalsType.Secondarytotals: return __secondarytotals;
				case TotalsType.Maintotaldifferences: return _maintotaldifferences;
				case TotalsType.GWPtotals: return _gwptotals;
				default: return null;
			}
		}

		[XmlElement("maintotals")]
		public LcResultValues MainTotals
		{
			get { return _maintotals; }
			set { _maintotals = value; }
		}

		[XmlElement("maintotaldifferences")]
		public LcResultValues MainTotalDifferences
		{
			get { return _maintotaldifferences; }
			set { _maintotaldifferences = value; }
		}

		[XmlElement("grouptotals")]
		public LcResultValues GroupTotals
		{
			get { return _grouptotals; }
			set
			{
				_grouptotals = value;
			}
		}

		[XmlElement("codetotals")]
		public LcResultValues CodeTotals
		{
			get { return _codetotals; }
			set
			{
				_codetotals = value;
			}
		}

		[XmlElement("primarytotals")]
		public LcResultValues PrimaryTotals
		{
			get { return _primarytotals; }
			set { _primarytotals = value; }
		}

		[XmlElement("secondarytotals")]
		public LcResultValues SecondaryTotals
		{
			get { return __secondarytotals; }
			set { __secondarytotals = value; }
		}

		[XmlElement("rowtotals")]
		public LcResultValues RowTotals
		{
			get { return _rowtotals; }
			set { _rowtotals = value; }
		}

		[XmlElement("gwptotals")]
		public LcResultValues GwpTotals
		{
			get { return _gwptotals; }
			set { _gwptotals = value; }
		}

		[XmlIgnore]
		public ObservableDictionary<string, decimal?> LcaSummery
		{
			get
			{
				// An instance built without LCA exposes no summary at all.
				if (!_haslca) return null;
				// The dictionary is created once with every GWP summary line at 0. Later reads
				// update that same instance instead of replacing it.
				if (_lcasummery == null)
				{
					_lcasummery = new ObservableDictionary<string, decimal?>();
					foreach (string linename in LcConstants.CostTypes.GWPSummeryList)
						_lcasummery.Add(linename, 0);
				}

				// Each read overwrites every entry with the GWP total at the end year, so the
				// summary follows any change to GwpTotals.
				foreach (string linename in LcConstants.CostTypes.GWPSummeryList)
				{
					_lcasummery[linename] = GwpTotals.GetValue(linename, _endyear);
				}
				return _lcasummery;
			}
		}

		/// <summary>
		/// Calculates all totals of the whole class system analysis.
		/// </summary>
		/// <param name="classsystem"></param>
		public LcNewTotals(LcSystem classsystem, IEnumerable<LcNode> flatrows, int eyear, bool HasLca, decimal[] planMaintenanceLine = null)
		{
			_haslca = HasLca;
			_endyear = eyear;
			LcResultValues planMaintenanceResultValues = null;
			// The array is wrapped as a one-line result set under the "maintain" cost type so it
			// can go through the same summing code as a row. The line holds the caller's array
			// itself, not a copy.
			if(planMaintenanceLine != null)
			{
				planMaintenanceResultValues = new LcResultValues();
				var acquireLine = planMaintenanceResultValues.GetLine("maintain", 120);
				acquireLine.Values = planMaintenanceLine;
			}

			_maintotals = new LcResultValues();
			foreach (LcNode row in flatrows)
			{
				AddStandardValues(LcConstants.CostTypes.DefaultCostlineName, row.ResultValues, _maintotals, _endyear);
			}
			if(planMaintenanceResultValues != null)
			{
				AddStandardValues(LcConstants.CostTypes.DefaultCostlineName, planMaintenanceResultValues, _maintotals, _endyear);
			}

			// NPV lines are added only after every row's standard values, and they go into the
			// same default-named line set.
			foreach (LcNode row in flatrows)
			{
				_maintotals.AddNpvValues(LcConstants.CostTypes.DefaultCostlineName, row.ResultValues, _endyear);
			}

			if(planMaintenanceResultValues != null)
			{
				_maintotals.AddNpvValues(LcConstants.CostTypes.DefaultCostlineName, planMaintenanceResultValues, _endyear);
			}

			_gwptotals = new LcResultValues();
			// GWP totals are built whether or not HasLca is set; HasLca only gates LcaSummery.
			foreach (LcNode row in flatrows)
			{
				AddLcaValues(LcConstants.CostTypes.DefaultCostlineName, row.ResultValues, _gwptotals, _endyear);
			}
		}

		public void MakeMainTotalDifferences(LcNewTotals comparevals)
		{
			// Each call discards earlier differences. Both this instance's main totals and
			// comparevals.MainTotals must be non-null.
			_maintotaldifferences = new LcResultValues();
			foreach (string costname in LcConstants.CostTypes.MasterList)
			{
				LcValuesLine maintotalvalues = _maintotals.GetNamedLine(LcConstants.CostTypes.DefaultCostlineName, costname, 120);
				LcValuesLine maintotaldifferences = _maintotaldifferences.GetNamedLine(LcConstants.CostTypes.DefaultCostlineName, costname, 120);
				LcValuesLine comparetotals = comparevals.MainTotals.GetNamedLine(LcConstants.CostTypes.DefaultCostlineName, costname, 120);

				// Only overlapping years are subtracted and only Values, not UnsummedValues. For
				// example, [10, 20, 30] minus [4, 5] writes 6 and 15 at years 0 and 1, and year 2
				// keeps whatever GetNamedLine gave it.
				int min = Math.Min(maintotalvalues._values.Length, comparetotals._values.Length);

				for (int year = 0; year < min; year++)
				{
					maintotaldifferences._values[year] = maintotalvalues._values[year] - comparetotals._values[year];
				}
			}
		}

		/// <summary>
		/// Merges each pure-cost line into the resvals line with the same cost type, also matched
		/// by line name when name is non-empty. Values receives running totals and UnsummedValues
		/// per-year amounts. Source and target arrays need at least endyear + 1 entries. A null
		/// basevalues adds nothing.
		/// </summary>
		private void AddStandardValues(string name, LcResultValues basevalues, LcResultValues resvals, int endyear)
		{
			if (basevalues == null) return;

			foreach (LcValuesLine baseline in basevalues.PureCosts)
			{
				decimal[] maintotalvalues = null;
				decimal[] unsummedTotalValues = null;

				if (string.IsNullOrEmpty(name))
				{
					LcValuesLine sourceline = resvals.GetLine(baseline.CostType, endyear);
					maintotalvalues = sourceline.Values;
					unsummedTotalValues = sourceline.UnsummedValues;
				}
				else
				{
					LcValuesLine sourceline = resvals.GetNamedLine(name, baseline.CostType, endyear);
					maintotalvalues = sourceline.Values;
					unsummedTotalValues = sourceline.UnsummedValues;
				}

				// Residual values are added year by year without accumulating, in both arrays.
				if (baseline.CostType == "residual")
				{
					for (int year = 0; year <= endyear; year++)
					{
						maintotalvalues[year] += baseline._values[year];
						unsummedTotalValues[year] += baseline._values[year];
					}
				}
				else if (baseline.CostType == "income" || baseline.CostType == "nonrecurringincome" || baseline.CostType == "endoflife")
				{
					// Income-like lines keep their sign and accumulate: yearly [5, 0, 3] adds 5,
					// 5, 8 to Values and 5, 0, 3 to UnsummedValues.
					decimal income = 0;
					for (int year = 0; year <= endyear; year++)
					{
						income += baseline._values[year];
						unsummedTotalValues[year] += baseline._values[year];
						maintotalvalues[year] += income;
					}
				}
				else
				{
					// Every other cost type counts as an outflow, negated and accumulated: [100,
					// 50, 0] adds -100, -150, -150 to Values and -100, -50, 0 to UnsummedValues.
					decimal sum = 0;
					for (int year = 0; year <= endyear; year++)
					{
						sum -= baseline._values[year];
						unsummedTotalValues[year] -= baseline._values[year];
						maintotalvalues[year] += sum;
					}
				}
			}
		}

		/// <summary>
		/// Works like the income branch of AddStandardValues, but on the LCA lines: amounts stay
		/// positive and accumulate in Values, while per-year amounts go to UnsummedValues.
		/// </summary>
		private void AddLcaValues(string name, LcResultValues basevalues, LcResultValues resvals, int endyear)
		{
			if (basevalues == null) return;

			foreach (LcValuesLine baseline in basevalues.LCACosts)
			{
				decimal[] maintotalvalues = null;
				decimal[] unsummedTotalValues = null;

				if (string.IsNullOrEmpty(name))
				{
					LcValuesLine sourceline = resvals.GetLine(baseline.CostType, endyear);
					maintotalvalues = sourceline.Values;
					unsummedTotalValues = sourceline.UnsummedValues;
				}
				else
				{
					LcValuesLine sourceline = resvals.GetNamedLine(name, baseline.CostType, endyear);
					maintotalvalues = sourceline.Values;
					unsummedTotalValues = sourceline.UnsummedValues;
				}

				decimal sum = 0;
				for (int year = 0; year <= endyear; year++)
				{
					sum += baseline._values[year];
					unsummedTotalValues[year] += baseline._values[year];
					maintotalvalues[year] += sum;
				}
			}
		}
	}
}
