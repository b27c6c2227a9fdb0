namespace SpreadsheetIO.Import;

/// <summary>
/// The field delimiter of a pasted/imported text. The names are localizer keys.
/// </summary>
public enum DelimiterKind
{
	Tab,
	Semicolon,
	Comma,
	Pipe,
}
