/*
 * Shared contract for view sources: a source exposes its definition and reads project versions
 * into SourceData, whose facts hold parallel arrays so that Dims[i] belongs to Dimensions[i] and
 * Vals[j] to Measures[j].
 */
using System.Collections.Generic;
using LcModel;

namespace LcViews;

public interface IViewSource
{
    SourceDef Definition { get; }
    SourceData Read(LcProject project, IReadOnlyList<LcVersion> versions);
}

public sealed record SourceData(IReadOnlyList<DimensionDef> Dimensions, IReadOnlyList<MeasureDef> Measures, IReadOnlyList<Fact> Facts)
{
    /// <summary>
    /// Finds a dimension ignoring case and returns -1 when absent. MeasureIndex below applies the
    /// same rule to measures.
    /// </summary>
    public int DimIndex(string name)
    {
        for (int i = 0; i < Dimensions.Count; i++)
            if (string.Equals(Dimensions[i].Name, name, System.StringComparison.OrdinalIgnoreCase)) return i;
        return -1;
    }

    public int MeasureIndex(string name)
    {
        for (int i = 0; i < Measures.Count; i++)
            if (string.Equals(Measures[i].Name, name, System.StringComparison.OrdinalIgnoreCase)) return i;
        return -1;
    }
}

public sealed class Fact
{
    public required string?[] Dims { get; init; }
    public required decimal?[] Vals { get; init; }
}

public enum ColumnKind
{
    Text,
    Number,
    Year,
}

public enum MeasureFamily
{
    Money,
    Co2,
    Area,
    Count,
    Ratio,
}

public static class RowKinds
{
    public const string Item = "item";
    public const string Sum = "sum";
}
