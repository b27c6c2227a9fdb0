using Bunit;
using Bunit.Rendering;
using LcComponents;
using LcModel;
using Microsoft.AspNetCore.Components.Web;
using SolvaVel.Services;
using AlvaNor.Services;
using Microsoft.Extensions.DependencyInjection;
using static AlvaNor.Tests.Alternatives.AlternativesFixture;

namespace AlvaNor.Tests.Alternatives;

public class AlternativesTests
{
    [Fact]
    public async Task Opening_an_example_shows_a_card_for_each_of_its_alternatives()
    {
        await using var ctx = NewContext();
        var project = OpenExample(ctx);

        var cut = RenderInShell(ctx, b => { b.OpenComponent<LcComponents.Alternatives>(0); b.CloseComponent(); });

        var cards = cut.FindComponents<AlternativeCard>();
        Assert.Equal(Versions(project).Count, cards.Count);
        Assert.Equal(Versions(project), cards.Select(c => c.Instance.Version));
    }

    [Fact]
    public async Task An_alternative_is_cloned_after_itself_and_deleted_after_a_confirmation()
    {
        await using var ctx = NewContext();
        var project = OpenExample(ctx);
        var first = Versions(project)[0];
        var count = Versions(project).Count;
        var cut = RenderInShell(ctx, b => { b.OpenComponent<LcComponents.Alternatives>(0); b.CloseComponent(); });

        await Click(cut, "button[data-help-field='Kopiér']", 0);

        var clone = Versions(project)[1];
        Assert.Equal(count + 1, Versions(project).Count);
        Assert.NotSame(first, clone);
        Assert.Equal(first.FlatRows.Count, clone.FlatRows.Count);
        Assert.Equal(count + 1, cut.FindComponents<AlternativeCard>().Count);

        await cut.InvokeAsync(() => cut.FindComponents<AlternativeCard>()[1].FindAll(".mud-card-actions button")[1].Click());
        await ClickOk(cut);

        await cut.WaitForAssertionAsync(() => Assert.Equal(count, Versions(project).Count));
        Assert.DoesNotContain(clone, Versions(project));
        Assert.Equal(count, cut.FindComponents<AlternativeCard>().Count);
    }

    [Fact]
    public async Task An_edit_in_a_card_is_undone_and_redone_along_with_a_clone()
    {
        await using var ctx = NewContext();
        var project = OpenExample(ctx);
        var first = Versions(project)[0];
        var cut = RenderInShell(ctx, b => { b.OpenComponent<LcComponents.Alternatives>(0); b.CloseComponent(); });
        var appState = ctx.Services.GetRequiredService<AppState>();

        first.End = 40;
        await cut.InvokeAsync(() => cut.FindComponent<LcComponents.Alternatives>().Instance.CloneVersion(first));
        await cut.InvokeAsync(appState.Undo);                  // the clone
        await cut.InvokeAsync(appState.Undo);                  // the edit

        Assert.Equal(2, Versions(project).Count);
        Assert.Equal(50, first.End);
        await cut.InvokeAsync(appState.Redo);
        Assert.Equal(40, first.End);
    }
}
