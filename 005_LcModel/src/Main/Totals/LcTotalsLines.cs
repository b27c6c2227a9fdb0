/*
 * Holds yearly result data in two shapes. LcTotalsValuesLine keeps one decimal array per cost
 * type, indexed by year. Its getters report either the entry at _displayyear or, in
 * NetPresentValues, a per-year sum across all non-null arrays. LcValuesLine is a single cost-type
 * series with a summed and an unsummed array, each sized endyear + 1 so year 0 through the end
 * year fit. Reset clears a line for reuse.
 */
using System;
using System.Xml.Serialization;

namespace LcModel
{
	public class LcTotalsValuesLine
	{
		private readonly string _linetype;
		private string _group;
		private readonly string _subgroup;
		/// <summary>
		/// Index read by every scalar getter and upper bound for NetPresentValues, so each non-null
		/// array must hold at least _displayyear + 1 entries.
		/// </summary>
		private int _displayyear;

		protected internal decimal[] _acquireTotals;
		protected internal decimal[] _maintainTotals;
		protected internal decimal[] _manageTotals;
		protected internal decimal[] _restoreTotals;
		protected internal decimal[] _supplyTotals;
		protected internal decimal[] _cleaningTotals;
		protected internal decimal[] _residualTotals;
		protected internal decimal[] _incomeTotals;
		/// <summary>
		/// Has no public property; it is read only by NonRecurringIncome and the two NPV sums.
		/// </summary>
		protected internal decimal[] _nonrecurringincomeTotals;

		// GWP
		protected internal decimal[] _gwppriceTotals;

		public string LineType
		{
			get { return _linetype; }
		}

		public string Group
		{
			get { return _group; }
			set { _group = value; }
		}

		public string SubGroup
		{
			get { return _subgroup; }
		}

		// NPV
		public decimal[] AcquireTotals
		{
			get { return _acquireTotals; }
			set { _acquireTotals = value; }
		}

		public decimal[] MaintainTotals
		{
			get { return _maintainTotals; }
			set { _maintainTotals = value; }
		}

		public decimal[] RestoreTotals
		{
			get { return _restoreTotals; }
			set { _restoreTotals = value; }
		}

		public decimal[] ManageTotals
		{
			get { return _manageTotals; }
			set { _manageTotals = value; }
		}

		public decimal[] SupplyTotals
		{
			get { return _supplyTotals; }
			set { _supplyTotals = value; }
		}

		public decimal[] CleaningTotals
		{
			get { return _cleaningTotals; }
			set { _cleaningTotals = value; }
		}

		public decimal[] ResidualTotals
		{
			get { return _residualTotals; }
			set { _residualTotals = value; }
		}

		public decimal[] IncomeTotals
		{
			get { return _incomeTotals; }
			set { _incomeTotals = value; }
		}

		// GWP
		public decimal[] GwpPriceTotals
		{
			get { return _gwppriceTotals; }
			set { _gwppriceTotals = value; }
		}

		/// <summary>
		/// Leaves line type, group and subgroup null; the readonly ones can only be set through the
		/// three-argument constructor.
		/// </summary>
		public LcTotalsValuesLine()
		{ }

		public LcTotalsValuesLine(string linetype, string group, string subgroup)
		{
			_linetype = linetype;
			_group = group;
			_subgroup = subgroup;
		}

		/// <summary>
		/// Adds the _displayyear entry of every non-null array, GWP included. Null arrays are
		/// skipped rather than propagated, so a line with no arrays returns 0, not null. Unlike
		/// NetPresentValues, the sum is not truncated.
		/// </summary>
		public decimal? NetPresentValue
		{
			get
			{
				decimal npv = 0;
				if (_acquireTotals != null) npv += _acquireTotals[_displayyear];
				if (_maintainTotals != null) npv += _maintainTotals[_displayyear];
				if (_manageTotals != null) npv += _manageTotals[_displayyear];
				if (_restoreTotals != null) npv += _restoreTotals[_displayyear];
				if (_supplyTotals != null) npv += _supplyTotals[_displayyear];
				if (_cleaningTotals != null) npv += _cleaningTotals[_displayyear];
				if (_residualTotals != null) npv += _residualTotals[_displayyear];
				if (_incomeTotals != null) npv += _incomeTotals[_displayyear];
				if (_nonrecurringincomeTotals != null) npv += _nonrecurringincomeTotals[_displayyear];

				if (_gwppriceTotals != null) npv += _gwppriceTotals[_displayyear];

				return npv;
			}
		}

		/// <summary>
		/// Returns _displayyear + 1 entries, one per year from 0, each the sum across all cost
		/// types for that year.
		/// </summary>
		public decimal[] NetPresentValues
		{
			get
			{
				decimal[] npvs = new decimal[_displayyear + 1];
				for(int i = 0; i <= _displayyear; i++)
				{
					decimal npv = 0;
					if (_acquireTotals != null) npv += _acquireTotals[i];
					if (_maintainTotals != null) npv += _maintainTotals[i];
					if (_manageTotals != null) npv += _manageTotals[i];
					if (_restoreTotals != null) npv += _restoreTotals[i];
					if (_supplyTotals != null) npv += _supplyTotals[i];
					if (_cleaningTotals != null) npv += _cleaningTotals[i];
					if (_residualTotals != null) npv += _residualTotals[i];
					if (_incomeTotals != null) npv += _incomeTotals[i];
					if (_nonrecurringincomeTotals != null) npv += _nonrecurringincomeTotals[i];

					if (_gwppriceTotals != null) npv += _gwppriceTotals[i];

					// Truncation drops the fraction toward zero, so 12.7 becomes 12 and -12.7
					// becomes -12.
					npvs[i] = Math.Truncate(npv);
				}
				return npvs;
			}
		}

