/*
 * Builds, adds up, rounds and tabulates postings records for reporting. CreatePostings and
 * CreatePostingsLca read one year of named result series into a record. The SumNode and
 * SumPostings methods then add records field by field across nodes, and RoundPostings scales and
 * rounds a single record for display. ToDataTable and PostingToSheet lay lists out as DataTable
 * rows, with one column per property for record types.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;

namespace LcModel
{
	public static partial class LcPostingsUtils
	{
		/// <summary>
		/// The second-to-last argument is the reciprocal of the year's entry, for example 0.8 gives
		/// 1.25. year must be a valid index, and a zero entry throws DivideByZeroException.
		/// </summary>
		public static LccPostings CreatePostings(LcResultValues resultValues, decimal[] invertedAnnuityFactors, int year)
		{
			// Cost series (acquire, cleaning, maintain, manage, nonrecurringcost, restore, supply,
			// gwpprice) are negated, while income, nonrecurringincome, endoflife and residual keep
			// their sign. A null result becomes 0, and residual is read as a single value rather
			// than a sum.
			return new(
				-resultValues.GetValuesSum("acquire", year) ?? 0,
				-resultValues.GetValuesSum("cleaning", year) ?? 0,
				resultValues.GetValuesSum("income", year) ?? 0,
				-resultValues.GetValuesSum("maintain", year) ?? 0,
				-resultValues.GetValuesSum("manage", year) ?? 0,
				-resultValues.GetValuesSum("nonrecurringcost", year) ?? 0,
				resultValues.GetValuesSum("nonrecurringincome", year) ?? 0,
				-resultValues.GetValuesSum("restore", year) ?? 0,
				resultValues.GetValuesSum("endoflife", year) ?? 0,
				-resultValues.GetValuesSum("supply", year) ?? 0,
				resultValues.GetValue("residual", year) ?? 0,
				1.0M / invertedAnnuityFactors[year],
				-resultValues.GetValuesSum("gwpprice", year) ?? 0
			);
		}

		public static LcaPostings CreatePostingsLca(LcResultValues resultValues, int year)
		{
			// Each LCA module is the year's sum of its own gwpimpact series, taken with no sign
			// change; a null sum becomes 0.
			return new()
			{
				A1_3 = resultValues.GetValuesSum("gwpimpactA1_3", year) ?? 0,
				B2 = resultValues.GetValuesSum("gwpimpactB2", year) ?? 0,
				B4 = resultValues.GetValuesSum("gwpimpactB4", year) ?? 0,
				B6 = resultValues.GetValuesSum("gwpimpactB6", year) ?? 0,
				B7 = resultValues.GetValuesSum("gwpimpactB7", year) ?? 0,
				C1 = resultValues.GetValuesSum("gwpimpactC1", year) ?? 0,
				C2 = resultValues.GetValuesSum("gwpimpactC2", year) ?? 0,
				C3 = resultValues.GetValuesSum("gwpimpactC3", year) ?? 0,
				C4 = resultValues.GetValuesSum("gwpimpactC4", year) ?? 0,
				D = resultValues.GetValuesSum("gwpimpactD", year) ?? 0
			};
		}

		/// <summary>
		/// Nodes whose Results carry no LCA postings are skipped, so an empty input, or one with no
		/// postings, yields an all-zero record.
		/// </summary>
		public static LcaPostings SumNodePostingsLca(IEnumerable<LcNode> nodes)
		{
			return SumPostings(
				from n
				in nodes
				where n.Results.PostingsLca is not null
				select n.Results.PostingsLca
			);
		}

		/// <summary>
		/// Same summation as the overload above, wrapped together with the given row name and code.
		/// </summary>
		public static LcaPostingsWithNameAndCode SumNodePostingsLca(string rowname, string code, IEnumerable<LcNode> nodes)
		{
			return new LcaPostingsWithNameAndCode(
				rowname, 
				code, 
				SumPostings(
					from n
					in nodes
					where n.Results.PostingsLca is not null
					select n.Results.PostingsLca
				)
			);
		}

		/// <summary>
		/// LCC counterpart of SumNodePostingsLca: nodes without LCC postings are skipped before
		/// summing.
		/// </summary>
		public static LccPostings SumNodePostings(IEnumerable<LcNode> nodes)
		{
			return SumPostings(
				from n
				in nodes
				where n.Results.PostingsLcc is not null
				select n.Results.PostingsLcc
			);
		}

		/// <summary>
		/// Adds every field across all records, so Acquire values of -100 and -50 give -150. An
		/// empty input gives zeros, and the result carries no Name or Code.
		/// </summary>
		public static LccPostings SumPostings(IEnumerable<LccPostings> postings)
		{
			// Summation
			decimal sumAcquire = 0, sumCleaning = 0, sumIncome = 0, sumMaintain = 0, sumManage = 0,
				sumNonRecurringCost = 0, sumNonRecurringIncome = 0, sumRestore = 0, sumEndOfLife = 0,
				sumSupply = 0, sumResidual = 0, sumNetPresentValue = 0, sumAnnuityValue = 0, sumGwpPrice = 0;
			foreach (LccPostings item in postings)
			{
				sumAcquire += item.Acquire;
				sumCleaning += item.Cleaning;
				sumIncome += item.Income;
				sumMaintain += item.Maintain;
				sumManage += item.Manage;
				sumNonRecurringCost += item.NonRecurringCost;
				sumNonRecurringIncome += item.NonRecurringIncome;
				sumRestore += item.Restore;
				sumEndOfLife += item.EndOfLife;
				sumSupply += item.Supply;
				sumResidual += item.Residual;
				sumNetPresentValue += item.NetPresentValue;
				sumAnnuityValue += item.AnnuityValue;
				sumGwpPrice += item.GwpPrice;
			}

			// Return
			return new()
			{
				Acquire = sumAcquire,
				Cleaning = sumCleaning,
				Income = sumIncome,
				Maintain = sumMaintain,
				Manage = sumManage,
				NonRecurringCost = sumNonRecurringCost,
				NonRecurringIncome = sumNonRecurringIncome,
				Restore = sumRestore,
				EndOfLife = sumEndOfLife,
				Supply = sumSupply,
				NetPresentValue = sumNetPresentValue,
				Residual = sumResidual,
				AnnuityValue = sumAnnuityValue,
				GwpPrice = sumGwpPrice
			};
		}

		/// <summary>
		/// Field-by-field sum of the LCA modules; an empty input gives an all-zero record.
		/// </summary>
		public static LcaPostings SumPostings(IEnumerable<LcaPostings> postings)
		{
			// Summation
			decimal sumA1_3 = 0, sumB2 = 0, sumB4 = 0, sumB6 = 0, sumB7 = 0,
				sumC1 = 0, sumC2 = 0, sumC3 = 0, sumC4 = 0, sumD = 0;
			foreach (LcaPostings item in postings)
			{
				sumA1_3 += item.A1_3;
				sumB2 += item.B2;
				sumB4 += item.B4;
				sumB6 += item.B6;
				sumB7 += item.B7;
				sumC1 += item.C1;
				sumC2 += item.C2;
				sumC3 += item.C3;
				sumC4 += item.C4;
				sumD += item.D;
			}

			// Return
			return new()
			{
				A1_3 = sumA1_3,
				B2 = sumB2,
				B4 = sumB4,
				B6 = sumB6,
				B7 = sumB7,
				C1 = sumC1,
				C2 = sumC2,
				C3 = sumC3,
				C4 = sumC4,
				D = sumD
			};
		}

		/// <summary>
		/// Dispatches on the runtime type, and null or any other type returns null. Math.Round on
		/// decimal rounds halves to even, so 2.5 becomes 2 and 3.5 becomes 4.
		/// </summary>
		internal static object? RoundPostings(object postings, decimal conversionFactor)
		{
			if (postings is LccPostings lccpostings)
			{
				// Only LCC values are multiplied by conversionFactor before rounding, for example
				// 1234.5 × 0.001 = 1.2345 → 1. Name and Code are copied unchanged.
				return new LccPostings
				{
					Name = lccpostings.Name,
					Code = lccpostings.Code,
					Acquire = Math.Round(lccpostings.Acquire * conversionFactor),
					Cleaning = Math.Round(lccpostings.Cleaning * conversionFactor),
					Income = Math.Round(lccpostings.Income * conversionFactor),
					Maintain = Math.Round(lccpostings.Maintain * conversionFactor),
					Manage = Math.Round(lccpostings.Manage * conversionFactor),
					NonRecurringCost = Math.Round(lccpostings.NonRecurringCost * conversionFactor),
					NonRecurringIncome = Math.Round(lccpostings.NonRecurringIncome * conversionFactor),
					Restore = Math.Round(lccpostings.Restore * conversionFactor),
					EndOfLife = Math.Round(lccpostings.EndOfLife * conversionFactor),
					Supply = Math.Round(lccpostings.Supply * conversionFactor),
					Residual = Math.Round(lccpostings.Residual * conversionFactor),
					NetPresentValue = Math.Round(lccpostings.NetPresentValue * conversionFactor),
					AnnuityValue = Math.Round(lccpostings.AnnuityValue * conversionFactor),
					GwpPrice = Math.Round(lccpostings.GwpPrice * conversionFactor)
				};
			}
			else if (postings is LcAreaPostings areaPostings)
			{
				// Area values are not scaled and null becomes 0. GwpPerM2PerYear keeps two
				// decimals, while the others are rounded to whole numbers.
				return new LcAreaPostings
				{
					Name = areaPostings.Name,
					NetPresentValuePerM2 = Math.Round(areaPostings.NetPresentValuePerM2 ?? 0),
					AnnuityValuePerM2 = Math.Round(areaPostings.AnnuityValuePerM2 ?? 0),
					GwpPerM2PerYear = Math.Round(areaPostings.GwpPerM2PerYear ?? 0, 2),
					Area = Math.Round(areaPostings.Area ?? 0)
				};
			}
			else if (postings is LcaPostings lcaPostings)
			{
				// LCA values are rounded to whole numbers without any scaling.
				return new LcaPostings
				{
					A1_3 = Math.Round(lcaPostings.A1_3),
					B2 = Math.Round(lcaPostings.B2),
					B4 = Math.Round(lcaPostings.B4),
					B6 = Math.Round(lcaPostings.B6),
					B7 = Math.Round(lcaPostings.B7),
					C1 = Math.Round(lcaPostings.C1),
					C2 = Math.Round(lcaPostings.C2),
					C3 = Math.Round(lcaPostings.C3),
					C4 = Math.Round(lcaPostings.C4),
					D = Math.Round(lcaPostings.D)
				};
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// Picks the layout from T. Strings, enums and numeric types get a single column named
		/// after the type, and any other type gets one typed column per property.
		/// </summary>
		public static DataTable ToDataTable<T>(this List<T> list)
		{
			// Init
			Type type = typeof(T);
			if (type == typeof(string))
			{
				// Create table
				DataTable datatable = new(type.Name);

				// Add header
				datatable.Columns.Add(type.Name);

				// Add rows
				foreach (T? item in list)
				{
					DataRow row = datatable.NewRow();
					row[0] = item;
					datatable.Rows.Add(row);
				}

				// Return
				return datatable;
			}

			// For an enum T the rows are the enum's member names, one per row, and the list's
			// contents are never read.
			if (type.BaseType == typeof(Enum))
			{
				// Create table
				DataTable datatable = new(type.Name);

				// Add header
				datatable.Columns.Add(type.Name);

				// Add rows
				foreach (string item in Enum.GetNames(type))
				{
					DataRow row = datatable.NewRow();
					row[0] = item;
					datatable.Rows.Add(row);
				}

				// Return
				return datatable;
			}

			// A nullable numeric T is unwrapped, so a List<int?> takes the numeric branch with a
			// column named "Int32".
			Type? underlyingType = Nullable.GetUnderlyingType(type) ?? type;
			if (new List<Type> {
					typeof(byte), typeof(char), typeof(decimal), typeof(double),
					typeof(short), typeof(int), typeof(long), typeof(sbyte),
					typeof(float), typeof(ushort), typeof(uint), typeof(ulong),
				}.Contains(underlyingType))
			{
				// Create table
				DataTable dataTable = new(underlyingType!.Name);

				// Add header
				dataTable.Columns.Add(underlyingType!.Name);

				// Add rows
				foreach (T? item in list)
				{
					// The column was added with only a name, so it is a string column, and each
					// item lands in its single cell.
					DataRow row = dataTable.NewRow();
					row[0] = item;
					dataTable.Rows.Add(row);
				}

				// Return
				return dataTable;
			}
			else
			{
				// Create table
				DataTable table = new(type.Name);

				// Get Properties of type
				PropertyDescriptorCollection properties = TypeDescriptor.GetProperties(type);

				// Add column per properties
				foreach (PropertyDescriptor item in properties)
				{
					// Columns come from the static type T, so properties that exist only on
					// derived runtime types are ignored. Nullable property types are unwrapped
					// because DataColumn does not accept Nullable<T>.
					Type? columnType = Nullable.GetUnderlyingType(item.PropertyType) ?? item.PropertyType;
					table.Columns.Add(item.Name, columnType);
				}

				// Add rows
				foreach (T item in list)
				{
					DataRow row = table.NewRow();

					foreach (PropertyDescriptor property in properties)
					{
						object? cellValue = property.GetValue(item);
						// Null property values are stored as DBNull.Value, which is how DataTable
						// marks an empty cell.
						row[property.Name] = cellValue ?? DBNull.Value;
					}
					table.Rows.Add(row);
				}

				return table;
			}
		}

		public static DataTable? PostingToSheet(IEnumerable<object> list)
		{
			// An empty input returns null rather than an empty table.
			if (!list.Any()) return null;
			// The table name and columns come from the first item's runtime type, and the other
			// items are read with those same descriptors. The sequence is enumerated several
			// times, so a lazy query runs again each time.
			DataTable table = new(list.First().GetType().Name);

			// Get Properties of type
			PropertyDescriptorCollection properties = TypeDescriptor.GetProperties(list.First().GetType());

			// Add column per properties
			foreach (PropertyDescriptor item in properties)
			{
				// As in ToDataTable, nullable property types are unwrapped for the column, and
				// null values below become DBNull.Value.
				Type? columnType = Nullable.GetUnderlyingType(item.PropertyType) ?? item.PropertyType;
				table.Columns.Add(item.Name, columnType);
			}

			// Add rows
			foreach (object item in list)
			{
				DataRow row = table.NewRow();

				foreach (PropertyDescriptor property in properties)
				{
					object? cellValue = property.GetValue(item);
					row[property.Name] = cellValue ?? DBNull.Value;
				}
				table.Rows.Add(row);
			}

			return table;
		}
	}
}
