using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace LcViews;

/// <summary>
/// The engine's contract: what rows are asked for, and how they are shaped. A view lists the
/// dimensions to slice by and where they go — <see cref="GroupBy"/> forms the rows within a
/// section, <see cref="Pivot"/> forms the columns.
/// </summary>
public sealed record ViewSpec
{
    /// <summary>
    /// Serialiser options for specs: camel-case names, null properties left out, indented output.
    /// </summary>
    public static readonly JsonSerializerOptions Json = new()
    {
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
        WriteIndented = true,
        Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
    };

    /// <summary>
    /// The table to read from, named by its declared name in the model.
    /// </summary>
    public required string Source { get; init; }

    /// <summary>
    /// Restricts which rows of the source are considered, before grouping.
    /// </summary>
    public IReadOnlyList<Filter> Filters { get; init; } = [];

    /// <summary>
    /// The dimensions to group the rows by, giving one row of output each. What each row
    /// contains is described by <see cref="Measures"/> and <see cref="Pivot"/>, not here.
    /// </summary>
    public IReadOnlyList<string> GroupBy { get; init; } = [];

    /// <summary>
    /// The one dimension whose values get their own columns, each <see cref="Measures"/> running within
    /// it. Left unset the rows are simply tabulated.
    /// </summary>
    public string? Pivot { get; init; }

    /// <summary>
    /// The dimension whose values get blocks of their own.
    /// </summary>
    public string? Facet { get; init; }

    /// <summary>
    /// How each section's rows are summarised — the columns of a table, the quantities a chart shows.
    /// Empty collapses each section to one row of its grouping columns.
    /// </summary>
    public IReadOnlyList<string> Measures { get; init; } = [];

    /// <summary>
    /// Whether to take the rows as they lie instead of summarising them.
    /// </summary>
    public bool Detail { get; init; }

    /// <summary>
    /// Order within each section. Empty leaves them sorted by their grouping values.
    /// </summary>
    public IReadOnlyList<SortKey> Sort { get; init; } = [];

    /// <summary>
    /// Caps the number of rows shown. Null serves the whole slice.
    /// </summary>
    public int? Limit { get; init; }

    /// <summary>
    /// The unit the caller wants the value columns carrying, one of <see cref="Units"/>.
    /// Null serves the data as it is.
    /// </summary>
    public string? Unit { get; init; }

    /// <summary>
    /// Pivot, Facet, Limit and Unit are left out when null, and names are written in camel case.
    /// The relaxed encoder keeps characters such as "ø" or "₂" unescaped in the output.
    /// </summary>
    public string ToJson() => JsonSerializer.Serialize(this, Json);

    /// <summary>
    /// Names are matched in camel case and case-sensitively, so an input "Source" is not read as
    /// source. A missing source then throws JsonException because the property is required, and
    /// malformed text throws as well. The literal null gives null. Lists left out of the input keep
    /// their empty defaults.
    /// </summary>
    public static ViewSpec? FromJson(string json) => JsonSerializer.Deserialize<ViewSpec>(json, Json);
}
