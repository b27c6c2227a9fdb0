namespace SpreadsheetIO.Import;

/// <summary>
/// How numbers are written in a pasted/imported text.
/// </summary>
public enum DecimalStyle
{
	/// <summary>Decimal comma, point groups thousands: "1.234,56" (Danish).</summary>
	CommaDecimal,
	/// <summary>Decimal point, comma groups thousands: "1,234.56".</summary>
	DotDecimal,
	/// <summary>Decimal point, no grouping: "1234.56".</summary>
	Plain,
}
