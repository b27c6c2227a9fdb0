/*
 * Turns report data into Excel output by collecting DataTables into a DataSet and handing it to
 * LcDatasetExportManager, which renames the headers through localize, rounds decimals and builds
 * the workbook. ExportSelections and ExportTables return an in-memory stream. Export writes a file
 * and returns a localized error text, or null. Each selection becomes one table, whose row type is
 * taken from its first posting.
 */
using LcModel;
using System;
using System.Data;
using System.Linq;
using LccByg3.Utils;
using System.IO;

namespace SpreadsheetIO
{
	public static class DataTableExporter
	{
		public static Stream ExportSelections(System.Collections.Generic.IEnumerable<LcSelection> selections, Func<string, string> localize)
		{
			DataSet ds = new DataSet();
			int s = 1;
			foreach (LcSelection sel in selections)
			{
				DataTable dt = null;
				// The first posting's runtime type picks the table shape. An empty selection or an
				// unrecognized type leaves dt null, and that selection is skipped. Cast throws if
				// later postings are of a different type.
				var post = sel.Postings.FirstOrDefault();
				if (post is LccPostings)
				{
					dt = sel.Postings.Cast<LccPostings>().ToList().ToDataTable();
				}
				else if (post is LcaPostings)
				{
					dt = sel.Postings.Cast<LcaPostings>()
					   .ToList().ToDataTable();
				}
				else if (post is LcRowPostings)
				{
					var listflat = sel.Postings.Cast<LcRowPostings>().ToList();
					// Localizes the Type of each row posting in place on the posting objects
					// themselves, and turns a null Type into an empty string.
					foreach (var lcr in listflat) lcr.Type = (lcr.Type != null ? localize(lcr.Type) : "");
					dt = listflat.ToDataTable();
				}
				else if (post is LcAreaPostings)
				{
					dt = sel.Postings.Cast<LcAreaPostings>()
					   .ToList().ToDataTable();
				}

				if (dt != null)
				{
					// A repeated name gets the counter appended, so two selections labelled Walls
					// become Walls and Walls_2. The counter advances only for tables that are
					// actually added.
					string name = sel.Label ?? s.ToString();
					dt.TableName = ds.Tables.Contains(name) ? name + "_" + s : name;
					ds.Tables.Add(dt);
					s += 1;
				}

			}
			return ExportDataSetToStream(ds, localize);
		}

		public static Stream ExportTable(DataTable table, Func<string, string> localize)
		{
			return ExportTables(new[] { table }, localize);
		}

		public static Stream ExportTables(System.Collections.Generic.IEnumerable<DataTable> tables, Func<string, string> localize)
		{
			DataSet src = new DataSet();
			// Copies because a DataTable that already belongs to another DataSet can't be added,
			// and so the header renaming and rounding leave the caller's tables untouched.
			foreach (var table in tables) src.Tables.Add(table.Copy());
			return ExportDataSetToStream(src, localize);
		}


		/// <summary>
		/// View is the root node. Project is the parent below the root.
		/// Active activesubsections are then beneath the project.
		/// Selections are located in the active subsection.
		/// Samples are in the selections.
		/// </summary>
		/// <param name="node"></param>
		/// <param name="filename"></param>
		/// <param name="localize"></param>
		/// <returns></returns>
		public static string Export(LcNode node, string filename, Func<string, string> localize)
		{

			// The first subsection holding a non-empty DataSet is exported as is and ends the
			// method. When a filename is given, that DataSet's own headers are renamed and its
			// values rounded in place.
			foreach (var child in node.Children.Where(s => s is LcReportSubSection))
			{
				var ds = ((LcReportSubSection)child).DataSet;
				if (ds != null && ds.Tables.Count > 0)
				{
					return ExportDataSetCore(ds, filename, localize);
				}
			}

			// fallback builder
			DataSet src = new DataSet();
			// Reached only when no subsection has data tables. Every child of each subsection is
			// cast to LcSelection. The name counter restarts for each subsection, so equal names
			// across subsections fall to the suffix rule. Unlike ExportSelections, row posting
			// types are not localized here.
			foreach (LcReportSubSection subsection in node.Children.Where(s => s is LcReportSubSection))
			{
				int s = 1;
				foreach (LcSelection sel in subsection.Children)
				{
					DataTable dt = null;
					var post = sel.Postings.FirstOrDefault();
					if (post is LccPostings)
					{
						dt = sel.Postings.Cast<LccPostings>().ToList().ToDataTable();
					}
					else if (post is LcaPostings)
					{
						dt = sel.Postings.Cast<LcaPostings>()
						   .ToList().ToDataTable();
					}
					else if (post is LcRowPostings)
					{
						dt = sel.Postings.Cast<LcRowPostings>()
						   .ToList().ToDataTable();
					}
					else if (post is LcAreaPostings)
					{
						dt = sel.Postings.Cast<LcAreaPostings>()
						   .ToList().ToDataTable();
					}
					else continue;

					string name = sel.Label ?? s.ToString();
					dt.TableName = src.Tables.Contains(name) ? name + "_" + s : name;
					src.Tables.Add(dt);
					s += 1;
				}
			}
			return ExportDataSetCore(src, filename, localize);
		}

		private static Stream ExportDataSetToStream(DataSet ds, Func<string, string> localize)
		{
			LcDatasetExportManager.TranslateHeaders(ds, localize);
			return LcDatasetExportManager.SaveDataSetAsExcelStream(ds);
		}

		private static string ExportDataSetCore(DataSet ds, string filename, Func<string, string> localize)
		{
			// An empty filename skips writing and reports no error. Only results beginning with
			// ERR_ count as errors, and they are passed through localize.
			if (!string.IsNullOrEmpty(filename))
			{
				LcDatasetExportManager.TranslateHeaders(ds, localize);
				string exportValidationError = LcDatasetExportManager.SaveDataSetAsExcel(ds, filename);
				if (!string.IsNullOrEmpty(exportValidationError) && exportValidationError.StartsWith("ERR_"))
				{
					return localize(exportValidationError);
				}
			}
			return null;
		}
	}
}
