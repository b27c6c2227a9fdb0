using LcCalculation;

namespace AlvaNor.Tests.LcCalculation;

public class RecalcSchedulerTests
{
    [Fact]
    public async Task Edits_in_quick_succession_give_one_recalculation()
    {
        var project = TestProjects.Project(("A", 1000m));
        var scheduler = new RecalcScheduler(project, () => new ParallelCalcConcurrency());
        int completed = 0;
        scheduler.CalculationCompleted += () => Interlocked.Increment(ref completed);

        scheduler.Request();
        scheduler.Request();
        scheduler.Request();
        Assert.Equal(0, completed);   // debounced, not yet run

        for (int waited = 0; completed == 0 && waited < 3000; waited += 25) await Task.Delay(25);
        await Task.Delay(RecalcScheduler.DebounceMilliseconds * 2);
        Assert.Equal(1, completed);
    }

    [Fact]
    public void Without_parallel_work_the_recalculation_runs_at_once()
    {
        var project = TestProjects.Project(("A", 1000m));
        var scheduler = new RecalcScheduler(project, () => new SequentialCalcConcurrency());
        int completed = 0;
        scheduler.CalculationCompleted += () => completed++;

        scheduler.Request();

        Assert.Equal(1, completed);
    }
}
