using System.Runtime.CompilerServices;

namespace LcCalculation;

/// <summary>
/// The debounced recalc coordinator. The <see cref="SynchronizationContext"/> current at
/// request time is captured so the calculation is delivered on the model thread;
/// <see cref="ICalcConcurrency"/> decides whether background work is permitted, and
/// <see cref="DebounceMilliseconds"/> (default 75; negative = immediate) controls the cooldown.
/// </summary>
public sealed class RecalcScheduler : LcModel.IRecalcScheduler
{
    private readonly LcModel.LcProject _project;
    private readonly Func<ICalcConcurrency> _concurrency;
    private readonly object _gate = new();
    private int _stamp;

    public RecalcScheduler(LcModel.LcProject project, Func<ICalcConcurrency> concurrency)
    {
        _project = project;
        _concurrency = concurrency;
    }

    /// <summary>The debounce cooldown in milliseconds.</summary>
    public static int DebounceMilliseconds { get; set; } = 75;

    public event Action? CalculationCompleted;

    public void Request()
    {
        // The synchronous path leaves the stamp unchanged, so an already pending debounced run
        // still fires afterwards.
        if (DebounceMilliseconds < 0 || !_concurrency().AllowParallel)
        {
            _project.CalculateProject();
            CalculationCompleted?.Invoke();
            return;
        }
        // Every request bumps the stamp; only the latest one reaches CalculateProject.
        var myStamp = Interlocked.Increment(ref _stamp);
        // Captured on the caller's thread, because the continuation after ConfigureAwait(false)
        // runs without it.
        _ = RunAsync(myStamp, SynchronizationContext.Current);
    }

    private async Task RunAsync(int myStamp, SynchronizationContext? context)
    {
        try
        {
            if (DebounceMilliseconds > 0)
                await Task.Delay(DebounceMilliseconds).ConfigureAwait(false);
            // Drops superseded requests before they are posted.
            lock (_gate) { if (myStamp != _stamp) return; }
            if (context is not null)
                context.Post(_ => RunNow(myStamp), null);
            else
                RunNow(myStamp);
        }
        catch { /* a cancelled debounce is not an error */ }
    }

    private void RunNow(int myStamp)
    {
        // Rechecked on the target context, since a newer Request can arrive between posting and
        // running.
        lock (_gate)
        {
            if (myStamp != _stamp) return;
        }
        // A failed calculation is swallowed and CalculationCompleted is not raised.
        try
        {
            _project.CalculateProject();
            CalculationCompleted?.Invoke();
        }
        catch { }
    }
}
