/*
 * Turns one spreadsheet row into life-cycle model nodes by reading cells through a dictionary that
 * maps column names (SpreadSheet34NodeValueTypes member names, sometimes with a suffix) to column
 * indexes. Each node factory builds one of two shapes. When wrapInBaseNodes is true, it returns an
 * LcBaseNode holding the Base* column values, with one typed child holding the row-level values.
 * When it is false, it returns the typed node alone, filled mostly from the Base* columns. The
 * Get*OrNull readers give null (or false) for an unmapped column, a missing cell or a cell of the
 * wrong type, so gaps in a sheet leave properties unset instead of throwing. The row and
 * dictionary are only read, and no state is kept between calls.
 */
using LcModel;

namespace LccByg3.Utils
{
    /// <summary>
    /// Creates model nodes from the rows of PMV excel sheets.
    /// </summary>
    internal static class LcNative34NodeFactory
    {
        /// <summary>
        /// LcCriterion (Special)
        /// </summary>
        /// <remarks>
        /// When inserting Criterion nodes, we need to check if they are base nodes or not.
        /// If they are not a base, we have to wrap them in a base.
        /// </remarks>
        internal static LcModel.LcNode Create_CritereonNode(NPOI.SS.UserModel.IRow row, System.Collections.Generic.Dictionary<string, int> indexDic, bool wrapInBaseNodes)
        {
            // Both branches assign lcn, so the returned node is never null.
            LcModel.LcNode lcn = null;
            // The flag picks the shape of the result: a base node with a child, or a single flat
            // node.
            if (wrapInBaseNodes)
            {
                // In the wrapped form the criterion row becomes an LcBaseNode carrying
                // BaseUnitprice. Its LcManage child takes the row-level Amount and Unitprice
                // columns.
                lcn = new LcModel.LcBaseNode()
                {
                    Unitprice = GetDecimalOrNull(row, indexDic, SpreadSheet34NodeValueTypes.BaseUnitprice.ToString())
                };
                lcn.AddChild(new LcModel.LcManage()
                {
                    Amount = GetDecimalOrNull(row, indexDic, SpreadSheet34NodeValueTypes.Amount.ToString()),
                    Unitprice = GetDecimalOrNull(row, indexDic, SpreadSheet34NodeValueTypes.Unitprice.ToString()),
                });
            }
            else
            {
                // In the flat form only BaseUnitprice is read, stored as the LcManage Unitprice;
                // Amount is not read here.
                lcn = new LcModel.LcManage()
                {
                    Unitprice = GetDecimalOrNull(row, indexDic, SpreadSheet34NodeValueTypes.BaseUnitprice.ToString())
                };
            }

            return lcn;
        }
        #region Generic node factory

        /// <summary>
        /// LcAcquire (Special)
        /// </summary>
        internal static LcModel.LcNode Create_AcquireNode(NPOI.SS.UserModel.IRow row, System.Collections.Generic.Dictionary<string, int> indexDic, bool wrapInBaseNodes)
        {
            LcModel.LcNode lcn = null;

            // The wrapped form splits lifetime and price between two levels: Base* columns on the
            // parent and plain columns on the child.
            if (wrapInBaseNodes)
            {
                lcn = new LcModel.LcBaseNode()
                {
                    Lifetime = GetIntegerOrNull(row, indexDic, SpreadSheet34NodeValueTypes.BaseLifetime.ToString()),
                    Unitprice = GetDecimalOrNull(row, indexDic, SpreadSheet34NodeValueTypes.BaseUnitprice.ToString()),
                };
                // Only the child carries Start and End, so the period lives below the base node.
                lcn.AddChild(new LcModel.LcAcquire()
                {
                    Start = GetIntegerOrNull(row, indexDic, SpreadSheet34NodeValueTypes.Start.ToString()),
                    End = GetIntegerOrNull(row, indexDic, SpreadSheet34NodeValueTypes.End.ToString()),
                    Amount = GetDecimalOrNull(row, indexDic, SpreadSheet34NodeValueTypes.Amount.ToString()),
                    Lifetime = GetIntegerOrNull(row, indexDic, SpreadSheet34NodeValueTypes.Lifetime.ToString()),
                    Unitprice = GetDecimalOrNull(row, indexDic, SpreadSheet34NodeValueTypes.Unitprice.ToString()),
                    Description = GetStringOrNull(row, indexDic, SpreadSheet34NodeValueTypes.MainDescription.ToString()),
                });
            }
            else 
            {
                // The flat form has no Start or End. Lifetime and Unitprice come from the Base*
                // columns, while Amount and Description still come from the row-level columns.
                lcn = new LcModel.LcAcquire()
                {
                    Amount = GetDecimalOrNull(row, indexDic, SpreadSheet34NodeValueTypes.Amount.ToString()),
                    Lifetime = GetIntegerOrNull(row, indexDic, SpreadSheet34NodeValueTypes.BaseLifetime.ToString()),
                    Unitprice = GetDecimalOrNull(row, indexDic, SpreadSheet34NodeValueTypes.BaseUnitprice.ToString()),
                    Description = GetStringOrNull(row, indexDic, SpreadSheet34NodeValueTypes.MainDescription.ToString()),
                };
            }

            return lcn;
        }

