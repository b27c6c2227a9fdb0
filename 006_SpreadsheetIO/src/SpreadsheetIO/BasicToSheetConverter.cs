/*
 * Turns a flat sequence of LcBasicFields into an XSSF (.xlsx) workbook whose columns come from the
 * SpreadSheet34NodeValueTypes enum names. BasicFieldsToWorkbook sets up an info sheet and a first
 * sheet through LcNative34WorkbookExportManager, which also returns the map from column name to
 * column index that AddLine uses for every cell. A single root row goes on that first sheet. All
 * caller lines go on a second sheet, with a generated group row placed before each run of
 * acquiremaintainrestore lines that share a group. AddLine appends one row per call, so rows
 * appear in call order.
 */
using LccByg3.Utils;
using LcModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using System.Collections.Generic;
using System.Linq;

namespace SpreadsheetIO
{
	public static class BasicToSheetConverter
	{

		/// <summary>
		/// Creates a workbook from a list of LcBasicFields
		/// </summary>
		/// <param name="lines"></param>
		public static IWorkbook BasicFieldsToWorkbook(IEnumerable<LcBasicFields> lines)
		{
			// AddLine looks up every cell by these same enum names, so indexDic must map each of
			// them to a column.
			var colHeaders = System.Enum.GetNames(typeof(SpreadSheet34NodeValueTypes)).ToList();
			var wb = (IWorkbook) new XSSFWorkbook();
			LcNative34WorkbookExportManager.AddInfoSheet(wb);
			var (sheet0, indexDic) = LcNative34WorkbookExportManager.AddWorkbookSheet(wb, colHeaders);

			// The root row sits alone on the first sheet and is written before any caller line.
			var rootLine = new LcBasicFields {
				Name = "Root",
				Type = "root"
			};
			AddLine(sheet0, rootLine, indexDic);

			// Created without a name, so the workbook gives it a default name; this second sheet
			// receives every caller line.
			var sheet = wb.CreateSheet();
			LcNative34WorkbookExportManager.AddLcColumnHeaders(sheet, 0, colHeaders);

			// Holds the last group emitted. Only acquiremaintainrestore lines read or change it,
			// so lines of other types in between neither start nor end a group. Example:
			// consecutive groups A, A, B, A give group rows before the first A, before B and again
			// before the last A.
			string group = null;
			foreach (var line in lines)
			{
				// A blank or whitespace group never produces a group row and leaves the tracked
				// group unchanged.
				if (line.Type == "acquiremaintainrestore" && !string.IsNullOrWhiteSpace(line.Group) && line.Group != group)
				{
					group = line.Group;
					// The generated group row uses the group text as both name and label, and it
					// is written before the line that opened the group.
					var gline = new LcBasicFields
					{
						Name = group,
						Label = group,
						Type = "group"
					};
					AddLine(sheet, gline, indexDic);
				}
				AddLine(sheet, line, indexDic);
			}
			return wb;
		}

