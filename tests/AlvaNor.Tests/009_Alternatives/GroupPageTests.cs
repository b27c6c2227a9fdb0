using Bunit;
using Bunit.Rendering;
using LcComponents;
using LcModel;
using Microsoft.AspNetCore.Components;
using MudBlazor;
using SolvaVel.Services;
using SpreadsheetIO.Import;
using static AlvaNor.Tests.Alternatives.AlternativesFixture;

namespace AlvaNor.Tests.Alternatives;

/// <summary>The group page (ProjectRoutes.Group) of the example's first group.</summary>
public class GroupPageTests
{
    private static (IRenderedComponent<ContainerFragment> Cut, LcNode Group) RenderFirstGroup(Bunit.BunitContext ctx)
    {
        var version = Versions(OpenExample(ctx))[0];
        var group = version.Groups.First(g => g.Children.OfType<LcRow>().Count() >= 2);
        var cut = RenderInShell(ctx, b =>
        {
            b.OpenComponent<Group>(0);
            b.AddComponentParameter(1, nameof(Group.VersionId), ProjectRoutes.Key(version));
            b.AddComponentParameter(2, nameof(Group.GroupId), ProjectRoutes.Key(group));
            b.CloseComponent();
        });
        return (cut, group);
    }

    private static List<string> RowLabels(LcNode group) => group.Children.OfType<LcRow>().Select(r => r.Label).ToList();

    [Fact]
    public async Task Pasted_rows_are_inserted_with_a_column_remapped_by_hand()
    {
        await using var ctx = NewContext();
        var (cut, group) = RenderFirstGroup(ctx);
        var count = RowLabels(group).Count;

        await Click(cut, "button[data-test='paste-rows']");
        await cut.WaitForAssertionAsync(() => Assert.NotEmpty(cut.FindAll(".mud-dialog textarea")));
        await Change(cut, ".mud-dialog textarea", "Navn\tAntal\tBemærkning\nFacadevindue\t4\t2500\nHoveddør\t2\t8000\n");
        await cut.WaitForAssertionAsync(() => Assert.Equal(3, cut.FindComponents<ImportColumnHeader>().Count));

        // The third column is mapped to the unit price by hand.
        var select = cut.FindComponents<ImportColumnHeader>()[2].FindComponent<MudSelect<ImportTarget>>();
        await cut.InvokeAsync(() => select.Instance.ValueChanged.InvokeAsync(ImportTarget.UnitPrice));
        await cut.InvokeAsync(() => cut.FindAll(".mud-dialog button").Last(b => b.TextContent.Contains("InsertRows")).Click());
        await ClickOk(cut);

        await cut.WaitForAssertionAsync(() => Assert.Equal(count + 2, RowLabels(group).Count));
        var window = group.Children.OfType<LcRow>().Single(r => r.Label == "Facadevindue");
        Assert.Equal(4m, window.FirstChild.Amount);
        Assert.Equal(2500m, window.FirstChild.Unitprice);
        Assert.Equal(8000m, group.Children.OfType<LcRow>().Single(r => r.Label == "Hoveddør").FirstChild.Unitprice);
    }

    [Fact]
    public async Task Rows_are_reordered_alphabetically_through_the_order_dialog()
    {
        await using var ctx = NewContext();
        var (cut, group) = RenderFirstGroup(ctx);
        var sorted = RowLabels(group).OrderBy(l => l).ToList();
        Assert.NotEqual(sorted, RowLabels(group));

        await Click(cut, "button[data-test='order-rows']");
        await cut.WaitForAssertionAsync(() => Assert.Contains(cut.FindAll(".mud-dialog .mud-chip"), c => c.TextContent.Contains("Alphabetically")));
        await cut.InvokeAsync(() => cut.FindAll(".mud-dialog .mud-chip").First(c => c.TextContent.Contains("Alphabetically")).Click());
        await ClickOk(cut);

        await cut.WaitForAssertionAsync(() => Assert.Equal(sorted, RowLabels(group)));
    }
}