        /// <summary>
        /// LcManage (Special)
        /// </summary>
        internal static LcModel.LcNode Create_ManageNode(NPOI.SS.UserModel.IRow row, System.Collections.Generic.Dictionary<string, int> indexDic, bool wrapInBaseNodes)
        {
            LcModel.LcNode lcn = null;

            // Same two-level split as Create_AcquireNode, but with no lifetime: the base holds
            // only BaseUnitprice.
            if (wrapInBaseNodes)
            {
                lcn = new LcModel.LcBaseNode()
                {
                    Unitprice = GetDecimalOrNull(row, indexDic, SpreadSheet34NodeValueTypes.BaseUnitprice.ToString())
                };
                lcn.AddChild(new LcModel.LcManage()
                {
                    Start = GetIntegerOrNull(row, indexDic, SpreadSheet34NodeValueTypes.Start.ToString()),
                    End = GetIntegerOrNull(row, indexDic, SpreadSheet34NodeValueTypes.End.ToString()),
                    Amount = GetDecimalOrNull(row, indexDic, SpreadSheet34NodeValueTypes.Amount.ToString()),
                    Unitprice = GetDecimalOrNull(row, indexDic, SpreadSheet34NodeValueTypes.Unitprice.ToString()),
                    Description = GetStringOrNull(row, indexDic, SpreadSheet34NodeValueTypes.MainDescription.ToString()),
                });
            }
            else
            {
                // The flat LcManage takes its price from BaseUnitprice, not Unitprice, so a sheet
                // with only a Unitprice column leaves it null here.
                lcn = new LcModel.LcManage()
                {
                    Amount = GetDecimalOrNull(row, indexDic, SpreadSheet34NodeValueTypes.Amount.ToString()),
                    Unitprice = GetDecimalOrNull(row, indexDic, SpreadSheet34NodeValueTypes.BaseUnitprice.ToString()),
                    Description = GetStringOrNull(row, indexDic, SpreadSheet34NodeValueTypes.MainDescription.ToString()),
                };
            }
            return lcn;
        }

        #region Casting cell values

        /// <summary>
        /// Despite the name, it returns a plain bool. False covers an unmapped column, a missing
        /// cell and any non-Boolean cell, including a formula whose cached result is Boolean, so
        /// false cannot be told apart from "absent".
        /// </summary>
        internal static bool GetBoolOrNull(NPOI.SS.UserModel.IRow row, System.Collections.Generic.Dictionary<string, int> indexDic, string propertyname)
        {
            if (!indexDic.ContainsKey(propertyname))
                return false;

            // The dictionary gives the zero-based column index, and GetCell returns null for a
            // cell that was never created, which the next check handles.
            NPOI.SS.UserModel.ICell cell = row.GetCell(indexDic[propertyname]);

            if (cell == null)
                return false;

            if (cell.CellType != NPOI.SS.UserModel.CellType.Boolean)
                return false;

            return cell.BooleanCellValue;
        }

        /// <summary>
        /// Casting the value of a cell to as a string.
        /// </summary>
        /// <remarks>
        /// Used when inserting remarks in nodes
        /// </remarks>
        internal static string? GetStringOrNull(NPOI.SS.UserModel.IRow row, System.Collections.Generic.Dictionary<string, int> indexDic, string propertyname)
        {
            // An unmapped column gives null rather than throwing KeyNotFoundException, so sheets
            // lacking optional columns still load.
            if (!indexDic.ContainsKey(propertyname))
                return null;

            NPOI.SS.UserModel.ICell cell = row.GetCell(indexDic[propertyname]);

            if (cell == null)
                return null;

            // Numbers are turned into text with double.ToString(), which uses the current culture;
            // 2.5 can come out as "2,5" on a machine set to a comma-decimal culture.
            if (cell.CellType == NPOI.SS.UserModel.CellType.Numeric)
                return cell.NumericCellValue.ToString();

            if (cell.CellType == NPOI.SS.UserModel.CellType.String)
                return cell.StringCellValue;

            // Blank, Boolean, error and formula cells all end here, so a formula that yields text
            // is read as null.
            return null;
        }

