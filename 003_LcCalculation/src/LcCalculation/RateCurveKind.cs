namespace LcCalculation;

/// <summary>How a development's rate points are interpreted.</summary>
public enum RateCurveKind
{
    Standard,
    RawPercent,
}