		/// <summary>
		/// An unknown name, including any GWP name, returns null. A known type whose array is null
		/// returns null too, so a caller cannot tell the two cases apart.
		/// </summary>
		public decimal? CostvalueByType(string costname)
		{
			switch (costname)
			{
				case "acquire":
					return AcquisitionCost;
				case "maintain":
					return MaintainCost;
				case "restore":
					return RestoreCost;
				case "manage":
					return ManageCost;
				case "supply":
					return SupplyCost;
				case "cleaning":
					return CleaningCost;
				case "income":
					return Income;
				case "nonrecurringincome":
					return NonRecurringIncome;
				case "residual":
					return ResidualValue;
				default:
					return null;
			}
		}

		#region Sums

		/// <summary>
		/// Each getter in this region returns null when its array was never set, and otherwise the
		/// entry at _displayyear.
		/// </summary>
		public decimal? AcquisitionCost
		{
			get
			{
				if(_acquireTotals == null) return null;
				return _acquireTotals[_displayyear];
			}
		}

		public decimal? MaintainCost
		{
			get
			{
				if(_maintainTotals == null) return null;
				return _maintainTotals[_displayyear];
			}
		}

		public decimal? RestoreCost
		{
			get
			{
				if(_restoreTotals == null) return null;
				return _restoreTotals[_displayyear];
			}
		}

		public decimal? ManageCost
		{
			get
			{
				if(_manageTotals == null) return null;
				return _manageTotals[_displayyear];
			}
		}

		public decimal? SupplyCost
		{
			get
			{
				if(_supplyTotals == null) return null;
				return _supplyTotals[_displayyear];
			}
		}

		public decimal? CleaningCost
		{
			get
			{
				if(_cleaningTotals == null) return null;
				return _cleaningTotals[_displayyear];
			}
		}

		public decimal? ResidualValue
		{
			get
			{
				if(_residualTotals == null) return null;
				return _residualTotals[_displayyear];
			}
		}

		public decimal? Income
		{
			get
			{
				if(_incomeTotals == null) return null;
				return _incomeTotals[_displayyear];
			}
		}

		public decimal? NonRecurringIncome
		{
			get
			{
				if(_nonrecurringincomeTotals == null) return null;
				return _nonrecurringincomeTotals[_displayyear];
			}
		}

		#region GWP

		public decimal? GwpPrice
		{
			get
			{
				if(_gwppriceTotals == null) return null;
				return _gwppriceTotals[_displayyear];
			}
		}

		#endregion GWP

		#endregion Sums
	}

	/// <summary>
	/// In the totals built by LcNewTotals, Values holds running sums for all but residual lines,
	/// and UnsummedValues holds the per-year amounts.
	/// </summary>
	public class LcValuesLine
	{
		protected internal decimal[] _values;
		protected internal decimal[] _unsummedvalues;

		/// <summary>
		/// Excluded from XML, so it reads false after deserialization; Reset also sets it false.
		/// </summary>
		[XmlIgnore]
		public bool InUse { get; set; }

		[XmlAttribute("name")]
		public string Name { get; set; }

		[XmlAttribute("costtype")]
		public string CostType { get; set; }

		public LcValuesLine() { }

		public LcValuesLine(string costtype, int endyear)
		{
			CostType = costtype;
			// For example, endyear 30 gives 31 slots, years 0 to 30.
			_values = new decimal[endyear + 1];	// to include end year.
			_unsummedvalues = new decimal[endyear + 1];
		}

		[XmlAttribute("values")]
		public decimal[] Values // should only be used in serialization
		{
			get { return _values; }
			set { _values = value; }
		}

		[XmlAttribute("unsummedvalues")]
		public decimal[] UnsummedValues // should only be used in serialization
		{
			get { return _unsummedvalues; }
			set { _unsummedvalues = value; }
		}

		/// <summary>
		/// Arrays that already hold endyear + 1 entries or more are zeroed in place and keep any
		/// extra length. Shorter arrays are replaced by new ones of exactly endyear + 1. A null
		/// array stays null, so a line made by the parameterless constructor gains no storage here.
		/// </summary>
		internal void Reset(int endyear)
		{
			if (_values != null)
			{
				if (_values.Length >= endyear + 1)
				{
					Array.Clear(_values, 0, _values.Length);
				}
				else
				{
					_values = new decimal[endyear + 1];
				}
			}
			if (_unsummedvalues != null)
			{
				if (_unsummedvalues.Length >= endyear + 1)
				{
					Array.Clear(_unsummedvalues, 0, _unsummedvalues.Length);
				}
				else
				{
					_unsummedvalues = new decimal[endyear + 1];
				}
			}
			InUse = false;
		}
	}
}