        /// <summary>
        /// Casting the value of a cell to as an integer.
        /// </summary>
        internal static int? GetIntegerOrNull(NPOI.SS.UserModel.IRow row, System.Collections.Generic.Dictionary<string, int> indexDic, string propertyname)
        {
            if (!indexDic.ContainsKey(propertyname))
                return null;

            NPOI.SS.UserModel.ICell cell = row.GetCell(indexDic[propertyname]);

            if (cell == null) {
                return null;
            }

            // A cell qualifies if it is a plain number or a formula whose cached result is
            // numeric. NPOI's NumericCellValue then returns that cached value without
            // recalculating.
            if (cell.CellType != NPOI.SS.UserModel.CellType.Numeric && !(cell.CellType == NPOI.SS.UserModel.CellType.Formula && cell.CachedFormulaResultType == NPOI.SS.UserModel.CellType.Numeric))
            {
                return null;
            }

            // Convert.ToInt32 rounds to the nearest integer with ties to even, so 2.5 becomes 2,
            // 3.5 becomes 4 and 4.7 becomes 5. A value outside the Int32 range throws
            // OverflowException rather than returning null.
            return System.Convert.ToInt32(cell.NumericCellValue);
        }

        /// <summary>
        /// Casting the value of a cell to as a decimal.
        /// </summary>
        /// <remarks>
        /// Used when inserting amounts and prices in nodes
        /// </remarks>
        internal static decimal? GetDecimalOrNull(NPOI.SS.UserModel.IRow row, System.Collections.Generic.Dictionary<string, int> indexDic, string propertyname)
        {
            // Same lookup and type rules as GetIntegerOrNull, but the value is kept as a decimal
            // so prices and amounts keep their fractions.
            if (!indexDic.ContainsKey(propertyname))
                return null;

            NPOI.SS.UserModel.ICell cell = row.GetCell(indexDic[propertyname]);

            if (cell == null)
                return null;

            if (cell.CellType != NPOI.SS.UserModel.CellType.Numeric && !(cell.CellType == NPOI.SS.UserModel.CellType.Formula && cell.CachedFormulaResultType == NPOI.SS.UserModel.CellType.Numeric))
                return null;

            // Convert.ToDecimal(double) keeps at most 15 significant digits, so 0.1 becomes 0.1m
            // rather than the binary expansion. A value beyond the decimal range throws
            // OverflowException.
            return System.Convert.ToDecimal(cell.NumericCellValue);
        }
        /// <summary>
        /// Reads the Information column through GetStringOrNull; numeric cells therefore arrive as
        /// culture-formatted text. A missing or empty value gives null.
        /// </summary>
        internal static NodeBlock? GetInformationOrNull(NPOI.SS.UserModel.IRow row, System.Collections.Generic.Dictionary<string, int> indexDic, string v)
        {
            string? info = GetStringOrNull(row, indexDic, SpreadSheet34NodeValueTypes.Information.ToString());

            if (!string.IsNullOrEmpty(info))
            {
                // Non-empty text is passed with "p" to LcXsltStuff.XmlNodesFromStringForceWrap,
                // and the result is wrapped in a NodeBlock.
                return new NodeBlock(LcXsltStuff.XmlNodesFromStringForceWrap(info, "p"));
            }
            return null;
        }
        #endregion
        #endregion

        #region Module factories

