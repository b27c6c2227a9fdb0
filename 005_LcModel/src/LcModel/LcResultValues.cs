/*
 * Holds a set of result lines, each keyed by a cost type and optionally a name, and builds
 * lifecycle figures and DataTable views from them. GetLine and GetNamedLine find or create a line
 * and set its InUse flag, and Purge drops every line whose flag is false. AddNpvValues folds
 * another instance's cost, income and residual lines into a cumulative netpresentvalue line.
 * AddAnnuityValues reads the NPV lines, so its results only mean something after AddNpvValues has
 * run. The MakeDataTable methods copy line values into tables, and some of them extend a table
 * passed back in from an earlier call.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Xml.Serialization;
using System.Data;
using System.ComponentModel;
using System.Linq;

namespace LcModel
{
    public class LcResultValues : ObservableObject
    {
        /// <summary>
        /// Duplicate lines by cost type or name can exist, and the lookup methods differ in which
        /// duplicate they pick.
        /// </summary>
        private ObservableCollection<LcValuesLine> _costs;

        /// <summary>
        /// Returns its input unchanged; every table builder passes its display names through it.
        /// </summary>
        static public string Localize(string s)
        {
             return s;
        }

        private List<LcValuesLine> _removelist = new List<LcValuesLine>();

        public LcResultValues()
        {
            _costs = new ObservableCollection<LcValuesLine>();
        }


        internal void Purge()
        {
            _removelist.Clear();
            foreach(LcValuesLine cost in _costs)
            {
                if (!cost.InUse) _removelist.Add(cost);
            }
            // Lines are collected first and removed in a second loop because removing from an
            // ObservableCollection while enumerating it throws InvalidOperationException; InUse
            // flags are not changed here.
            foreach (LcValuesLine line2 in _removelist)
            {
                _costs.Remove(line2);
            }
        }

        /// <summary>
        /// XmlSerializer writes each line as its own results element and installs the deserialized
        /// collection through the setter.
        /// </summary>
        [XmlElement("results")]
        public ObservableCollection<LcValuesLine> Costs
        {
            get { return _costs; }
            set { _costs = value; }
        }

        /// <summary>
        /// IsPureCost and IsLCACost are exact complements: a cost type in GWPSummeryList counts as
        /// LCA, and any other cost type counts as pure cost.
        /// </summary>
        private bool IsPureCost(string costtype)
        {
            if (LcConstants.CostTypes.GWPSummeryList.Contains(costtype))
                return false;
            return true;
        }

        private bool IsLCACost(string costtype)
        {
            if (LcConstants.CostTypes.GWPSummeryList.Contains(costtype))
                return true;
            return false;
        }

        /// <summary>
        /// Both views are lazy filters, so they reflect lines added to or removed from the same
        /// collection after the property was read.
        /// </summary>
        [XmlIgnore]
        public IEnumerable<LcValuesLine> PureCosts
        {
            get { return Costs.Where(c => IsPureCost(c.CostType)); }
        }
         [XmlIgnore]
        public IEnumerable<LcValuesLine> LCACosts
        {
            get { return Costs.Where(c => IsLCACost(c.CostType)); }
        }


        public void NotiyTotalChanged()
        {
        }

  


        /// <summary>
        /// Returns the Values of the find-or-create line, so a missing line is added as a side
        /// effect.
        /// </summary>
        internal decimal[] GetNamedLineValues(string name, string costtype, int endyear = 120)
        {
            return GetNamedLine(name, costtype, endyear).Values;
        }



        /// <summary>
        /// Matches on both cost type and name, and the loop does not stop at the first hit, so with
        /// duplicates the last matching line wins; endyear only sizes a newly created line, and an
        /// existing line keeps its length.
        /// </summary>
        internal LcValuesLine GetNamedLine(string name, string costtype, int endyear = 120)
        {
            LcValuesLine retval = null;
            foreach (LcValuesLine line in _costs)
            {
                if (line.CostType == costtype && line.Name == name) retval = line;
            }
            if (retval == null)
            {
                retval = new LcValuesLine(costtype, endyear) { Name = name };
                _costs.Add(retval);
            }
            retval.InUse = true;
            return retval;
        }

        /// <summary>
        /// GetLine never returns null, so these calls also create the line when it is missing.
        /// </summary>
        public decimal[]? GetLineUnsummedValues(string costtype, int endyear = 120)
        {
            return this.GetLine(costtype, endyear)?.UnsummedValues;
        }

        public decimal[]? GetLineValues(string costtype, int endyear = 120)
        {
            return this.GetLine(costtype, endyear)?.Values;
        }


        /// <summary>
        /// Matches on cost type alone and ignores Name, so a named line of that type can be
        /// returned; the last match wins, unlike GetValue, which takes the first.
        /// </summary>
        public LcValuesLine GetLine(string costtype, int endyear = 120)
        {
            LcValuesLine retval = null;
            foreach (LcValuesLine line in _costs)
            {
                if (line.CostType == costtype) retval = line;
            }
            if (retval == null)
            {
                retval = new LcValuesLine(costtype, endyear);
                _costs.Add(retval);
            }
            retval.InUse = true;

            return retval;
        }



        /// <summary>
        /// Resets every line, whatever its InUse flag.
        /// </summary>
        internal void Reset(int endyear)
        {
            foreach (LcValuesLine line in _costs)
            {
                line.Reset(endyear);
            }
        }

        /// <summary>
        /// Builds or extends a table with one row per entry in costnames and one decimal column per
        /// call, filled with each matching line's value at year. Pass null first, then pass the
        /// returned table with the same costnames in the same order so that row positions stay
        /// aligned. For example, costnames [a, b] with makenamecolumn true gives a costtype column
        /// with rows a and b, and then one value column for each call.
        /// </summary>
        internal DataTable MakeDataTable_ToVertical(DataTable dt, string columnname, IEnumerable<string> costnames, int year, bool makenamecolumn)
        {
            List<string> costnameslist = costnames.ToList();
            List<String> strCosts = new List<string>();

            foreach (String s in costnameslist)
                strCosts.Add(Localize(s));


            // Rows and the CostList property are only created on the first call; later calls reuse
            // them.
            if (dt == null)
            {
                dt = new DataTable();
                dt.ExtendedProperties.Add("CostList", strCosts);
                if (makenamecolumn)
                {
                    DataColumn dc = new DataColumn();
                    dc.DataType = System.Type.GetType("System.String");
                    dc.ColumnName = "costtype";
                    dc.ReadOnly = true;
                    dt.Columns.Add(dc);

                    foreach (String costname in costnames)
                    {
                        DataRow dr = dt.NewRow();
                        dr[0] = costname;
                        dt.Rows.Add(dr);
                    }
                }
                else
                {
                    // Without a name column the rows start empty, and the first value column
                    // becomes column 0.
                    foreach (String cost in costnames)
                    {
                        DataRow dr = dt.NewRow();
                        dt.Rows.Add(dr);

                    }
                }
            }
            // for every year assigned we need a column

            DataColumn newcolumn = new DataColumn();
            newcolumn.DataType = System.Type.GetType("System.Decimal");
            newcolumn.ColumnName = columnname;
            dt.Columns.Add(newcolumn);

            // The column just added is always the last one, so its index is Count - 1.
            int newcolumnindex = dt.Columns.Count - 1; ;

            // Lines are matched to rows by trimmed cost type; when several lines share a cost type
            // they all write the same cell, and the last one in the ordering keeps it.
            foreach (LcValuesLine cost in Costs.Where(x => costnames.Contains(x.CostType)).OrderBy(x => Array.IndexOf(costnames.ToArray(), x.CostType)).ToList())
            {
                int rowindex = costnameslist.FindIndex(x => x.Trim() == cost.CostType.Trim());
                dt.Rows[rowindex][newcolumnindex] = cost.Values[year];
            }
            return dt;
        }

        /// <summary>
        /// Adds one row per selected line holding all of its yearly values. Lines are ordered by
        /// their cost type's position in costnames. If sortnames is given, they are then ordered by
        /// their Name's position in it; the sort is stable, so ties keep the cost-type order, and
        /// names missing from sortnames get -1 and come first.
        /// </summary>
        internal DataTable MakeDataTable_AllYearsToHorizontal(DataTable dt, string tablename, List<string> costnames, bool useunsummedvalues, string OnlyIncludeLastValueForThisOne, List<string> metacostlist = null, List<string?>? sortnames = null)
        {
            List<LcValuesLine> correctedordereing = Costs.Where(x => costnames.Contains(x.CostType)).OrderBy(x => Array.IndexOf(costnames.ToArray(), x.CostType)).ToList();
            if (sortnames != null)
            {
                correctedordereing = correctedordereing.OrderBy(item => sortnames.IndexOf(item.Name)).ToList();
            }

            if (dt == null)
            {
                dt = new DataTable();

                // Without a supplied list, CostList is built from the cost types of the ordered
                // lines.
                if (metacostlist == null)
                {
                    metacostlist = new List<string>();
                    foreach (LcValuesLine line in correctedordereing)
                    {
                        metacostlist.Add(Localize(line.CostType)); // this is problematic for localization because of localization shortening (use metacostlist)
                    }
                }
                dt.ExtendedProperties.Add("CostList", metacostlist); 
                dt.TableName = tablename;
            }
            foreach (LcValuesLine cost in correctedordereing)
            {
                DataRow dr = dt.NewRow();
                Object[]? years = null;
                if (useunsummedvalues)
                {
                    years = cost.UnsummedValues.Cast<Object>().ToArray();
                } else            {
                    years = cost.Values.Cast<Object>().ToArray();
                }
                // we need the columns that may be beyond the name column : fill it in with years as the propert type decimal

                for (int n = dt.Columns.Count;n < years.Length; n++)
                {
                    // Adds decimal columns named by their index until there are as many columns as
                    // values, so an empty table with 121 values gets columns 0 to 120; a table
                    // passed in with existing columns continues numbering from its count.
                    DataColumn newyeartype = new DataColumn();
                    newyeartype.DataType = System.Type.GetType("System.Decimal");
                    newyeartype.ColumnName = n.ToString();
                    dt.Columns.Add(newyeartype);
                }

                // now to fill in the actual row we need the special items that could contain null values
                if (OnlyIncludeLastValueForThisOne == cost.CostType)
                {
                    // For the one cost type named by OnlyIncludeLastValueForThisOne, every entry
                    // but the last is nulled, and ItemArray puts the column default, DBNull here,
                    // in place of null. For example, [5, 6, 7] shows only 7.
                    for(int n=0;n<years.Length-1;n++)
                    {
                        years[n] = null;
                    }
                }
                dr.ItemArray = years;
                dt.Rows.Add(dr);

            }

            return dt;
        }

        /// <summary>
        /// Builds a year-by-cost table: an Int32 year column, then one decimal column per selected
        /// line named by its cost type, with rows for years 0 through years inclusive, so years = 2
        /// gives 3 rows. DataTable column names must be unique, so each cost type may appear on at
        /// most one selected line.
        /// </summary>
        internal DataTable MakeDataTable_AllYearsToVertical(string tablename, List<string> costnames, bool useunsummedvalues, int years)
        {
            List<LcValuesLine> correctedordereing = Costs.Where(x => costnames.Contains(x.CostType)).OrderBy(x => Array.IndexOf(costnames.ToArray(), x.CostType)).ToList();

            DataTable dt = new DataTable();
            dt.TableName = "AllYears";

            List<String>? costnamelines = new List<string>();

            DataColumn dc = new DataColumn();
            dc.DataType = System.Type.GetType($"System.Int32");
            dc.ColumnName = Localize("year");
            dt.Columns.Add(dc);

            foreach (LcValuesLine line in correctedordereing)
            {   
                dc = new DataColumn();
                dc.DataType = System.Type.GetType($"System.Decimal");
                dc.ColumnName = Localize(line.CostType);
                dt.Columns.Add(dc);
                costnamelines.Add(Localize(line.CostType));
            }
            dt.ExtendedProperties.Add("CostList", costnamelines);
            dt.TableName = tablename;

            for (int year = 0; year <= years; year++)
            {
                DataRow dr = dt.NewRow();
                dr[0] = year;

                for(int col = 0;col< correctedordereing.Count;col++)
                {
                    // Cells are read back by cost type through GetValue or GetUnsummedValue, which
                    // take the first line of that type; every line must hold at least years + 1
                    // values.
                    if (useunsummedvalues)
                    {
                        dr[col+1] = GetUnsummedValue(correctedordereing[col].CostType, year);
                    }
                    else
                    {
                        dr[col+1] = GetValue(correctedordereing[col].CostType, year);
                    }
                }
               
                dt.Rows.Add(dr);
            }

            return dt;
        }



        /// <summary>
        /// meant for data respresentation the other MakeDataTable function is meant for saving and row consistency 
        /// </summary>
        /// <param name="tablename"></param>
        /// <param name="costnames"></param>
        /// <param name="year"></param>
        /// <param name="sortnames"></param>
        /// <returns></returns>
        internal DataTable MakeDataTable_ToHorizontal(string tablename, IEnumerable<string> costnames, int year, List<string?>? sortnames)
        {
            // Keeps the first line for each Name in first-appearance order; the grouping covers
            // every line, not only those whose cost type is in costnames.
            IEnumerable<LcValuesLine>? correctedlines = this.Costs.GroupBy(x => x.Name).Select(g => g.First()); // remove duplicates

            if (sortnames != null)
            {
                correctedlines = correctedlines.OrderBy(item => sortnames.IndexOf(item.Name));
            }

            List<String> localizedcostnames = new List<String>();
            foreach (LcValuesLine cost in correctedlines) localizedcostnames.Add(Localize(cost.CostType));

            DataTable dt = new DataTable(); // names in columns, not in rows (more convenient to display names in data grids) 
            dt.ExtendedProperties.Add("CostList", localizedcostnames); // cost names as list as seperate extra element
            dt.TableName = tablename;
            DataColumn dc = new DataColumn();
            dc.DataType = System.Type.GetType("System.String");
            // This first column holds each line's Name despite its costtype header.
            dc.ColumnName = Localize("costtype");
            dc.ReadOnly = true;
            dt.Columns.Add(dc);

            foreach (String cost in costnames)
            {
                dc = new DataColumn();
                dc.DataType = System.Type.GetType("System.Decimal");
                dc.ColumnName = Localize(cost);
                dt.Columns.Add(dc);
            }
            // Each row is one name, and each further column is one cost type from costnames,
            // filled with the value at year. For example, lines (A, capex), (A, opex) and (B,
            // capex) with costnames [capex, opex] give row A with both values and row B with capex
            // only.
            foreach (LcValuesLine line in correctedlines)
            {
                DataRow dr = dt.NewRow();
                dr[0] = line.Name;
                int col = 1;
                foreach (String cost in costnames)
                {

                    // A missing name and cost type combination leaves the cell unset, so it stays
                    // DBNull.
                    decimal? v = GetValueByNameAndCostType(line.Name, cost, year);
                    if (v != null)
                        dr[col] = v;

                    col++;
                }
                dt.Rows.Add(dr);

            }

            return dt;
        }

        /// <summary>
        /// Returns the year value from the first line of this cost type, or null when there is
        /// none; unlike GetLine, it never creates a line.
        /// </summary>
        internal decimal? GetValue(string costtype, int year)
        {
            foreach (LcValuesLine line in _costs)
            {
                if (line.CostType == costtype) return line.Values[year];
            }
            return null;
        }
        /// <summary>
        /// Sums Values from year 0 through year inclusive on the first matching line; for example,
        /// year 2 adds entries 0, 1 and 2.
        /// </summary>
        internal decimal? GetValuesSum(string costtype, int year)
        {
            foreach (LcValuesLine line in _costs)
            {
                if (line.CostType == costtype)
                {
                    decimal sum = 0;
                    for (int i = 0; i <= year; i++)
                    {
                        sum += line.Values[i];
                    }
                    return sum;
                }
            }
            return null;
        }

        internal decimal? GetUnsummedValue(string costtype, int year)
        {
            foreach (LcValuesLine line in _costs)
            {
                if (line.CostType == costtype) return line.UnsummedValues[year];
            }
            return null;
        }

        internal decimal? GetValueByNameAndCostType(string name, string costtype, int year)
        {
            foreach (LcValuesLine line in _costs)
            {
                if (line.Name == name && line.CostType == costtype) return line.Values[year];
            }
            return null;
        }

        /// <summary>
        /// Fills four named annuity arrays from the named NPV arrays for years 1 through endyear
        /// and leaves entry 0 untouched. annuitysums needs more than endyear entries and no zero
        /// from 1 to endyear, because decimal division by zero throws. For example, an NPV of 1000
        /// over an annuity sum of 10 gives 100.
        /// </summary>
        internal void AddAnnuityValues(string name, decimal[] annuitysums, int endyear, decimal? grossfloorarea)
        {
            decimal[] npxs = GetNamedLineValues(name, "netpresentvalue", endyear);
            decimal[] npxswithoutResidual = GetNamedLineValues(name, "netpresentvaluewithoutresidual", endyear);
            decimal[] anxs = GetNamedLineValues(name, "annuityvalue", endyear);
            decimal[] anxswithoutResidualvalues = GetNamedLineValues(name, "annuitywhitoutresidualvalue", endyear);

            for (int year = 1; year <= endyear; year++)
            {
                anxs[year] = npxs[year] / annuitysums[year];
                anxswithoutResidualvalues[year] = npxswithoutResidual[year] / annuitysums[year];
            }
            // Per-square-meter lines are only built for a non-null, non-zero floor area; with area
            // 50, an NPV of 1000 gives 20 and an annuity of 100 gives 2.
            if (grossfloorarea != null && grossfloorarea != 0.0m)
            {
                decimal[] npxsgfas = GetNamedLineValues(name, "npvpersquaremeter", endyear);
                decimal[] npxswithoutResidualgfas = GetNamedLineValues(name, "npvpersquaremeterwithoutresidual", endyear);
                decimal[] anxsgfas = GetNamedLineValues(name, "annuityvaluepersquaremeter", endyear);
                decimal[] anxswithoutResidualvaluesgfas = GetNamedLineValues(name, "annuityvaluepersquaremeterwithoutresidual", endyear);

                for (int year = 1; year <= endyear; year++)
                {
                    npxsgfas[year] = npxs[year] / ((decimal)grossfloorarea);
                    npxswithoutResidualgfas[year] = npxswithoutResidual[year] / ((decimal)grossfloorarea);
                    anxsgfas[year] = anxs[year]!=0.0m ? anxs[year] / ((decimal)grossfloorarea) : 0.0m;
                    anxswithoutResidualvaluesgfas[year] = anxswithoutResidualvalues[year] != 0.0m ? anxswithoutResidualvalues[year] / ((decimal)grossfloorarea) : 0.0m;

                }
            }
            
        }

        /// <summary>
        /// Adds another result set's non-GWP lines into this set's netpresentvalue line for years 0
        /// through endyear. Nothing here clears the NPV array first, so the additions stack onto
        /// whatever it already holds, and every base line needs more than endyear values.
        /// </summary>
        internal void AddNpvValues(string name, LcResultValues basevalues, int endyear)
        {
            if (basevalues == null) return;

            //// the NPV line (if it doesn't exist YET)
            decimal[] npxs = null;
            // Without a name, the lookup matches on cost type alone and may return a named line.
            if ( string.IsNullOrEmpty(name))
            {
                npxs = GetLineValues("netpresentvalue", endyear);
            } else
                npxs = GetNamedLineValues(name, "netpresentvalue", endyear);


            // and the others that need to be summed in
            foreach (LcValuesLine line in basevalues.Costs)
            {
                if (!LcConstants.CostTypes.GWPSummeryList.Contains(line.CostType))
                {
                    // Residual values are added year by year without accumulating; for example,
                    // [0, 0, 50] adds 50 at year 2 only.
                    if (line.CostType == "residual")
                    {
                        for (int i = 0; i <= endyear; i++)
                        {
                            npxs[i] += line._values[i];
                        }
                    }
                    else if (line.CostType == "income" || line.CostType == "nonrecurringincome")
                    {
                        // The running total raises each year from that point on; for example,
                        // income [0, 5, 5] adds 0, 5 and 10.
                        decimal minus = 0; // indcome cost are usually income values, and as such decrease the costs
                        for (int i = 0; i <= endyear; i++)
                        {
                            minus += line._values[i]; // this will stay for the rest of the years
                            npxs[i] += minus;
                        }
                    }
                    else
                    {
                        // Any other cost type accumulates negatively; for example, [100, 10, 10]
                        // adds -100, -110 and -120.
                        decimal plus = 0;
                        for (int i = 0; i <= endyear; i++)
                        {
                            plus -= line._values[i]; // this will stay for the rest of the years
                            npxs[i] += plus;
                        }
                    }
                }
            }
        }   
    }
}
