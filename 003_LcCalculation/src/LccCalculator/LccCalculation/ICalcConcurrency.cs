using LcModel;

namespace LcCalculation;

public interface ICalcConcurrency
{
    bool AllowParallel { get; }
}

public sealed class ParallelCalcConcurrency : ICalcConcurrency
{
    public bool AllowParallel => true;
}

public sealed class SequentialCalcConcurrency : ICalcConcurrency
{
    public bool AllowParallel => false;
}
