using Bunit;
using LcComponents;
using LcModel;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;
using SolvaVel.Resources.ResourceFiles;
using SolvaVel.Services;
using static AlvaNor.Tests.Alternatives.AlternativesFixture;

namespace AlvaNor.Tests.Alternatives;

/// <summary>The row page (ProjectRoutes.Row) and its cost cards.</summary>
public class RowPageTests
{
    [Fact]
    public async Task The_maintenance_card_of_a_row_edits_the_interval_and_the_net_present_value_follows()
    {
        await using var ctx = NewContext();
        var version = Versions(OpenExample(ctx))[0];
        var (group, row, maintain) = version.Groups
            .SelectMany(g => g.Children.OfType<LcRow>().Select(r => (Group: g, Row: r)))
            .SelectMany(x => x.Row.Flats.OfType<LcMaintain>().Select(m => (x.Group, x.Row, Maintain: m)))
            .First(x => !x.Maintain.Exclude && x.Maintain.Interval > 1 && string.IsNullOrEmpty(x.Maintain.MaintenanceCalculationType));
        var cut = RenderInShell(ctx, b =>
        {
            b.OpenComponent<Row>(0);
            b.AddComponentParameter(1, nameof(Row.VersionId), ProjectRoutes.Key(version));
            b.AddComponentParameter(2, nameof(Row.GroupId), ProjectRoutes.Key(group));
            b.AddComponentParameter(3, nameof(Row.RowId), ProjectRoutes.Key(row));
            b.CloseComponent();
        });
        var npvBefore = version.Results.PostingsLcc.NetPresentValue;
        var interval = maintain.Interval!.Value - 1;
        var label = ctx.Services.GetRequiredService<IStringLocalizer<AppResources>>()["IntervalInYears"].Value;

        await cut.WaitForAssertionAsync(() => Assert.Contains(cut.FindComponents<RowCardMaintain>(), c => ReferenceEquals(c.Instance.Node, maintain)));
        AngleSharp.Dom.IElement Input() => cut.FindComponents<RowCardMaintain>().First(c => ReferenceEquals(c.Instance.Node, maintain))
            .FindComponents<LccNumericField<int?>>().First(f => f.Instance.Label == label).Find("input");
        await cut.InvokeAsync(() => Input().Change(interval.ToString()));

        Assert.Equal(interval, maintain.Interval);
        await cut.WaitForAssertionAsync(() => Assert.NotEqual(npvBefore, version.Results.PostingsLcc.NetPresentValue));
    }
}