        /// <summary>
        /// LcMaintain (Special)
        /// </summary>
        internal static LcModel.LcNode Create_MaintainNode(NPOI.SS.UserModel.IRow row, System.Collections.Generic.Dictionary<string, int> indexDic, bool wrapInBaseNodes, string extra = "")
        {
            // Every column name is built as the enum name plus extra, so one method can read a
            // second, suffixed set of maintenance columns. With extra = "X" the base amount key
            // becomes "BaseMaintenanceX"; the default "" reads the plain names.
            LcModel.LcNode lcn = null;

            if (wrapInBaseNodes)
            {
                // The base node carries the overall maintenance amount and interval. The
                // LcMaintain child below carries its own interval, period, label and description.
                lcn = new LcModel.LcBaseNode()
                {
                    Maintenance = GetDecimalOrNull(row, indexDic, SpreadSheet34NodeValueTypes.BaseMaintenance.ToString() + extra),
                    MaintenanceInterval = GetIntegerOrNull(row, indexDic, SpreadSheet34NodeValueTypes.BaseMaintenanceInterval.ToString() + extra),
                };
                var mod = new LcModel.LcMaintain()
                {
                    Start = GetIntegerOrNull(row, indexDic, SpreadSheet34NodeValueTypes.MaintenanceStart.ToString() + extra),
                    End = GetIntegerOrNull(row, indexDic, SpreadSheet34NodeValueTypes.MaintenanceEnd.ToString() + extra),
                    MaintenanceInterval = GetIntegerOrNull(row, indexDic, SpreadSheet34NodeValueTypes.MaintenanceInterval.ToString() + extra),
                    Label = GetStringOrNull(row, indexDic, SpreadSheet34NodeValueTypes.MaintenanceLabel.ToString() + extra),
                    Description = GetStringOrNull(row, indexDic, SpreadSheet34NodeValueTypes.MaintenanceDescription.ToString() + extra),
                };
                // Both amount columns are read before either is applied, so the later assignment
                // can override the earlier one.
                var main = GetDecimalOrNull(row, indexDic, SpreadSheet34NodeValueTypes.Maintenance.ToString() + extra);
                var cost = GetDecimalOrNull(row, indexDic, SpreadSheet34NodeValueTypes.MaintenanceCost.ToString() + extra);
                // The checks run in order, Maintenance first and MaintenanceCost second. With
                // Maintenance = 100 and MaintenanceCost = 120 the child gets 120, and with neither
                // present mod.Maintenance keeps whatever the constructor set.
                if (main.HasValue)
                {
                    mod.Maintenance = main;
                }
                if (cost.HasValue)
                {
                    mod.Maintenance = cost;//added because PMV now uses MaintenanceCost, not Maintenance
                }
                // The child is attached only after its Maintenance is settled, so the base node
                // receives a fully filled module.
                lcn.AddChild(mod);
            }
            else
            {
                // The flat LcMaintain takes its interval from the Base column and has no Start or
                // End. Label and description come from the same columns as in the wrapped form.
                lcn = new LcModel.LcMaintain()
                {
                    MaintenanceInterval = GetIntegerOrNull(row, indexDic, SpreadSheet34NodeValueTypes.BaseMaintenanceInterval.ToString() + extra),
                    Label = GetStringOrNull(row, indexDic, SpreadSheet34NodeValueTypes.MaintenanceLabel.ToString() + extra),
                    Description = GetStringOrNull(row, indexDic, SpreadSheet34NodeValueTypes.MaintenanceDescription.ToString() + extra),
                };
                // Only BaseMaintenance is read here, so a sheet that fills just MaintenanceCost
                // leaves the flat node without an amount.
                var main = GetDecimalOrNull(row, indexDic, SpreadSheet34NodeValueTypes.BaseMaintenance.ToString() + extra);
                if (main.HasValue)
                {
                    // The amount is assigned through the LcNode reference, and only when present,
                    // so a null never overwrites a default value.
                    lcn.Maintenance = main;
                }
            }

            return lcn;
        }

        /// <summary>
        /// LcEndOfLife (Special)
        /// </summary>
        internal static LcModel.LcNode Create_EolNode(NPOI.SS.UserModel.IRow row, System.Collections.Generic.Dictionary<string, int> indexDic, bool wrapInBaseNodes)
        {
            LcModel.LcNode lcn = null;

            // No cells are read in either branch; the row only decides that an end-of-life entry
            // exists.
            if (wrapInBaseNodes)
            {
                // The wrapped form is an empty LcBaseNode whose single child is an empty
                // LcEndOfLife.
                lcn = new LcModel.LcBaseNode();
                LcEndOfLife loel = new LcModel.LcEndOfLife { };
                lcn.AddChild(loel);
            }
            else
            {
                lcn = new LcModel.LcEndOfLife { };
            }

            return lcn;
        }

