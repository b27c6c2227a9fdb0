using System.Collections.Generic;
using System.Linq;
using LcModel;
using LcModel.Changes;

namespace AlvaNor.Tests.LcModelTests;

[CollectionDefinition("LcModel", DisableParallelization = true)]
public class LcModelCollection { }

/// <summary>Edits go through the setters, the change rules, the change hub and the undo containers.</summary>
[Collection("LcModel")]
public class EditProtocolTests : IDisposable
{
    private readonly LcProject _project;
    private readonly LcAcquire _acquire;
    private readonly LcMaintain _maintain;

    public EditProtocolTests()
    {
        LccMementoContainer.PauseMementoSystem();
        _project = TestProject.Load();
        _project.Initialize();
        _project.ClearMementos();
        LccMementoContainer.ResumeMementoSystem();
        _acquire = (LcAcquire)TestProject.Row(_project, "r1").FirstChild;
        _maintain = _acquire.Children.OfType<LcMaintain>().Single();
        _project.ProjectDirty = false;
    }

    public void Dispose() => LccMementoContainer.PauseMementoSystem();

    [Fact]
    public void Values_inherit_from_the_parent_and_report_their_source()
    {
        Assert.Equal(10m, _maintain.Amount);
        Assert.True(_maintain.AmountIsInherited);
        Assert.Equal(50m, _maintain.OccurrenceCost);          // 10 × 100 × 1 % × interval 5
        Assert.Equal(3, _maintain.OccurrenceCostSource);       // calculated

        _maintain.Amount = 12m;
        Assert.False(_maintain.AmountIsInherited);
        Assert.True(_acquire.Children.OfType<LcRestore>().Single().AmountIsInherited);

        _maintain.OccurrenceCost = 70m;
        Assert.Equal(70m, _maintain.OccurrenceCost);
        Assert.Equal(2, _maintain.OccurrenceCostSource);       // local value over a calculable one

        _maintain.Lifetime = 30;                               // same as the parent: stays inherited
        Assert.True(_maintain.LifetimeIsInherited);
    }

    [Fact]
    public void An_edit_is_published_marks_the_project_dirty_and_can_be_undone_and_redone()
    {
        var changes = new List<NodeChange>();
        _project.ChangeHub.Changed += changes.Add;

        _acquire.Amount = 20m;

        var change = Assert.Single(changes);
        Assert.Same(_acquire, change.Node);
        Assert.Equal(PropId.Amount, change.Prop);
        Assert.Equal(10m, change.OldValue);
        Assert.Equal(20m, change.NewValue);
        Assert.True(_project.ProjectDirty);

        _acquire.Memento.Undo();
        Assert.Equal(10m, _acquire.Amount);
        _acquire.Memento.Redo();
        Assert.Equal(20m, _acquire.Amount);
    }

    [Fact]
    public void Added_and_removed_children_are_undoable()
    {
        var group = (LcGroup)TestProject.Version(_project).Children[0];
        var row = new LcRow { Name = "r3" };

        group.AddChild(row);
        Assert.Contains(row, group.Children);

        group.Memento.Undo();
        Assert.DoesNotContain(row, group.Children);
        group.Memento.Redo();
        Assert.Contains(row, group.Children);
    }

    [Fact]
    public void Rate_and_leaf_setters_apply_their_rule_and_undo()
    {
        var restore = _acquire.Children.OfType<LcRestore>().Single();
        restore.OccurrenceCost = 123.45m;                      // whole kroner for the restore placement
        Assert.Equal(123m, restore.OccurrenceCost);
        restore.Memento.Undo();
        Assert.Equal(1000m, restore.OccurrenceCost);           // 10 × 100 × 100 %

        var development = (LcDevelopment)_project.DevelopmentSets.Children[0].Children[0];
        var rate = (LcRate)development.Children[0];
        rate.Year = 5;
        Assert.Equal(5, rate.Year);
        development.Memento.Undo();                            // rate inputs are kept by the parent
        Assert.Equal(1, rate.Year);
    }

    [Theory]
    [InlineData(500_000_000, 100_000_000)]   // clamped to the maximum amount
    [InlineData(-500_000_000, -100_000_000)] // and the minimum
    [InlineData(3.5, 3.5)]
    public void Amount_is_kept_within_its_bounds(decimal input, decimal expected)
    {
        _acquire.Amount = input;
        Assert.Equal(expected, _acquire.Amount);
    }

    [Fact]
    public void Unitprice_is_truncated_to_two_decimals_and_end_beyond_the_parent_is_cleared()
    {
        _acquire.Unitprice = 1.239m;
        Assert.Equal(1.23m, _acquire.Unitprice);

        _acquire.End = 80;                                     // the project ends at 50
        Assert.True(_acquire.EndIsInherited);
        Assert.Equal(50, _acquire.End);
    }

    private sealed class Step : LccMemento
    {
        private readonly List<string> _log;
        private readonly string _name;
        public Step(List<string> log, string name) { _log = log; _name = name; }
        public override void Core() => _log.Add(_name);
    }

    [Fact]
    public void A_batch_around_a_nested_batch_is_undone_and_redone_as_one_step()
    {
        var log = new List<string>();
        var memento = new LccMementoContainer(ProjectMementoSection.Information);
        memento.AddChange(new Step(log, "a"));
        memento.BeginBatch();
        memento.AddChange(new Step(log, "b"));
        memento.AddChange(new Step(log, "c"));
        memento.EndBatch();
        memento.AddChange(new Step(log, "d"));
        memento.BatchSince(1);

        memento.Undo();
        Assert.Equal(new[] { "d", "c", "b" }, log);
        Assert.Single(memento.Undoables);

        log.Clear();
        memento.Redo();
        Assert.Equal(new[] { "b", "c", "d" }, log);
        Assert.Empty(memento.Redoables);
    }
}
