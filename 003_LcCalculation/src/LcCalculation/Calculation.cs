using LcModel;

namespace LcCalculation;

/// <summary>The kind of a leaf in the calculation.</summary>
public enum LeafKind
{
    /// <summary>
    /// Keep member names exactly as spelled, including the different casing of NonrecurringCost and
    /// NonRecurringIncome.
    /// </summary>
    Acquire, Restore, Maintain, Cleaning, Supply, Manage, Income,
    NonrecurringCost, NonRecurringIncome, EndOfLife, Module, Inert,
}