        /// <summary>
        /// LcRestore (Special)
        /// </summary>
        internal static LcModel.LcNode Create_RestoreNode(NPOI.SS.UserModel.IRow row, System.Collections.Generic.Dictionary<string, int> indexDic, bool wrapInBaseNodes)
        {
            LcModel.LcNode lcn = null;

            if (wrapInBaseNodes)
            {
                // The base node takes the overall restore amount and interval. The LcRestore child
                // takes the period, its own interval and the description.
                lcn = new LcModel.LcBaseNode()
                {
                    Restore = GetDecimalOrNull(row, indexDic, SpreadSheet34NodeValueTypes.BaseRestore.ToString()),
                    RestoreInterval = GetIntegerOrNull(row, indexDic, SpreadSheet34NodeValueTypes.BaseRestoreInterval.ToString()),
                };
                var mod = new LcModel.LcRestore()
                {
                    Start = GetIntegerOrNull(row, indexDic, SpreadSheet34NodeValueTypes.RestoreStart.ToString()),
                    End = GetIntegerOrNull(row, indexDic, SpreadSheet34NodeValueTypes.RestoreEnd.ToString()),
                    RestoreInterval = GetIntegerOrNull(row, indexDic, SpreadSheet34NodeValueTypes.RestoreInterval.ToString()),
                    Description = GetStringOrNull(row, indexDic, SpreadSheet34NodeValueTypes.RestoreDescription.ToString()),
                };
                // Unlike maintenance, the two amount columns go to different properties. Restore
                // goes to mod.Restore and RestoreCost goes to OccurrenceCost, so both can be set
                // on the same node at once.
                var main = GetDecimalOrNull(row, indexDic, SpreadSheet34NodeValueTypes.Restore.ToString());
                var cost = GetDecimalOrNull(row, indexDic, SpreadSheet34NodeValueTypes.RestoreCost.ToString());
                if(main.HasValue)
                {
                    mod.Restore = main;
                }
                if (cost.HasValue)
                {
                    mod.OccurrenceCost = cost;//added because PMV now uses RestoreCost, not Restore
                }


                // The child is added after both optional amounts are applied, matching the order
                // in Create_MaintainNode.
                lcn.AddChild(mod);
            }
            else
            {
                // The flat LcRestore uses the Base interval and the description, with no Start or
                // End.
                lcn = new LcModel.LcRestore()
                {
                    RestoreInterval = GetIntegerOrNull(row, indexDic, SpreadSheet34NodeValueTypes.BaseRestoreInterval.ToString()),
                    Description = GetStringOrNull(row, indexDic, SpreadSheet34NodeValueTypes.RestoreDescription.ToString()),
                };
                // Only BaseRestore is read for the amount; RestoreCost is not consulted in the
                // flat form.
                var main = GetDecimalOrNull(row, indexDic, SpreadSheet34NodeValueTypes.BaseRestore.ToString());
                if (main.HasValue)
                {
                    lcn.Restore = main;
                }
            }

            return lcn;
        }

        /// <summary>
        /// LcNonrecurringCost (CashFlow XML-node)
        /// </summary>
        internal static LcModel.LcNode Create_NonrecurringCostNode(NPOI.SS.UserModel.IRow row, System.Collections.Generic.Dictionary<string, int> indexDic, bool wrapInBaseNodes)
        {
            LcModel.LcNode lcn = null;

            if (wrapInBaseNodes)
            {
                // A non-recurring cost has a start year but no End. In the wrapped form the child
                // carries Start, and the base holds only BaseUnitprice.
                lcn = new LcModel.LcBaseNode()
                {
                    Unitprice = GetDecimalOrNull(row, indexDic, SpreadSheet34NodeValueTypes.BaseUnitprice.ToString())
                };

                lcn.AddChild(new LcModel.LcNonrecurringCost()
                {
                    Start = GetIntegerOrNull(row, indexDic, SpreadSheet34NodeValueTypes.Start.ToString()),
                    Amount = GetDecimalOrNull(row, indexDic, SpreadSheet34NodeValueTypes.Amount.ToString()),
                    Unitprice = GetDecimalOrNull(row, indexDic, SpreadSheet34NodeValueTypes.Unitprice.ToString()),
                    Description = GetStringOrNull(row, indexDic, SpreadSheet34NodeValueTypes.MainDescription.ToString()),
                });
            }
            else
            {
                // The flat form reads no Start at all, and its price comes from BaseUnitprice.
                lcn = new LcModel.LcNonrecurringCost()
                {
                    Amount = GetDecimalOrNull(row, indexDic, SpreadSheet34NodeValueTypes.Amount.ToString()),
                    Unitprice = GetDecimalOrNull(row, indexDic, SpreadSheet34NodeValueTypes.BaseUnitprice.ToString()),
                    Description = GetStringOrNull(row, indexDic,SpreadSheet34NodeValueTypes.MainDescription.ToString()),
                };
            }
            return lcn;
        }

