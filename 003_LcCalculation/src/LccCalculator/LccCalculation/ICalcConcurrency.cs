using LcModel;

namespace LcCalculation;

/// <summary>Can the environment run parallel work? False ⇒ inline execution, no debounce.</summary>
public interface ICalcConcurrency
{
    bool AllowParallel { get; }
}

public sealed class ParallelCalcConcurrency : ICalcConcurrency
{
    public bool AllowParallel => true;
}

/// <summary>
/// Makes LccCalculator always run the inline loop, whatever the leaf count.
/// </summary>
public sealed class SequentialCalcConcurrency : ICalcConcurrency
{
    public bool AllowParallel => false;
}
