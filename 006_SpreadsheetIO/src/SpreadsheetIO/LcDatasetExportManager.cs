using System.Data;
using System.IO;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace SpreadsheetIO
{
    /// <summary>
    /// Writes DataSets as .xlsx with one sheet per table.
    /// </summary>
    public static class LcDatasetExportManager
    {
		/// <summary>
		/// Iterates through all DataTables in a DataSet to rename all columns using localize.
		/// </summary>
		/// <param name="ds">The DataSet to process.</param>
		public static void TranslateHeaders(DataSet ds, Func<string, string> localize)
		{
			foreach (DataTable dt in ds.Tables) TranslateHeaders(dt, localize);
		}

		/// <summary>
		/// Translates the column headers of a DataTable using the provided localization function.
		/// </summary>
		/// <param name="dt">The DataTable whose columns will be translated.</param>
		public static void TranslateHeaders(DataTable dt, Func<string, string> localize)
		{
			foreach (DataColumn column in dt.Columns)
			{
				// Renames happen in place, so translating a DataSet twice passes already localized
				// names to localize.
				column.ColumnName = localize(column.ColumnName);
			}
		}

		/// <summary>
		/// Rounds every decimal value in all tables of the DataSet to two decimals
		/// </summary>
		/// <param name="ds"></param>
		public static void RoundAllValues(DataSet ds)
        {
            foreach (DataTable dt in ds.Tables)
            {
                foreach (DataColumn col in dt.Columns)
                {
                    if (col.DataType.Equals(typeof(decimal)))
                    {
                        foreach (DataRow row in dt.Rows)
                        {
                            if (row[col] != DBNull.Value)
                            {
                                // Math.Round defaults to banker's rounding: 2.345 gives 2.34 and
                                // 2.355 gives 2.36. The DataSet itself is changed.
                                row[col] = Math.Round(System.Convert.ToDecimal(row[col]), 2);
                            }
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Exports a DataSet to an Excel file on disk, replacing any existing file.
        /// It creates a sheet for each table. SheetNames must be unique but
        /// they can't be longer than 31 characters, so if there are sheets with the same name
        /// they are prefixed with 1-, 2-...
        /// </summary>
        /// <param name="dataSet"></param>
        /// <param name="exceloutFilePath"></param>
        /// <returns></returns>
        public static string SaveDataSetAsExcel(DataSet dataSet, string exceloutFilePath)
        {
            try
            {
                // The file is opened with FileMode.Append below, so an old file must be removed
                // first or the new workbook would follow its bytes.
                if (File.Exists(exceloutFilePath))
                {
                    File.Delete(exceloutFilePath);
                }
            }
            catch (Exception)
            {
                return "ERR_CANT_OVERWRITE_FILE";
            }

            RoundAllValues(dataSet);

            using (var fs = new FileStream(exceloutFilePath, FileMode.Append, FileAccess.Write))
            {
                var workbook01 = BuildWorkbook(dataSet);
                // leaveOpen false lets the workbook close the file stream.
                workbook01.Write(fs, false);
            }

            return null; // indicate success
        }

		/// <summary>
		/// Exports a DataSet to an in-memory Excel (.xlsx) workbook and returns it as a MemoryStream.
		/// </summary>
		/// <param name="dataSet">The DataSet containing tables to be exported to Excel.</param>
		/// <returns>A MemoryStream containing the Excel workbook data, positioned at the beginning of the stream.</returns>
        public static MemoryStream SaveDataSetAsExcelStream(DataSet dataSet)
        {
            RoundAllValues(dataSet);

            var workbook01 = BuildWorkbook(dataSet);

			// Write to MemoryStream
			MemoryStream fs2 = new MemoryStream();
            // The stream stays open for the caller, and Position is reset so reading starts at the
            // first byte.
            workbook01.Write(fs2, true); // <- leaveOpen = true
            fs2.Position = 0; // Reset for reading

			return fs2;
        }

        private static IWorkbook BuildWorkbook(DataSet dataSet)
        {
            IWorkbook workbook01;
            workbook01 = new XSSFWorkbook();
            var sheetNames = CreateSheetNamesDic(dataSet);
            foreach (DataTable dt in dataSet.Tables)
            {
                List<string> myfields = new List<string>();
                ISheet sheet01 = workbook01.CreateSheet(sheetNames[dt.TableName]);
                IRow heading01 = sheet01.CreateRow(0);
                int c = 0;
                foreach (DataColumn column in dt.Columns)
                {
                    myfields.Add(column.ColumnName);
                    heading01.CreateCell(c).SetCellValue(column.ColumnName);
                    c += 1;
                }
                int x = 1;
                foreach (DataRow mytable in dt.Rows)
                {
                    heading01 = sheet01.CreateRow(x);
                    int z = 0;
                    foreach (var y in myfields)
                    {
                        // DBNull leaves the cell absent. Decimal is written as double and int as a
                        // number. Every other type becomes text.
                        if (mytable[y] != DBNull.Value)
                        {
                            // z walks the columns in the same order as myfields, so dt.Columns[z]
                            // is the column named y.
                            if (dt.Columns[z].DataType.Equals(typeof(decimal)))
                            { heading01.CreateCell(z).SetCellValue(System.Convert.ToDouble(mytable[y], CultureInfo.CurrentCulture)); }
                            else if (dt.Columns[z].DataType.Equals(typeof(int)))
                            { heading01.CreateCell(z).SetCellValue(System.Convert.ToInt32(mytable[y], CultureInfo.CurrentCulture)); }
                            else
                            { heading01.CreateCell(z).SetCellValue(mytable[y].ToString()); }
                        }
                        z += 1;
                    }
                    x += 1;
                }
            }
            AutoFit(workbook01);
            return workbook01;
        }

        private static void AutoFit(IWorkbook wb)
        {
            for (int sh = 0; sh < wb.NumberOfSheets; sh++)
            {
                var sheet = wb.GetSheetAt(sh);
                var headerRow = sheet.GetRow(0);
                if (headerRow != null)
                {
                    // Only sheets with a row at index 0 are sized, using that row's cell range.
                    for (int col = headerRow.FirstCellNum; col <= headerRow.LastCellNum; col++)
                    {
                        sheet.AutoSizeColumn(col);
                    }
                }
            }
        }

        private static Dictionary<string, string> CreateSheetNamesDic(DataSet dataSet)
        {
            Dictionary<string, string> sheetNamesTable = new Dictionary<string, string>();
            foreach (DataTable dt in dataSet.Tables)
            {
                // Excel caps sheet names at 31 characters, so longer table names are cut to their
                // first 31.
                int slen = Math.Min(dt.TableName.Length, 31);
                string sheetname = dt.TableName.Substring(0, slen);
                sheetname = CleanSheetName(sheetname);
                int index = 1;
                // On a clash, tries "1-", "2-" and so on, shortening the name by the prefix
                // length. For example, "Walls" becomes "1-Wal". The clash is checked after
                // cleaning, so names differing only in replaced characters also clash.
                while (sheetNamesTable.ContainsValue(sheetname))
                {
                    var append = $"{index}-";
                    sheetname = CleanSheetName(append + dt.TableName.Substring(0, slen - append.Length));
                    index += 1;
                }
                sheetNamesTable.Add(dt.TableName, sheetname);
            }

            return sheetNamesTable;
        }

        private static string CleanSheetName(string name)
        {
            // Replaces the characters Excel forbids in sheet names with '-'.
            foreach (char ch in new[] { ':', '/', '\\', '?', '*', '[', ']' }) name = name.Replace(ch, '-');
            return name;
        }
	}
}