        /// <summary>
        /// LcNonRecurringIncome (CashFlow XML-node)
        /// </summary>
        internal static LcModel.LcNode Create_NonrecurringIncomeNode(NPOI.SS.UserModel.IRow row, System.Collections.Generic.Dictionary<string, int> indexDic, bool wrapInBaseNodes)
        {
            LcModel.LcNode lcn = null;

            if (wrapInBaseNodes)
            {
                // Mirrors Create_NonrecurringCostNode field for field, building
                // LcNonRecurringIncome instead.
                lcn = new LcModel.LcBaseNode()
                {
                    Unitprice = GetDecimalOrNull(row, indexDic, SpreadSheet34NodeValueTypes.BaseUnitprice.ToString()),
                };
                lcn.AddChild(new LcModel.LcNonRecurringIncome()
                {
                    Start = GetIntegerOrNull(row, indexDic, SpreadSheet34NodeValueTypes.Start.ToString()),
                    Amount = GetDecimalOrNull(row, indexDic, SpreadSheet34NodeValueTypes.Amount.ToString()),
                    Unitprice = GetDecimalOrNull(row, indexDic, SpreadSheet34NodeValueTypes.Unitprice.ToString()),
                    Description = GetStringOrNull(row, indexDic, SpreadSheet34NodeValueTypes.MainDescription.ToString()),
                });
            }
            else
            {
                // As with the cost node, the flat income node has no Start and takes its price
                // from BaseUnitprice.
                lcn = new LcModel.LcNonRecurringIncome()
                {
                    Amount = GetDecimalOrNull(row, indexDic, SpreadSheet34NodeValueTypes.Amount.ToString()),
                    Unitprice = GetDecimalOrNull(row, indexDic, SpreadSheet34NodeValueTypes.BaseUnitprice.ToString()),
                    Description = GetStringOrNull(row, indexDic, SpreadSheet34NodeValueTypes.MainDescription.ToString()),
                };
            }
            return lcn;
        }

