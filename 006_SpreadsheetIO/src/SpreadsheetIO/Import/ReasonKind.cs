namespace SpreadsheetIO.Import;

/// <summary>
/// The kind of evidence behind a column's target guess (see <see cref="MappingReason"/>).
/// </summary>
public enum ReasonKind
{
	/// <summary>The header equals a synonym (Arg = the synonym).</summary>
	HeaderExact,
	/// <summary>The header resembles or contains a synonym (Arg = synonym, Percent = similarity).</summary>
	HeaderSimilar,
	/// <summary>The cells spell unit words.</summary>
	ContentUnits,
	/// <summary>The cells look like SfB codes.</summary>
	ContentSfB,
	/// <summary>The cells are whole numbers in a typical lifetime range.</summary>
	ContentLifetime,
	/// <summary>The cells are numbers.</summary>
	ContentNumeric,
	/// <summary>The cells are distinct texts.</summary>
	ContentText,
	/// <summary>The cells are few texts repeated.</summary>
	ContentRepeatedText,
	/// <summary>The column's position (the first text column).</summary>
	Position,
	/// <summary>A mapping advisor's semantic match (Arg = target name, Percent = similarity).</summary>
	Semantic,
	/// <summary>The mapping was remembered from an earlier import of the same layout.</summary>
	Remembered,
	/// <summary>Another column took this target (Arg = target name, Column = that column).</summary>
	DuplicateMoved,
}
