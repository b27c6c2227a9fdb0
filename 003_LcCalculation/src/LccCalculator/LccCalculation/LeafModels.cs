using LcModel;

namespace LcCalculation;

/// <summary>
/// Pure-data leaf input.
/// </summary>
public sealed record LeafInput
{
    public required int NodeId { get; init; }
    public required LeafKind Kind { get; init; }
    public required string CostTypeName { get; init; }
    public bool Excluded { get; init; }
    /// <summary>
    /// Used as an index into 121-slot arrays, so it must be 0..120.
    /// </summary>
    public int EndYear { get; init; }
    public int Start { get; init; }
    public decimal Cost { get; init; }
    public decimal AcquisitionCost { get; init; }
    public int? Lifetime { get; init; }
    /// <summary>
    /// Defaults to empty so the event-year loops do nothing instead of failing on null.
    /// </summary>
    public int[] EventYears { get; init; } = [];
    public bool HasImpact { get; init; }
    public int ResidualEndYear { get; init; }

    /// <summary>
    /// Pre-resolved discount/escalation factors.
    /// </summary>
    public decimal[]? EscalateDiscountFactors { get; init; }

    /// <summary>
    /// Pre-resolved GWP total for module nodes.
    /// </summary>
    public decimal GwpTotal { get; init; }

    /// <summary>
    /// Whether module values apply to every year rather than to the event years.
    /// </summary>
    public bool PerYear { get; init; }

    /// <summary>
    /// Pre-resolved cost type name for GWP line.
    /// </summary>
    public string? GwpLineName { get; init; }

    /// <summary>
    /// Resolved emission factors for module nodes.
    /// </summary>
    public decimal[]? EmissionFactors { get; init; }

    /// <summary>
    /// Resolved shadow prices for module nodes.
    /// </summary>
    public decimal[]? Shadowprices { get; init; }
}

/// <summary>
/// Per-leaf result — cost line values keyed by cost type name.
/// </summary>
public sealed record LeafResult(
    int NodeId,
    Dictionary<string, decimal[]> Lines)
{
    /// <summary>
    /// Gets or creates the result array for a cost type.
    /// </summary>
    public decimal[] Line(string name, int endyear)
    {
        if (!Lines.TryGetValue(name, out var arr))
        {
            // The size is fixed at 121 slots, indexed by year 0..120, whatever endyear is passed.
            arr = new decimal[121];
            Lines[name] = arr;
        }
        return arr;
    }
}
