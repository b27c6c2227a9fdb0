namespace SpreadsheetIO.Import;

/// <summary>
/// The result of analysing a text before import: the encoding check, the
/// delimiter, decimal style and header guesses, the parsed grid and the
/// per-column target guesses.
/// </summary>
public sealed class ImportAnalysis
{
	/// <summary>
	/// Whether mis-decoded text was found.
	/// </summary>
	public bool MojibakeDetected { get; init; }
	/// <summary>An example of the mis-decoded text - null when none was found.</summary>
	public string? MojibakeExample { get; init; }
	/// <summary>The guessed delimiter.</summary>
	public DelimiterKind Delimiter { get; init; }
	/// <summary>The delimiter guess's confidence.</summary>
	public double DelimiterConfidence { get; init; }
	/// <summary>The guessed decimal style.</summary>
	public DecimalStyle Decimal { get; init; }
	/// <summary>The decimal guess's confidence.</summary>
	public double DecimalConfidence { get; init; }
	/// <summary>Whether the first row is a header.</summary>
	public bool HasHeader { get; init; }
	/// <summary>The header call's confidence.</summary>
	public double HeaderConfidence { get; init; }
	/// <summary>The number of columns.</summary>
	public int ColumnCount { get; init; }

	/// <summary>The number of data rows - the parsed rows minus a header row when present.</summary>
	public int DataRowCount
	{
		get
		{
			if (!HasHeader)
				return Cells.Length;
			return Math.Max(0, Cells.Length - 1);
		}
	}

	/// <summary>
	/// Whether a remembered header mapping was applied.
	/// </summary>
	public bool RememberedMappingApplied { get; set; }

	/// <summary>The text that was analysed.</summary>
	public string Text { get; init; } = "";

	/// <summary>The parsed grid.</summary>
	public string[][] Cells { get; init; } = Array.Empty<string[]>();

	/// <summary>
	/// Whether there are no parsed rows.
	/// </summary>
	public bool IsEmpty => Cells.Length == 0;

	/// <summary>
	/// The data rows - the parsed ones minus a header row when
	/// <see cref="HasHeader"/> is true, otherwise every parsed row.
	/// </summary>
	public IEnumerable<string[]> DataRows
	{
		get
		{
			if (!HasHeader)
				return Cells;
			return Cells.Skip(1);
		}
	}

	/// <summary>
	/// The target of every column that has one, keyed by column index.
	/// </summary>
	public Dictionary<int, ImportTarget> Mapping =>
		Columns.Where(c => c.Target != ImportTarget.Ignored).ToDictionary(c => c.Index, c => c.Target);

	/// <summary>
	/// The signature of the analysed input.
	/// </summary>
	public string Signature { get; init; } = "";

	/// <summary>
	/// One guess per column.
	/// </summary>
	public ColumnGuess[] Columns { get; set; } = Array.Empty<ColumnGuess>();
}
