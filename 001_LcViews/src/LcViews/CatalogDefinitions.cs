using System;
using System.Collections.Generic;
using System.Linq;

namespace LcViews;

/// <summary>
/// A dimension of the catalog: its name in specs, the translation key of its label, and whether
/// its values are themselves translation keys (<paramref name="IsLabel"/>), shown localized.
/// </summary>
public sealed record DimensionDef(string Name, string LabelKey, bool IsLabel)
{
    /// <summary>True when the dimension's values are translation keys rather than text as stored.</summary>
    public bool ValuesAreKeys => IsLabel;
}

/// <summary>A measure of the catalog: its name in specs, the translation key of its label, and its family (money, CO₂e, …).</summary>
public sealed record MeasureDef(string Name, string LabelKey, MeasureFamily Family);

/// <summary>
/// A source of facts: its name in specs, the translation key of its label, a description of what
/// its rows are, and the dimensions and measures each of its rows carries.
/// </summary>
public sealed record SourceDef(string Name, string LabelKey, string Description,
    IReadOnlyList<DimensionDef> Dimensions, IReadOnlyList<MeasureDef> Measures)
{
    /// <summary>The measure of that name (case ignored), or null.</summary>
    public MeasureDef? Measure(string name) =>
        Measures.FirstOrDefault(m => string.Equals(m.Name, name, StringComparison.OrdinalIgnoreCase));

    /// <summary>The dimension of that name (case ignored), or null.</summary>
    public DimensionDef? Dimension(string name) =>
        Dimensions.FirstOrDefault(d => string.Equals(d.Name, name, StringComparison.OrdinalIgnoreCase));
}
