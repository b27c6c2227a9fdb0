using System.Data;
using LccByg3.Utils;
using LcModel;

namespace SpreadsheetIO
{
	/// <summary>
	/// Spreadsheet import and export for the UI: the native LCCbyg workbook (import into a library
	/// or a version, export of a node tree) and the result tables.
	/// </summary>
	public interface ISpreadsheetService
	{
		/// <summary>
		/// Imports a native workbook (or an LCAbyg results json, by extension) from <paramref name="stream"/>;
		/// with no extension the <paramref name="lines"/> are imported instead.
		/// Throws an Exception whose message is an ERR_ key when the sheet is refused.
		/// </summary>
		LcNode? Import(Stream stream, string? fileExtension, IEnumerable<LcBasicFields>? lines, LcProject project,
			SpreadsheetService.ImportTargetType target = default);

		/// <summary>Exports a node tree (project, version, library, account plan) to the native workbook.</summary>
		Stream Export(LcNode node);

		/// <summary>Exports one sheet per selection, with localized headers.</summary>
		Stream ExportSelections(IEnumerable<LcSelection> selections, Func<string, string> localize);

		/// <summary>Exports one sheet per table, with localized headers.</summary>
		Stream ExportTables(IEnumerable<DataTable> tables, Func<string, string> localize);
	}

	/// <inheritdoc cref="ISpreadsheetService"/>
	public class SpreadsheetService : ISpreadsheetService
	{
		/// <summary>Where an imported workbook goes.</summary>
		public enum ImportTargetType
		{
			/// <summary>A library ("sources"): the values are the basis values, UUIDs must not clash with locked sources.</summary>
			Sources,
			/// <summary>A version: every module is wrapped in a basis-allocation node.</summary>
			Version,
		}

		public LcNode? Import(Stream stream, string? fileExtension, IEnumerable<LcBasicFields>? lines, LcProject project,
			ImportTargetType target = default)
		{
			return LcSpreadsheetUtils.Import(stream, fileExtension, lines, project,
				target == ImportTargetType.Version ? "version" : "sources");
		}

		public Stream Export(LcNode node) => LcSpreadsheetUtils.SaveProjectToExcelStream(node);

		public Stream ExportSelections(IEnumerable<LcSelection> selections, Func<string, string> localize) =>
			DataTableExporter.ExportSelections(selections, localize);

		public Stream ExportTables(IEnumerable<DataTable> tables, Func<string, string> localize) =>
			DataTableExporter.ExportTables(tables, localize);
	}
}
