using AlvaNor.Tests.WebStart;
using Bunit;
using LcComponents;
using LcModel;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.JSInterop;
using SolvaVel.Services;
using SpreadsheetIO;
using static AlvaNor.Tests.Alternatives.AlternativesFixture;

namespace AlvaNor.Tests.Alternatives;

/// <summary>The alternative page's import button, with the browser's file picker in memory (<see cref="FakeBrowser"/>).</summary>
public class ImportSpreadsheetTests
{
    private static List<LcRow> Rows(LcVersion version) => version.Groups.SelectMany(g => g.Children.OfType<LcRow>()).ToList();

    [Fact]
    public async Task A_native_workbook_picked_through_the_import_button_lands_in_the_alternative()
    {
        var browser = new FakeBrowser();
        await using var ctx = NewContext();
        ctx.Services.AddSingleton<IJSRuntime>(browser);
        var versions = Versions(OpenExample(ctx));
        var target = versions[0];
        var source = Rows(versions[1]);
        var before = Rows(target).Count;
        using (var exported = new SpreadsheetService().Export(versions[1]))
        using (var copy = new MemoryStream())
        {
            exported.CopyTo(copy);
            browser.Picks.Enqueue(("Alternativ.xlsx", copy.ToArray()));
        }
        var cut = RenderInShell(ctx, b =>
        {
            b.OpenComponent<Alternative>(0);
            b.AddComponentParameter(1, nameof(Alternative.VersionId), ProjectRoutes.Key(target));
            b.CloseComponent();
        });

        await Click(cut, "button[data-test='import-spreadsheet']");

        await cut.WaitForAssertionAsync(() => Assert.Equal(before + source.Count, Rows(target).Count));
        Assert.Empty(browser.Picks);
        Assert.All(source, r => Assert.Contains(Rows(target).Skip(before), i => i.Label == r.Label));
    }
}
