/*
 * Builds System.Data DataSets for charts and tables from a project's versions, chosen by the name
 * passed to Create. Most builders walk the version nodes and fetch each one's result values for a
 * totals type. That object then creates or extends a DataTable, which is tagged with a "ChartType"
 * extended property for the consumer. The comparison set instead fills matrices of pairwise
 * differences between versions, and the prerequisites set lists each version's development rates.
 * Code columns are added afterwards and moved to the front.
 */
using System.Collections.ObjectModel;
using System.Data;

namespace LcModel
{
    public static class LcDataSet
    {
        #region Public Methods

        /// <summary>
        /// Returns null for a null project or for a name that matches no case. Each case fixes the
        /// builder, chart type and list of cost names.
        /// </summary>
        public static DataSet Create(LcProject project, string datasetname)
        {
            if (project == null)
            {
                return null;
            }

            // The version nodes; every builder below receives these or reads project.Versions
            // itself.
            ObservableCollection<LcNode> partnodes = project.Versions.Children;
            switch (datasetname)
            {
                // Four pairwise-difference tables: net present value, annuity, and each of those
                // per gross floor area.
                case "versionscompare":

                    return new DataSet
                    {
                        Tables =
                        {
                            MakeVersionsDifferenceDataTable(project,"Label_BestNetPresentValue", "netpresentvalue"),
                            MakeVersionsDifferenceDataTable(project,"Label_BestAnnuityValue","annuityvalue"),
                            MakeVersionsDifferenceDataTable(project,"Label_BestNetPresentValuePerArea", "npvpersquaremeter"),
                            MakeVersionsDifferenceDataTable(project,"Label_BestAnnuityValuePerArea", "annuityvaluepersquaremeter"),
                        }
                    };

                case "gwp":
                    // One vertical table built across all versions, with a leading "module" column
                    // filled from the LCA module list.
                    return GwpTotals_SingleVerticalTable_DataSet("Test", " ", partnodes, LcConstants.CostTypes.GWPSummeryList, true, LcConstants.CostTypes.LCAModuleList);

                case "gwpsummed":
                    // Names of every node in the flattened code system, passed on as sort names.
                    List<string> codesgwpsummed = project.CodeSystem.Flats.Select(s => s.Name).ToList();
                    return AllYearsSingleTable_DataSet(LcNewTotals.TotalsType.GWPtotals, "lines", " ", partnodes, LcConstants.CostTypes.GWPTotalOnlyList, false, null, codesgwpsummed);

                case "gwpbycode":
                    List<string> codesgwpbasic = project.CodeSystem.Flats.Select(s => s.Name).ToList();
                    return MultiTable_DataSet(LcNewTotals.TotalsType.Codetotals, "DUMMY", "DUMMY2", partnodes,  LcConstants.CostTypes.GWPSummeryList, codesgwpbasic, project.CodeSystem);

                case "prerequisites":
                    return MakeAlternativePrerequisitesDataSet(project);

                case "netpresentvalues":
                    // Main totals as one vertical table with a name column. The later main-totals
                    // cases differ only in chart type, cost list and having no name column.
                    return MainTotals_SingleVerticalTable_DataSet("Test", " ", partnodes, LcConstants.CostTypes.MasterList, true);

                case "costsbygroup":
                    // No code system is given here, so these tables get no code column.
                    return MultiTable_DataSet(LcNewTotals.TotalsType.Grouptotals, "DUMMY", "DUMMY2", partnodes,  LcConstants.CostTypes.DefaultListWithNpvWR, null, null);

                case "costsbycode":
                    List<string> codescalc = project.CodeSystem.Flats.Select(s => s.Name).ToList();
                    // Same per-version code tables as gwpbycode, but with the default cost list
                    // instead of the GWP summary list.
                    return MultiTable_DataSet(LcNewTotals.TotalsType.Codetotals, "DUMMY", "DUMMY2", partnodes, LcConstants.CostTypes.DefaultListWithNpvWOR, codescalc, project.CodeSystem);

                case "costsbyprimary":
                    return MultiTable_DataSet(LcNewTotals.TotalsType.Primarytotals, "DUMMY", "DUMMY2", partnodes, LcConstants.CostTypes.DefaultList, null, null);

                case "costsbysecondary":
                    return MultiTable_DataSet(LcNewTotals.TotalsType.Secondarytotals, "DUMMY", "DUMMY2", partnodes, LcConstants.CostTypes.DefaultList,null,null);

                case "costtypesperyear":
                    // One vertical table per version covering all years.
                    return AllYearsVerticalMultiTable_DataSet(LcNewTotals.TotalsType.Maintotals, "table", "DUMMY2", partnodes, LcConstants.CostTypes.DefaultList, true);

                case "maincostgroups":
                    return MainTotals_SingleVerticalTable_DataSet("stacked", " ", partnodes, LcConstants.CostTypes.DefaultList, false);

                case "summednetpresentvalues":
                    return AllYearsSingleTable_DataSet(LcNewTotals.TotalsType.Maintotals, "lines", " ", partnodes, LcConstants.CostTypes.NetPresentValuesWithoutResidualOnlyList,false, null, null);

                case "npvversionstacked":
                    // "residual" goes to the builder's OnlyIncludeLastValueForThisOne argument.
                    return AllYearsHorizontalMultiTable_DataSet(LcNewTotals.TotalsType.Maintotals, "stacked", "DUMMY2", partnodes, LcConstants.CostTypes.DefaultList, true, "residual");

                case "maincostgroupswithnpv":
                    return MainTotals_SingleVerticalTable_DataSet("columns", " ", partnodes, LcConstants.CostTypes.ShortMasterList,false);

                case "compareversionnpvandresidual":
                    return MainTotals_SingleVerticalTable_DataSet("rows", " ", partnodes, LcConstants.CostTypes.MasterList, false);
                default:
                    break;
            }

            return null;
        }