		/// <summary>
		/// Adds one line to the spreadsheet
		/// </summary>
		/// <param name="sheet"></param>
		/// <param name="line"></param>
		/// <param name="indexDic"></param>
		private static void AddLine(ISheet sheet, LcBasicFields line, Dictionary<string,int> indexDic)
		{
			// Appends directly below the sheet's current last row, so each call lands after the
			// previous one. Every indexDic lookup below throws KeyNotFoundException if the map
			// lacks that column name.
			var r = sheet.CreateRow(sheet.LastRowNum + 1);

			// The text columns from Name through Type and Units are written even when their value
			// is null or empty, while Material and Task get a cell only when non-empty.
			r.CreateCell(indexDic[SpreadSheet34NodeValueTypes.Name.ToString()]).SetCellValue(line.Name);
			r.CreateCell(indexDic[SpreadSheet34NodeValueTypes.Label.ToString()]).SetCellValue(line.Label);
			r.CreateCell(indexDic[SpreadSheet34NodeValueTypes.Description.ToString()]).SetCellValue(line.Description);
			r.CreateCell(indexDic[SpreadSheet34NodeValueTypes.Code.ToString()]).SetCellValue(line.Code);
			r.CreateCell(indexDic[SpreadSheet34NodeValueTypes.SfBCode.ToString()]).SetCellValue(line.SfBCode);
			r.CreateCell(indexDic[SpreadSheet34NodeValueTypes.BIMTypeCode.ToString()]).SetCellValue(line.BIMTypeCode);
			r.CreateCell(indexDic[SpreadSheet34NodeValueTypes.BBRCode.ToString()]).SetCellValue(line.BBRCode);
			r.CreateCell(indexDic[SpreadSheet34NodeValueTypes.Type.ToString()]).SetCellValue(line.Type);
			if (!string.IsNullOrEmpty(line.Material))
			{
				r.CreateCell(indexDic[SpreadSheet34NodeValueTypes.Material.ToString()]).SetCellValue(line.Material);
			}
			if (!string.IsNullOrEmpty(line.Task))
			{
				r.CreateCell(indexDic[SpreadSheet34NodeValueTypes.Task.ToString()]).SetCellValue(line.Task);
			}
			r.CreateCell(indexDic[SpreadSheet34NodeValueTypes.Units.ToString()]).SetCellValue(line.Units);
			// Numeric columns get a cell only when the nullable value is present; otherwise the
			// cell is never created.
			if (line.Amount != null)
			{
				r.CreateCell(indexDic[SpreadSheet34NodeValueTypes.Amount.ToString()]).SetCellValue((double)line.Amount);
			}
			// Unit price is the sum of UnitPrice, Salary and Rental, with each missing part
			// counted as zero. For example, UnitPrice 10, Salary null and Rental 5 write 15. When
			// all three are null, no cell is made.
			if (line.UnitPrice != null || line.Salary != null || line.Rental != null)
			{
				var unitPrice = r.CreateCell(indexDic[SpreadSheet34NodeValueTypes.Unitprice.ToString()]);
				var pris = line.UnitPrice.GetValueOrDefault() + line.Salary.GetValueOrDefault() + line.Rental.GetValueOrDefault();
				unitPrice.SetCellValue((double)pris);
			}
			if (line.Lifetime != null)
			{
				r.CreateCell(indexDic[SpreadSheet34NodeValueTypes.Lifetime.ToString()]).SetCellValue((int)line.Lifetime);
			}
			if (line.Maintenance != null)
			{
				r.CreateCell(indexDic[SpreadSheet34NodeValueTypes.Maintenance.ToString()]).SetCellValue((double)line.Maintenance);
			}
			if (line.Restore != null)
			{
				r.CreateCell(indexDic[SpreadSheet34NodeValueTypes.Restore.ToString()]).SetCellValue((double)line.Restore);
			}
			if (line.Gwp_A1_A3 != null)
			{
				r.CreateCell(indexDic[SpreadSheet34NodeValueTypes.A1_3_GWP.ToString()]).SetCellValue((double)line.Gwp_A1_A3);
			}
			if (line.Gwp_B2 != null)
			{
				r.CreateCell(indexDic[SpreadSheet34NodeValueTypes.B2_GWP.ToString()]).SetCellValue((double)line.Gwp_B2);
			}
			if (line.Gwp_B4 != null)
			{
				r.CreateCell(indexDic[SpreadSheet34NodeValueTypes.B4_GWP.ToString()]).SetCellValue((double)line.Gwp_B4);
				// B4, C3 and C4 values also fill their units column with the fixed text peryear;
				// the other GWP columns get no units cell.
				r.CreateCell(indexDic[SpreadSheet34NodeValueTypes.B4_Units.ToString()]).SetCellValue("peryear");
			}
			if (line.Gwp_B6 != null)
			{
				r.CreateCell(indexDic[SpreadSheet34NodeValueTypes.B6_GWP.ToString()]).SetCellValue((double)line.Gwp_B6);
			}
			if (line.Gwp_B7 != null)
			{
				r.CreateCell(indexDic[SpreadSheet34NodeValueTypes.B7_GWP.ToString()]).SetCellValue((double)line.Gwp_B7);
			}
			if (line.Gwp_C1 != null)
			{
				r.CreateCell(indexDic[SpreadSheet34NodeValueTypes.C1_GWP.ToString()]).SetCellValue((double)line.Gwp_C1);
			}
			if (line.Gwp_C2 != null)
			{
				r.CreateCell(indexDic[SpreadSheet34NodeValueTypes.C2_GWP.ToString()]).SetCellValue((double)line.Gwp_C2);
			}
			if (line.Gwp_C3 != null)
			{
				r.CreateCell(indexDic[SpreadSheet34NodeValueTypes.C3_GWP.ToString()]).SetCellValue((double)line.Gwp_C3);
				r.CreateCell(indexDic[SpreadSheet34NodeValueTypes.C3_Units.ToString()]).SetCellValue("peryear");
			}
			if (line.Gwp_C4 != null)
			{
				r.CreateCell(indexDic[SpreadSheet34NodeValueTypes.C4_GWP.ToString()]).SetCellValue((double)line.Gwp_C4);
				r.CreateCell(indexDic[SpreadSheet34NodeValueTypes.C4_Units.ToString()]).SetCellValue("peryear");
			}
			if (line.Gwp_D != null)
			{
				r.CreateCell(indexDic[SpreadSheet34NodeValueTypes.D_GWP.ToString()]).SetCellValue((double)line.Gwp_D);
			}
		}
	}
}
