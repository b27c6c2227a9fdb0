namespace LcCalculation;

/// <summary>
/// One freestanding-maintenance plan, captured at snapshot time. Everything
/// is a flat number — the calculator reads nothing else, so the GPU can
/// be handed the same record later.
/// </summary>
public sealed record MaintenancePlanInput(
    int VersionNodeId,        // index into the snapshot's NodeMap — where the value is written back
    int EndYear,
    decimal GrossFloorArea,
    double PriceLow,
    double PriceCenter,
    double PriceHigh,
    double OverallScore,
    decimal[] EscalateDiscountFactors);
