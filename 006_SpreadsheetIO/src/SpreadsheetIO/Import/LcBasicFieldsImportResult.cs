namespace SpreadsheetIO.Import;

/// <summary>
/// The imported basic fields of a spreadsheet plus the row-level messages.
/// </summary>
public sealed class LcBasicFieldsImportResult
{
	/// <summary>
	/// Marks an info message.
	/// </summary>
	public const string MessageInfo = "Info";
	/// <summary>
	/// Marks an error message.
	/// </summary>
	public const string MessageError = "Error";
	/// <summary>
	/// The key for a row skipped because its name is missing.
	/// </summary>
	public const string SkippedBecauseNameIsMissing = "SkippedBecauseNameIsMissing";
	/// <summary>
	/// The key for a value that could not be converted.
	/// </summary>
	public const string CouldNotConvertToValue = "CouldNotConvertToValue";
	/// <summary>
	/// The number of messages.
	/// </summary>
	public int SkippedCount => Messages.Count;

	/// <summary>
	/// One entry per imported row.
	/// </summary>
	public List<LcModel.LcBasicFields> Rows { get; } = new List<LcModel.LcBasicFields>();
	/// <summary>
	/// The info and error messages.
	/// </summary>
	public List<string[]> Messages { get; } = new List<string[]>();
}