        /// <summary>
        /// LcA# modules are all quite similar and could be generated by a generic function.
        /// </summary>
        /// <remarks>
        /// First, we check if the user entered a "units value", otherwise we choose some predefined units.
        /// </remarks>
        internal static LcModel.LcNode AddLcaModule(NPOI.SS.UserModel.IRow row, System.Collections.Generic.Dictionary<string, int> indexDic, bool wrapInBaseNodes, SpreadSheet34NodeValueTypes moduletype)
        {
            // The module enum name drives all the column keys, so the enum member names must match
            // the sheet headers exactly.
            string moduleStr = moduletype.ToString(); // e.g. "A1_3_GWP"
            // "_GWP2" must be stripped before "_GWP"; in the other order "B2_GWP2" would leave
            // "B22" instead of "B2". Examples: "A1_3_GWP" becomes "A1_3", and "BaseB4_GWP" becomes
            // "BaseB4".
            string moduleCode = moduleStr.Replace("_GWP2", "").Replace("_GWP", "");// e.g. "A1_3"
            // Only "_GWP" is replaced here, so "B2_GWP2" gives the units key "B2_Units2", and
            // "A1_3_GWP" gives "A1_3_Units".
            string moduleUnitField = moduleStr.Replace("_GWP", "_Units");// e.g. "A1_3_Units"
            string? units = GetStringOrNull(row, indexDic, moduleUnitField);
            // A units value typed in the sheet wins. Fallback defaults are chosen only when the
            // cell is missing, unmapped, empty or a formula.
            if (string.IsNullOrEmpty(units))
            {
                // Each Base member and its plain twin get the same default. Module types not
                // listed leave units null or empty.
                switch (moduletype)
                {
                    case SpreadSheet34NodeValueTypes.BaseA1_3_GWP:
                    case SpreadSheet34NodeValueTypes.A1_3_GWP:
                    case SpreadSheet34NodeValueTypes.BaseD_GWP:
                    case SpreadSheet34NodeValueTypes.D_GWP:
                        // A1_3 and D modules default to per-occurrence amounts.
                        units = "peroccurrence";
                        break;
                    case SpreadSheet34NodeValueTypes.BaseB2_GWP:
                    case SpreadSheet34NodeValueTypes.B2_GWP:
                    case SpreadSheet34NodeValueTypes.BaseB2_GWP2:
                    case SpreadSheet34NodeValueTypes.B2_GWP2:
                        // B2 and B2 second-set modules default to per-year amounts.
                        units = "peryear";
                        break;
                    case SpreadSheet34NodeValueTypes.BaseB4_GWP:
                    case SpreadSheet34NodeValueTypes.B4_GWP:
                        units = "peroccurrence";
                        break;
                    case SpreadSheet34NodeValueTypes.BaseB6_GWP:
                    case SpreadSheet34NodeValueTypes.B6_GWP:
                    case SpreadSheet34NodeValueTypes.BaseB7_GWP:
                    case SpreadSheet34NodeValueTypes.B7_GWP:
                        units = "peryear";
                        break;
                    case SpreadSheet34NodeValueTypes.BaseC3_GWP:
                    case SpreadSheet34NodeValueTypes.C3_GWP:
                    case SpreadSheet34NodeValueTypes.BaseC4_GWP:
                    case SpreadSheet34NodeValueTypes.C4_GWP:
                        units = "peroccurrence";
                        break;
                }
            }
            LcModel.LcNode lcn = null;
            // Prefixing "Base" turns "A1_3_GWP" into "BaseA1_3_GWP". For a moduletype that is
            // already a Base member the key becomes "BaseBaseA1_3_GWP", so GWP stays null unless
            // indexDic maps that name.
            string moduleBaseStr = "Base" + moduleStr;// e.g. "BaseA1_3_GWP"
            
            if (wrapInBaseNodes)
            {
                // In the wrapped form Units sits only on the base node, next to the base GWP.
                lcn = new LcModel.LcBaseNode()
                {
                    GWP = GetDecimalOrNull(row, indexDic, moduleBaseStr),
                    Units = units,
                };
                // The child LcModule gets the row-level GWP and the stripped code, but no Units.
                lcn.AddChild(new LcModel.LcModule()
                {
                    GWP = GetDecimalOrNull(row, indexDic, moduleStr),
                    Code = moduleCode,
                });
            }
            else
            {
                // The flat module reads GWP from the Base column and carries Code and Units on the
                // one node.
                lcn = new LcModel.LcModule()
                {
                    GWP = GetDecimalOrNull(row, indexDic, moduleBaseStr),
                    Code = moduleCode,
                    Units = units,
                };
            }

            return lcn;
        }

        /// <summary>
        /// LcIncome module
        /// </summary>
        internal static LcModel.LcNode Create_IncomeNode(NPOI.SS.UserModel.IRow row, System.Collections.Generic.Dictionary<string, int> indexDic, bool wrapInBaseNodes)
        {
            LcModel.LcNode lcn = null;

            if (wrapInBaseNodes)
            {
                // Same wrapped layout as Create_ManageNode, with Start, End, Amount, Unitprice and
                // Description on an LcIncome child.
                lcn = new LcModel.LcBaseNode()
                {
                    Unitprice = GetDecimalOrNull(row, indexDic, SpreadSheet34NodeValueTypes.BaseUnitprice.ToString()),
                };
                lcn.AddChild(new LcModel.LcIncome()
                {
                    Start = GetIntegerOrNull(row, indexDic, SpreadSheet34NodeValueTypes.Start.ToString()),
                    End = GetIntegerOrNull(row, indexDic, SpreadSheet34NodeValueTypes.End.ToString()),
                    Amount = GetDecimalOrNull(row, indexDic, SpreadSheet34NodeValueTypes.Amount.ToString()),
                    Unitprice = GetDecimalOrNull(row, indexDic, SpreadSheet34NodeValueTypes.Unitprice.ToString()),
                    Description = GetStringOrNull(row, indexDic, SpreadSheet34NodeValueTypes.MainDescription.ToString()),
                });
            }
            else
            {
                // The flat income node has no period and takes its price from BaseUnitprice.
                lcn = new LcModel.LcIncome()
                {
                    Amount = GetDecimalOrNull(row, indexDic, SpreadSheet34NodeValueTypes.Amount.ToString()),
                    Unitprice = GetDecimalOrNull(row, indexDic, SpreadSheet34NodeValueTypes.BaseUnitprice.ToString()),
                    Description = GetStringOrNull(row, indexDic, SpreadSheet34NodeValueTypes.MainDescription.ToString()),
                };
            }

            return lcn;
        }