        /// <summary>
        /// Builds a square table: a read-only "Name" column, then one decimal column per version
        /// named by version.Name, and one row per version. Cell (row v, column w) holds value(v)
        /// minus value(w), and diagonal cells stay DBNull. Column names come from version names, so
        /// two versions sharing a name make Columns.Add throw DuplicateNameException.
        /// </summary>
        internal static DataTable MakeVersionsDifferenceDataTable(LcProject project, string prefix, string costType, decimal grossfloorarea = 0)
        {
            
            DataTable finaldatatable = new();
            DataColumn column = new()
            {
                DataType = System.Type.GetType("System.String"),
                ColumnName = "Name",
                ReadOnly = true
            };
            finaldatatable.Columns.Add(column);

            foreach (LcNode version in project.Versions.Children)
            {
                column = new()
                {
                    DataType = System.Type.GetType("System.Decimal"),
                    ColumnName = version.Name
                };
                finaldatatable.Columns.Add(column);
            }

            //lägg namnen först!
            foreach (LcNode version in project.Versions.Children)
            {
                DataRow newrow = finaldatatable.NewRow();
                newrow[0] = version.Name;
                finaldatatable.Rows.Add(newrow);
            }

            List<int> lowlist = [];
            // Starts at the lowest decimal, so the first difference always replaces it. From then
            // on it holds the largest difference seen.
            decimal low = -decimal.MaxValue;
            for (int vindex = 0; vindex < project.Versions.Children.Count; vindex++)
            {
                for (int verindex = 0; verindex < project.Versions.Children.Count; verindex++)
                {
                    if (vindex != verindex)
                    {
                        decimal v1 = 0;
                        decimal v2 = 0;
                        // An unknown costType leaves both values 0, so every difference is 0 and
                        // every filled row ties.
                        switch (costType)
                        {
                            case "netpresentvalue":
                                v1 = project.Versions.Children[vindex].Results.PostingsLcc.NetPresentValue;
                                v2 = project.Versions.Children[verindex].Results.PostingsLcc.NetPresentValue;
                                break;
                            case "annuityvalue":
                                v1 = project.Versions.Children[vindex].Results.PostingsLcc.AnnuityValue;
                                v2 = project.Versions.Children[verindex].Results.PostingsLcc.AnnuityValue;
                                break;
                            case "npvpersquaremeter":
                                //don´t do this if grossfloorarea = 0
                                decimal versiong = project.Versions.Children[vindex].GrossFloorArea ?? 0;
                                decimal versionh = project.Versions.Children[verindex].GrossFloorArea ?? 0;
                                // A version with no or zero gross floor area keeps 0 on its side
                                // instead of being divided.
                                if (versiong != 0)
                                {
                                    v1 = project.Versions.Children[vindex].Results.PostingsLcc.NetPresentValue / versiong;
                                }
                                if (versionh != 0)
                                {
                                    v2 = project.Versions.Children[verindex].Results.PostingsLcc.NetPresentValue / versionh;
                                }
                                break;
                            case "annuityvaluepersquaremeter":
                                //don´t do this if grossfloorarea = 0
                                decimal versionga = project.Versions.Children[vindex].GrossFloorArea ?? 0;
                                decimal versiongh = project.Versions.Children[verindex].GrossFloorArea ?? 0;
                                if (versionga != 0)
                                {
                                    v1 = project.Versions.Children[vindex].Results.PostingsLcc.AnnuityValue / versionga;
                                }
                                if (versiongh != 0)
                                {
                                    v2 = project.Versions.Children[verindex].Results.PostingsLcc.AnnuityValue / versiongh;
                                }
                                break;
                            default:
                                v1 = 0;
                                v2 = 0;
                                break;
                        }

                        decimal diff = v1 - v2;
                        // Rows reaching the current largest difference are collected, a row once
                        // per tying column, and the list restarts when a larger one appears.
                        // Example: NPVs 100 and 80 give row 0 a cell of 20 and row 1 a cell of
                        // -20, so lowlist is [0].
                        if (diff > low)
                        {
                            low = diff;
                            lowlist.Clear();
                            lowlist.Add(vindex);
                        }
                        else if (diff == low)
                        {
                            lowlist.Add(vindex);
                        }
                        // Column verindex + 1 because column 0 holds the names.
                        finaldatatable.Rows[vindex][verindex + 1] = diff;
                    }
                }
            }
            //find names of best versions.
            List<string> bestversionnames = project.Versions.Children.Where(v => lowlist.Contains(v.Index)).Select(v => v.Label).ToList();

            // Matches lowlist, which holds positions in Children, against each version's Index and
            // joins the labels with spaces. With fewer than two versions no cell is filled and the
            // title is just the prefix and ": ".
            finaldatatable.TableName = prefix + ": " + string.Join(' ', bestversionnames);
            return finaldatatable;
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Returns null unless every version has criteria with as many children as the first
        /// version's. The first version must exist, since First throws on an empty list.
        /// </summary>
        private static DataSet MakeCritria_DataSet(LcNode node, string tablename, string type)
        {
            LcVersion firstversion = (LcVersion)node.Project.Versions.Children.First();
            if (firstversion?.Criteria == null)
            {
                return null;
            }

            foreach (LcVersion version in node.Project.Versions.Children)
            {
                if (version.Criteria == null)
                {
                    return null;
                }

                if (version.Criteria.Children.Count != firstversion.Criteria.Children.Count)
                {
                    return null;
                }
            }

            DataSet returnvalue = new();
            DataTable newTable = new()
            {
                TableName = tablename
            };
            newTable.ExtendedProperties.Add("ChartType", type);
            // "CostList" stores the version labels alongside the chart type.
            newTable.ExtendedProperties.Add("CostList", node.Project.Versions.Children.Select(c => c.Label).ToList());

            DataColumn column = new()
            {
                DataType = System.Type.GetType("System.String"),
                ColumnName = "name"
            };
            newTable.Columns.Add(column);

            // Column headers come from the first version's criteria. Every version's criteria are
            // then read by position, with a missing Amount written as 0.
            foreach (LcNode child in firstversion.Criteria.Children)
            {
                column = new()
                {
                    DataType = System.Type.GetType("System.Decimal"),
                    ColumnName = child.Label
                };
                newTable.Columns.Add(column);
            }

            foreach (LcVersion version in node.Project.Versions.Children)
            {
                DataRow newrow = newTable.NewRow();
                newrow[0] = version.Label;
                for (int i = 0; i < firstversion.Criteria.Children.Count; i++)
                {
                    newrow[i + 1] = version.Criteria.Children[i].Amount ?? 0;
                }
                newTable.Rows.Add(newrow);
            }
            returnvalue.Tables.Add(newTable);
            return returnvalue;
        }

        /// <summary>
        /// One row per version and one percentage column per development type that some version
        /// node actually uses.
        /// </summary>
        private static DataSet MakeAlternativePrerequisitesDataSet(LcProject project)
        {
            DataSet returndataset = new();
            DataTable table = new()
            {
                TableName = " ",
            };
            table.ExtendedProperties.Add("ChartType", "table");

            DataColumn column = new()
            {
                DataType = System.Type.GetType("System.String"),
                ColumnName = LcNode.Localize("version")
            };
            table.Columns.Add(column);

            //lets find all devtypes used
            List<string> usedRates = project.Versions.FlatsUnfiltered.GroupBy(x => x.Indexdevelopment)
                .Select(grp => grp.First().Indexdevelopment).ToList();

            // Grouping by Indexdevelopment and taking each group's first value yields the distinct
            // names used across all version nodes. Only developments of the first development set
            // with those names become columns, in that set's order.
            LcNode[] devs = project.DevelopmentSets.Children[0].Children
                .Where(c => usedRates.Contains(c.Name)).ToArray();

            //lets add a column for every devtype
            foreach (LcNode devnode in devs)
            {
                column = new DataColumn
                {
                    DataType = System.Type.GetType("System.Decimal"),
                    ColumnName = devnode.Label + " %"
                };
                table.Columns.Add(column);
            }
            returndataset.Tables.Add(table);

            //lets add a row for each node, and a value for each cell
            foreach (LcNode node in project.Versions.Children)
            {
                // Each version reads from the development set named by its own DevelopmentSet.
                LcDevelopmentSet devset = (LcDevelopmentSet)node.Project.DevelopmentSets.GetChildByName(node.DevelopmentSet);
                DataRow newrow = table.NewRow();
                // The row is added before its cells are filled; it is the same object, so later
                // writes still land in the table.
                table.Rows.Add(newrow);
                newrow[0] = node.Label;
                for (int node2index = 0; node2index < devs.Count(); node2index++)
                {
                    LcDevelopment dev = (LcDevelopment)devset.GetChildByName(devs[node2index].Name);
                    // A development missing from this version's set leaves the cell DBNull;
                    // otherwise the Value of its first child is shown.
                    if (dev != null)
                    {
                        decimal first = dev.Children.FirstOrDefault().Value;
                        newrow[node2index + 1] = first;
                    }
                }
            }
            return returndataset;
        }

        /// <summary>
        /// Transposed layout: one row per development of the first set except "discontrate", and
        /// one column per version labelled by the version label.
        /// </summary>
        private static DataSet OLDMakeAlternativePrerequisitesDataSet(LcProject project)
        {
            DataSet returndataset = new();
            DataTable table = new()
            {
                TableName = LcNode.Localize("Pricedevelopments")
            };
            table.ExtendedProperties.Add("ChartType", "table");

            DataColumn column = new()
            {
                DataType = System.Type.GetType("System.String"),
                ColumnName = "name"
            };
            table.Columns.Add(column);
            foreach (LcNode node in project.Versions.Children)
            {
                column = new()
                {
                    DataType = System.Type.GetType("System.Decimal"),
                    ColumnName = node.Label
                };
                table.Columns.Add(column);
            }
            returndataset.Tables.Add(table);

            int versioncount = project.Versions.Children.Count;
            foreach (LcNode devnode in project.DevelopmentSets.Children[0].Children.Where(c => c.Name != "discontrate"))
            {
                DataRow newrow = table.NewRow();
                table.Rows.Add(newrow);
                newrow[0] = devnode.Label + " %";

                for (int index = 0; index < versioncount; index++)
                {
                    LcVersion version = ((LcVersion)project.Versions.Children[index]);
                    LcDevelopmentSet devset = (LcDevelopmentSet)version.Project.DevelopmentSets.GetChildByName(version.DevelopmentSet);
                    LcDevelopment dev = (LcDevelopment)devset.GetChildByName(devnode.Name);
                    if (dev != null)
                    {
                        decimal first = dev.Children.FirstOrDefault().Value;
                        newrow[index + 1] = first;
                    }
                }
            }
            return returndataset;
        }

        /// <summary>
        /// Passes one table through every version's MakeDataTable_ToVertical, starting from null,
        /// so each call extends the same table, also handing over that version's End value. With no
        /// versions the table stays null and setting TableName throws.
        /// </summary>
        private static DataSet GwpTotals_SingleVerticalTable_DataSet(string type, string tablename, ObservableCollection<LcNode> partnodes, List<string> costlist, bool makenamecolumn, List<string> codelist)
        {
            DataSet returnvalue = new();
            DataTable table = null;
            foreach (LcNode row in partnodes)
            {
                table = row.Totals.GwpTotals.MakeDataTable_ToVertical(table, row.DataTableName, costlist, row.End.Value, makenamecolumn);
            }
            table.TableName = tablename;
            table.ExtendedProperties.Add("ChartType", type);
            // Module names fill the new first column by row position.
            AddCodeColumn(table, "module", codelist);
            returnvalue.Tables.Add(table);
            return returnvalue;
        }

        /// <summary>
        /// Inserts a string column at position 0 and writes codes[i] into row i. More rows than
        /// codes throws ArgumentOutOfRangeException, and extra codes are ignored.
        /// </summary>
        private static void AddCodeColumn(DataTable dt, string header, List<string> codes)
        {
            DataColumn column = new()
            {
                DataType = System.Type.GetType("System.String"),
                ColumnName = header,
                ReadOnly = false
            };
            dt.Columns.Add(column);
            column.SetOrdinal(0);

            int index = 0;
            foreach (DataRow row in dt.Rows)
            {
                row[0] = codes[index];
                index++;
            }
        }

        /// <summary>
        /// Inserts a string column at position 0. The former first column then sits at index 1, and
        /// its text is looked up by name in the code system to fill in that node's Code.
        /// </summary>
        private static void AddCodeColumn(DataTable dt, string header, LcSystem codesystem)
        {
            DataColumn column = new()
            {
                DataType = System.Type.GetType("System.String"),
                ColumnName = header,
                ReadOnly = false
            };
            dt.Columns.Add(column);
            column.SetOrdinal(0);

            foreach (DataRow row in dt.Rows)
            {
                row[0] = codesystem.GetChildByName(row[1].ToString()).Code;
            }
        }

        /// <summary>
        /// Same single-table threading as the GWP variant, but over main totals and without a code
        /// column. Empty partnodes also leave the table null here.
        /// </summary>
        private static DataSet MainTotals_SingleVerticalTable_DataSet(string type, string tablename, ObservableCollection<LcNode> partnodes, List<string> costlist, bool makenamecolumn)
        {
            DataSet returnvalue = new();

            DataTable table = null;
            foreach (LcNode row in partnodes)
            {
                table = row.Totals.MainTotals.MakeDataTable_ToVertical(table, row.DataTableName, costlist, row.End.Value, makenamecolumn);
            }
            table.TableName = tablename;
            table.ExtendedProperties.Add("ChartType", type);
            returnvalue.Tables.Add(table);
            return returnvalue;
        }

        private static DataSet AllYearsSingleTable_DataSet(LcNewTotals.TotalsType totalstype, string type, string label, ObservableCollection<LcNode> partnodes, List<string> costnames, bool useunsummedvalues, string OnlyIncludeLastValueForThisOne, List<string> sortnames)
        {

            // The full list of version table names is passed to every call, together with the
            // running table.
            List<string> collectednames = partnodes.Select(p => p.DataTableName).ToList();

            DataSet returndataset = new();
            DataTable dt = null;
            foreach (LcNode version in partnodes)
            {
                dt = version.Totals.GetByType(totalstype).MakeDataTable_AllYearsToHorizontal(dt, label, costnames, useunsummedvalues, OnlyIncludeLastValueForThisOne, collectednames, sortnames);
            }

            // With no versions dt is still null here, and Tables.Add throws ArgumentNullException.
            returndataset.Tables.Add(dt);
            dt.ExtendedProperties.Add("ChartType", type);
            return returndataset;
        }

        /// <summary>
        /// Unlike the single-table builders, each version gets a fresh table named after its
        /// DataTableName.
        /// </summary>
        private static DataSet AllYearsHorizontalMultiTable_DataSet(LcNewTotals.TotalsType totalstype, string type, string label, ObservableCollection<LcNode> partnodes, List<string> costnames, bool useunsummedvalues, string OnlyIncludeLastValueForThisOne)
        {
            DataSet returndataset = new();

            foreach (LcNode version in partnodes)
            {
                DataTable dt = null;
                dt = version.Totals.GetByType(totalstype).MakeDataTable_AllYearsToHorizontal(dt, version.DataTableName, costnames, useunsummedvalues, OnlyIncludeLastValueForThisOne, null, null);
                dt.ExtendedProperties.Add("ChartType", type);
                returndataset.Tables.Add(dt);
            }
            return returndataset;
        }

        private static DataSet AllYearsVerticalMultiTable_DataSet(LcNewTotals.TotalsType totalstype, string type, string label, ObservableCollection<LcNode> partnodes, List<string> costnames, bool useunsummedvalues)
        {
            DataSet returndataset = new();

            foreach (LcNode version in partnodes)
            {
                // Each version's End must be set, since End.Value throws on null.
                DataTable dt = version.Totals.GetByType(totalstype).MakeDataTable_AllYearsToVertical(version.DataTableName, costnames, useunsummedvalues, version.End.Value);
                dt.ExtendedProperties.Add("ChartType", type);
                returndataset.Tables.Add(dt);
            }
            return returndataset;
        }

        /// <summary>
        /// One horizontal table per version. Versions whose totals of this type are null are
        /// skipped, and a code column is added only when a code system is given.
        /// </summary>
        private static DataSet MultiTable_DataSet(LcNewTotals.TotalsType totalstype, string type, string label, ObservableCollection<LcNode> partnodes, List<string> costlist, List<string> sortnames, LcSystem codesystem)
        {
            //partnodes are the active versions
            DataSet returnvalue = new();
            foreach (LcNode node in partnodes)
            {
                //Gwptotals and Totals and all other things are saved in the results objects.
                //we will make the tables one version at a time
                //but we will end up with as many tables as there are versions.
                LcResultValues toReplace = node.Totals.GetByType(totalstype);
                if (toReplace != null)
                {
                    var datatable = toReplace.MakeDataTable_ToHorizontal(node.DataTableName, costlist, node.End.Value, sortnames);
                    datatable.ExtendedProperties.Add("ChartType", type);
                    if (codesystem != null)
                    {
                        AddCodeColumn(datatable, "code", codesystem);
                    }
                    returnvalue.Tables.Add(datatable);
                }
            }
            return returnvalue;
        }
        #endregion Private Methods
    }
}
