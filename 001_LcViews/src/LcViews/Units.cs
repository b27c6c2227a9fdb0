namespace LcViews;

/// <summary>
/// The units the caller may ask the value columns to carry: kroner and their multiples, and carbon units.
/// </summary>
public static class Units
{
    /// <summary>
    /// Factor and IsKnown match these strings exactly and case-sensitively, so "KR" is unknown.
    /// Factor does not tell money from carbon: "1000kr" and "tonco2e" both give 1000.
    /// </summary>
    public const string Kroner = "kr";
    public const string ThousandKroner = "1000kr";
    public const string MillionKroner = "miokr";
    public const string KgCo2e = "kgco2e";
    public const string TonCo2e = "tonco2e";

    /// <summary>
    /// How many of the base unit (kroner, or kgCO₂e) one of the given unit holds — 1, 1000, 1,000,000.
    /// </summary>
    public static decimal Factor(string unit) => unit switch
    {
        ThousandKroner => 1_000m,
        MillionKroner => 1_000_000m,
        TonCo2e => 1_000m,
        _ => 1m,
    };

    /// <summary>
    /// Null counts as known and means no conversion. Factor gives 1 for any unmatched string, so an
    /// unknown unit would pass through unscaled unless it is rejected here first.
    /// </summary>
    public static bool IsKnown(string? unit) =>
        unit is null or Kroner or ThousandKroner or MillionKroner or KgCo2e or TonCo2e;

    /// <summary>
    /// Every unit the caller may ask for, for surfaces that need to present them.
    /// </summary>
    public static IReadOnlyList<string> All =>
        [Kroner, ThousandKroner, MillionKroner, KgCo2e, TonCo2e];
}