        /// <summary>
        /// LcSupply module
        /// </summary>
        internal static LcModel.LcNode Create_SupplyNode(NPOI.SS.UserModel.IRow row, System.Collections.Generic.Dictionary<string, int> indexDic, bool wrapInBaseNodes)
        {
            LcModel.LcNode lcn = null;

            if (wrapInBaseNodes)
            {
                // Frequency is read only at the base level and is not copied onto the LcSupply
                // child.
                lcn = new LcModel.LcBaseNode()
                {
                    Frequency = GetIntegerOrNull(row, indexDic, SpreadSheet34NodeValueTypes.BaseFrequency.ToString()),
                    Unitprice = GetDecimalOrNull(row, indexDic, SpreadSheet34NodeValueTypes.BaseUnitprice.ToString()),
                };
                lcn.AddChild(new LcModel.LcSupply()
                {
                    Start = GetIntegerOrNull(row, indexDic, SpreadSheet34NodeValueTypes.Start.ToString()),
                    End = GetIntegerOrNull(row, indexDic, SpreadSheet34NodeValueTypes.End.ToString()),
                    Amount = GetDecimalOrNull(row, indexDic, SpreadSheet34NodeValueTypes.Amount.ToString()),
                    Unitprice = GetDecimalOrNull(row, indexDic, SpreadSheet34NodeValueTypes.Unitprice.ToString()),
                    Description = GetStringOrNull(row, indexDic, SpreadSheet34NodeValueTypes.MainDescription.ToString()),
                });

            }
            else
            {
                // The flat supply node reads no Frequency, unlike the flat cleaning node below.
                lcn = new LcModel.LcSupply()
                {
                    Amount = GetDecimalOrNull(row, indexDic, SpreadSheet34NodeValueTypes.Amount.ToString()),
                    Unitprice = GetDecimalOrNull(row, indexDic, SpreadSheet34NodeValueTypes.BaseUnitprice.ToString()),
                    Description = GetStringOrNull(row, indexDic, SpreadSheet34NodeValueTypes.MainDescription.ToString()),
                };
            }

            return lcn;
        }

        /// <summary>
        /// LcCleaning module
        /// </summary>
        internal static LcModel.LcNode Create_CleaningNode(NPOI.SS.UserModel.IRow row, System.Collections.Generic.Dictionary<string, int> indexDic, bool wrapInBaseNodes)
        {
            LcModel.LcNode lcn = null;

            if (wrapInBaseNodes)
            {
                // Cleaning uses the same base-level Frequency and BaseUnitprice as
                // Create_SupplyNode.
                lcn = new LcModel.LcBaseNode()
                {
                    Frequency = GetIntegerOrNull(row, indexDic, SpreadSheet34NodeValueTypes.BaseFrequency.ToString()),
                    Unitprice = GetDecimalOrNull(row, indexDic, SpreadSheet34NodeValueTypes.BaseUnitprice.ToString()),
                };

                lcn.AddChild(new LcModel.LcCleaning()
                {
                    Start = GetIntegerOrNull(row, indexDic, SpreadSheet34NodeValueTypes.Start.ToString()),
                    End = GetIntegerOrNull(row, indexDic, SpreadSheet34NodeValueTypes.End.ToString()),
                    Amount = GetDecimalOrNull(row, indexDic, SpreadSheet34NodeValueTypes.Amount.ToString()),
                    Unitprice = GetDecimalOrNull(row, indexDic, SpreadSheet34NodeValueTypes.Unitprice.ToString()),
                    Description = GetStringOrNull(row, indexDic, SpreadSheet34NodeValueTypes.MainDescription.ToString()),
                });
            }
            else
            {
                // The flat LcCleaning carries Frequency from BaseFrequency together with the
                // amount, base price and description.
                lcn = new LcModel.LcCleaning()
                {
                    Frequency = GetIntegerOrNull(row, indexDic, SpreadSheet34NodeValueTypes.BaseFrequency.ToString()),
                    Amount = GetDecimalOrNull(row, indexDic, SpreadSheet34NodeValueTypes.Amount.ToString()),
                    Unitprice = GetDecimalOrNull(row, indexDic, SpreadSheet34NodeValueTypes.BaseUnitprice.ToString()),
                    Description = GetStringOrNull(row, indexDic, SpreadSheet34NodeValueTypes.MainDescription.ToString()),
                };
            }
            return lcn;
        }

        #endregion
    }
}
