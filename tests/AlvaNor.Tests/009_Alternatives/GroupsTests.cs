using Bunit;
using Bunit.Rendering;
using LcComponents;
using LcModel;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using SolvaVel.Services;
using static AlvaNor.Tests.Alternatives.AlternativesFixture;

namespace AlvaNor.Tests.Alternatives;

public class GroupsTests
{
    private static IRenderedComponent<ContainerFragment> RenderAlternative(Bunit.BunitContext ctx, LcVersion version)
        => RenderInShell(ctx, b =>
        {
            b.OpenComponent<Alternative>(0);
            b.AddComponentParameter(1, nameof(Alternative.VersionId), ProjectRoutes.Key(version));
            b.CloseComponent();
        });

    [Fact]
    public async Task A_group_and_a_row_are_added_and_the_rows_amount_and_unit_price_move_the_net_present_value()
    {
        await using var ctx = NewContext();
        var version = Versions(OpenExample(ctx))[0];
        var before = version.Groups.ToList();
        var cut = RenderAlternative(ctx, version);

        await Click(cut, "button[data-test='add-groups']");
        await cut.InvokeAsync(() => cut.FindComponents<WizardPage>()[1].Find("button").ClickAsync(new MouseEventArgs()));
        var group = version.Groups.First(g => !before.Any(b => ReferenceEquals(b, g)));
        var index = version.Groups.ToList().IndexOf(group);
        await cut.WaitForAssertionAsync(() => Assert.True(cut.FindAll("button[data-test='new-row']").Count > index));

        await Click(cut, "button[data-test='new-row']", index);
        await ClickOk(cut);
        await cut.WaitForAssertionAsync(() => Assert.Single(group.Children.OfType<LcRow>()));
        var row = group.Children.OfType<LcRow>().Single();
        var npvBefore = TickerNpv(cut);

        await Change(cut, "input[data-test='amount']", "12");
        await Change(cut, "input[data-test='unitprice']", "2500");

        Assert.Equal(12m, row.FirstChild.Amount);
        Assert.Equal(2500m, row.FirstChild.Unitprice);
        await cut.WaitForAssertionAsync(() => Assert.NotEqual(npvBefore, TickerNpv(cut)));
    }
}
