using System.Xml.Linq;
using AngleSharp.Dom;
using BaseDocumentsBundle;
using Bunit;
using LcComponents;
using LcModel;
using LcServices;
using LcServices.UserLibraries;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using MudBlazor;
using SolvaVel.Services;
using SpreadsheetIO;

namespace AlvaNor.Tests.Libraries;

/// <summary>The library, criteria, prerequisites, dashboard and systems pages, used as a user would.</summary>
public class LibrariesAndDashboardsTests
{
    /// <summary>How long a page may take to show what a click did (the pages render through MudBlazor's providers).</summary>
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);

    private static IElement Button<T>(IRenderedComponent<T> cut, string text) where T : IComponent =>
        cut.FindAll("button").First(b => b.TextContent.Trim() == text);

    private static IElement RowButton(IRenderedComponent<LibraryComponent> library, string rowLabel, string title) =>
        library.FindAll("tr.library-row").First(r => r.TextContent.Contains(rowLabel)).QuerySelector($"button[title='{title}']")!;

    private static List<string> ShownRows(IRenderedComponent<LibraryComponent> library) =>
        library.FindAll("tr.library-row").Select(r => r.QuerySelectorAll("td")[1].FirstElementChild!.TextContent.Trim()).Distinct().ToList();

    [Fact]
    public async Task Master_library_is_browsed_by_group_filtered_by_row_type_and_searched_and_a_row_goes_into_an_alternative()
    {
        await using var f = new LibraryFixture();
        var version = f.Project.Versions.Children.OfType<LcVersion>().First();
        var group = version.Groups.First(g => g.Label == "Klimaskærm");
        int before = group.FlatRows.Count;
        f.Projects.SetRouteSelection(version);
        var groups = f.Ctx.Render<GroupsComponent>();

        groups.FindAll("[data-test='insert-from-library']").First().Click();
        await groups.WaitForAssertionAsync(() => groups.FindComponent<LibraryComponent>().Find("tr.library-row"), Wait);
        var library = groups.FindComponent<LibraryComponent>();

        // Row type: supply leaves the two supply rows.
        library.Find(".mud-chip div[style='cursor:pointer']").Click();
        await f.Popovers.WaitForAssertionAsync(() => Assert.Contains(f.Popovers.FindAll(".mud-menu-item"), i => i.TextContent.Contains("supply")), Wait);
        f.Popovers.FindAll(".mud-menu-item").First(i => i.TextContent.Contains("supply")).Click();
        await library.WaitForAssertionAsync(() => Assert.Equal(["El", "Fjernvarme"], ShownRows(library).Order()), Wait);
        library.Find(".mud-chip-close-button").Click();
        await library.WaitForAssertionAsync(() => Assert.Contains("Gulv, linoleum", ShownRows(library)), Wait);

        // A group: the rows of the building envelope.
        library.FindAll("button").First(b => b.TextContent.Trim() == "Klimaskærm").Click();
        await library.WaitForAssertionAsync(() => Assert.Equal(["Tag, tagpap", "Vindue, træ/alu", "Ydervæg, tegl"], ShownRows(library).Order()), Wait);

        // A word.
        library.Find("input").Input("tagpap");
        await library.WaitForAssertionAsync(() => Assert.Equal(["Tag, tagpap"], ShownRows(library)), Wait);

        await library.InvokeAsync(() => RowButton(library, "Tag, tagpap", "Insert").Click());
        await f.Dialogs.WaitForAssertionAsync(() => Button(f.Dialogs, "Ok"), Wait);
        Button(f.Dialogs, "Ok").Click();

        await groups.WaitForAssertionAsync(() => Assert.Equal(before + 1, group.FlatRows.Count), Wait);
        Assert.Equal(2, group.FlatRows.Count(r => r.Name == "Tag, tagpap"));
    }

    [Fact]
    public async Task Amount_and_unit_price_adjusted_in_the_insert_dialog_arrive_in_the_group()
    {
        await using var f = new LibraryFixture();
        var version = f.Project.Versions.Children.OfType<LcVersion>().First();
        var group = version.Groups.First(g => g.Label == "Klimaskærm");
        f.Projects.SetRouteSelection(version);
        var groups = f.Ctx.Render<GroupsComponent>();
        groups.FindAll("[data-test='insert-from-library']").First().Click();
        await groups.WaitForAssertionAsync(() => groups.FindComponent<LibraryComponent>().Find("tr.library-row"), Wait);
        var library = groups.FindComponent<LibraryComponent>();
        await library.InvokeAsync(() => RowButton(library, "Tag, tagpap", "Insert").Click());
        await f.Dialogs.WaitForAssertionAsync(() => Button(f.Dialogs, "Ok"), Wait);

        // A click on the row edits nothing away; amount and unit price are its right-aligned fields.
        f.Dialogs.Find(".mud-dialog tbody tr").Click();
        f.Dialogs.FindAll(".mud-dialog tbody tr .alignright input")[0].Change("250");
        f.Dialogs.FindAll(".mud-dialog tbody tr .alignright input")[1].Change("500");
        Button(f.Dialogs, "Ok").Click();

        await groups.WaitForAssertionAsync(() => Assert.Equal(2, group.FlatRows.Count(r => r.Name == "Tag, tagpap")), Wait);
        var inserted = group.FlatRows.Last(r => r.Name == "Tag, tagpap");
        Assert.Equal((250m, 500m), (inserted.FirstChild.Amount, inserted.FirstChild.Unitprice));
    }

    [Fact]
    public async Task A_rows_gwp_modules_are_replaced_from_the_gwp_library()
    {
        await using var f = new LibraryFixture();
        var version = f.Project.Versions.Children.OfType<LcVersion>().First();
        var group = version.Groups.First(g => g.Label == "Klimaskærm");
        var row = group.FlatRows.First(r => r.Name == "Tag, tagpap");
        var page = f.Ctx.Render<Row>(p => p
            .Add(c => c.VersionId, ProjectRoutes.Key(version))
            .Add(c => c.GroupId, ProjectRoutes.Key(group))
            .Add(c => c.RowId, ProjectRoutes.Key(row)));

        var library = page.FindComponent<LibraryComponent>();
        library.FindAll("button").First(b => b.TextContent.Trim() == "Tage").Click();
        await library.WaitForAssertionAsync(() => Assert.NotNull(RowButton(library, "Tagpap, 2 lag", "Insert")), Wait);
        await library.InvokeAsync(() => RowButton(library, "Tagpap, 2 lag", "Insert").Click());

        // The row's modules are now the library row's (A1-3, B4, C3), held by a node naming where they came from.
        var gwpRow = f.Projects.GwpLibrary.FlatRows.First(r => r.Name == "Tagpap");
        await page.WaitForAssertionAsync(() => Assert.Equal(["A1_3", "B4", "C3"], row.Flats.OfType<LcModule>().Select(m => m.Code).Order()), Wait);
        Assert.Contains(row.FlatsUnfiltered.OfType<LcBaseNode>(), b => b.RefUUID == gwpRow.UUID.ToString());
    }

    [Fact]
    public async Task A_criterion_from_the_criteria_library_is_added_on_the_criteria_page_and_weighted()
    {
        await using var f = new LibraryFixture();
        var criteria = f.Ctx.Render<Critaria>();
        var version = f.Project.Versions.Children.OfType<LcVersion>().First();
        int before = version.Criteria.Children.Count;
        // A criterion the alternative does not have yet.
        var name = f.Projects.CriteriaLibrary.Flats.OfType<LcCriterion>().Select(c => c.Label)
            .First(l => version.Criteria.Children.All(c => c.Label != l));

        Button(criteria, "AddCriteria").Click();
        var library = criteria.FindComponent<LibraryComponent>();
        await library.InvokeAsync(() => RowButton(library, name, "Add").Click());
        // Added once only: the row now offers to drop it again.
        await library.WaitForAssertionAsync(() => Assert.NotNull(RowButton(library, name, "Remove")), Wait);
        criteria.FindAll("button").First(b => b.TextContent.StartsWith("Insert 1")).Click();

        await criteria.WaitForAssertionAsync(() => Assert.Single(version.Criteria.Children.Skip(before)), Wait);
        var added = version.Criteria.Children.Last();
        Assert.Equal(name, added.Label);
        Assert.Equal(5, added.Value);
        // The card's buttons: up, (information), down, delete.
        var card = criteria.FindAll("div.border-2").First(d => d.TextContent.Contains(name));
        var buttons = card.QuerySelectorAll("button");
        buttons[buttons.Length - 2].Click();
        await criteria.WaitForAssertionAsync(() => Assert.Equal(4, added.Value), Wait);
    }

    [Fact]
    public async Task A_criterion_the_project_holds_is_not_added_again_from_the_criteria_library()
    {
        await using var f = new LibraryFixture();
        var criteria = f.Ctx.Render<Critaria>();
        var version = f.Project.Versions.Children.OfType<LcVersion>().First();
        Assert.NotNull(version.Criteria.GetChildByName("Dagslys"));

        Button(criteria, "AddCriteria").Click();
        var library = criteria.FindComponent<LibraryComponent>();
        await library.InvokeAsync(() => RowButton(library, "Dagslys", "Add").Click());

        await criteria.WaitForAssertionAsync(() => Assert.NotNull(Button(criteria, "Insert 0 criteria")), Wait);
    }

    [Fact]
    public async Task A_user_library_is_renamed_from_its_chip()
    {
        await using var f = new LibraryFixture();
        f.Files.NextOpen = new FileBytes("Mit bibliotek.xlsx", UserLibraryWorkbook());
        var page = f.Ctx.Render<LibraryTest>(p => p.Add(c => c.librarymode, "userlibraries"));
        Button(page, "ImportLibrary").Click();
        await f.Dialogs.WaitForAssertionAsync(() => Button(f.Dialogs, "Ok").Click(), Wait);

        await page.WaitForAssertionAsync(() => page.Find("button[title='Tooltip_Rename']").Click(), Wait);
        await f.Dialogs.WaitForAssertionAsync(() => f.Dialogs.Find(".mud-dialog input").Input("Mine priser"), Wait);
        Button(f.Dialogs, "Ok").Click();
        await page.WaitForAssertionAsync(() => Assert.Equal("Mine priser", UserLibraryRules.UserLibraries(f.Project).Single().Label), Wait);
    }

    [Fact]
    public async Task A_user_library_is_imported_from_a_workbook_updated_from_it_and_exported_again()
    {
        await using var f = new LibraryFixture();
        f.Files.NextOpen = new FileBytes("Mit bibliotek.xlsx", UserLibraryWorkbook());
        var page = f.Ctx.Render<LibraryTest>(p => p.Add(c => c.librarymode, "userlibraries"));

        // First time: a new library, added; the summary lists its rows.
        Button(page, "ImportLibrary").Click();
        await f.Dialogs.WaitForAssertionAsync(() => Assert.Contains("Murværk", f.Dialogs.Markup), Wait);
        Button(f.Dialogs, "Ok").Click();
        var library = Assert.Single(UserLibraryRules.UserLibraries(f.Project));
        Assert.Equal(3, library.FlatRows.Count);
        await f.Dialogs.WaitForAssertionAsync(() => Assert.DoesNotContain("Murværk", f.Dialogs.Markup), Wait);
        await page.WaitForAssertionAsync(() => Assert.Contains("Murværk", page.Markup), Wait);

        // Second time: the library is there, so the user chooses how; Update keeps it and reports no change.
        Button(page, "ImportLibrary").Click();
        await f.Dialogs.WaitForAssertionAsync(() => f.Dialogs.FindAll("button").First(b => b.TextContent.Contains("LibraryImportUpdate")), Wait);
        f.Dialogs.FindAll("button").First(b => b.TextContent.Contains("LibraryImportUpdate")).Click();
        await f.Dialogs.WaitForAssertionAsync(() => Assert.Contains("LibraryImportNoChanges", f.Dialogs.Markup), Wait);
        Button(f.Dialogs, "Ok").Click();
        Assert.Same(library, Assert.Single(UserLibraryRules.UserLibraries(f.Project)));

        // Export: the same rows come back out of the saved workbook.
        page.Find("button[title='Export']").Click();
        await page.WaitForAssertionAsync(() => Assert.Single(f.Files.Saved), Wait);
        var saved = f.Files.Saved.Single();
        Assert.Equal("Mit bibliotek.xlsx", saved.Name);
        var reread = f.Ctx.Services.GetRequiredService<ISpreadsheetService>().Import(new MemoryStream(saved.Data), ".xlsx", null, f.Project);
        Assert.Equal(["Beton", "Gips", "Murværk"], reread!.FlatRows.Select(r => r.Name).Order());
    }

    /// <summary>A user library made in another project and exported there as a workbook.</summary>
    private static byte[] UserLibraryWorkbook()
    {
        var doc = XDocument.Parse(Documents.GetResourceAsString("Tom_LCC.lccxml"));
        doc.Root!.Element("sources")!.Add(XElement.Parse("""
            <costdatabreakdown name="Mit bibliotek" label="Mit bibliotek" uuid="5b0e6a51-54a7-4f6e-9b0e-2d8a4f1c7e11">
              <group name="Vægge">
                <row name="Murværk" code="21" units="m2" uuid="5b0e6a51-54a7-4f6e-9b0e-2d8a4f1c7e12"><acquire amount="1" unitprice="2000" lifetime="80" /></row>
                <row name="Gips" code="22" units="m2" uuid="5b0e6a51-54a7-4f6e-9b0e-2d8a4f1c7e13"><acquire amount="1" unitprice="600" lifetime="50" /></row>
                <row name="Beton" code="21" units="m2" uuid="5b0e6a51-54a7-4f6e-9b0e-2d8a4f1c7e14"><acquire amount="1" unitprice="1500" lifetime="100" /></row>
              </group>
            </costdatabreakdown>
            """));
        var other = new LcProjectService(new LcDocumentService(), new Typecodes.TypecodeService());
        Assert.Equal(LcServiceCode.Ok, other.LoadProjectFromString(doc.ToString(), ".lccxml"));
        var project = other.PrepareLoadedProject("other.lccxml");
        using var stream = new SpreadsheetService().Export(UserLibraryRules.UserLibraries(project).Single());
        using var bytes = new MemoryStream();
        stream.CopyTo(bytes);
        return bytes.ToArray();
    }

    [Fact]
    public async Task The_prerequisites_page_leads_to_development_sets_impact_scenarios_and_shadow_prices_which_are_edited()
    {
        await using var f = new LibraryFixture();
        var nav = f.Ctx.Services.GetRequiredService<NavigationManager>();
        var landing = f.Ctx.Render<Prerequisites>();
        landing.Find("button[aria-label='PriceDevelopments']").Click();
        Assert.EndsWith("/developmentsets", nav.Uri);

        await Edit<DevelopmentSets>(f, f.Project.DevelopmentSets);
        await Edit<ImpactScenarios>(f, f.Project.ImpactScenarios);
        await Edit<ShadowPriceScenarios>(f, f.Project.ShadowpriceScenarios);
    }

    /// <summary>Clones the first set on the page and renames the clone.</summary>
    private static async Task Edit<TPage>(LibraryFixture f, LcNode sets) where TPage : IComponent
    {
        int before = sets.Children.Count;
        var page = f.Ctx.Render<TPage>();
        page.FindAll(".mud-card-actions button").First(b => b.InnerHtml.Contains("M16 1H4")).Click();
        await page.WaitForAssertionAsync(() => Assert.Equal(before + 1, sets.Children.Count), Wait);
        var clone = sets.Children.Last();
        await page.WaitForAssertionAsync(() => page.FindAll("input").First(i => i.GetAttribute("value") == clone.Label && !i.HasAttribute("disabled")), Wait);
        page.FindAll("input").First(i => i.GetAttribute("value") == clone.Label && !i.HasAttribute("disabled")).Change("Mit sæt");
        await page.WaitForAssertionAsync(() => Assert.Equal("Mit sæt", clone.Label), Wait);
    }

    [Theory]
    [InlineData("compares")]
    [InlineData("alternatives")]
    public async Task Each_dashboard_shows_the_figures_of_the_open_project(string dashboard)
    {
        await using var f = new LibraryFixture();
        var overview = f.Ctx.Render<DashboardOverview>();
        Assert.Contains("Compares", overview.Markup);

        var page = f.Ctx.Render<DashboardPage>(p => p.Add(c => c.DashboardType, dashboard));
        await page.WaitForAssertionAsync(() => Assert.Contains("<svg", page.Find(".mb-6").InnerHtml), Wait);
        foreach (var version in f.Project.ActiveVersions)
        {
            Assert.Contains(Humanizer.MetricNumeralExtensions.ToMetric(Convert.ToDouble(version.Results.PostingsLcc.NetPresentValue), decimals: 1), page.Markup);
        }
    }

    [Fact]
    public async Task The_maintenance_dashboard_shows_a_sheet_for_an_alternative_with_a_maintenance_plan()
    {
        await using var f = new LibraryFixture();
        var version = f.Project.Versions.Children.OfType<LcVersion>().First();
        var office = f.Project.MaintenancePrerequisites.Children.First();
        // What the alternative's "Brug vedligeholdsplan" switch chooses: the first shipped building type.
        version.MaintenanceCalculationType = office.Name;

        var page = f.Ctx.Render<DashboardPage>(p => p.Add(c => c.DashboardType, "maintenance"));
        await page.WaitForAssertionAsync(() => Assert.Contains("<svg", Assert.Single(page.FindAll(".mb-6")).InnerHtml), Wait);
        Assert.Contains(version.Label, page.Markup);
        Assert.Contains(office.Label, page.Markup);
    }

    [Fact]
    public async Task A_maintenance_prerequisite_is_edited_on_its_card()
    {
        await using var f = new LibraryFixture();
        var types = f.Project.MaintenancePrerequisites.Children;
        var page = f.Ctx.Render<MaintenancePrerequisites>();
        Assert.Equal(types.Count, page.FindAll(".mud-card").Count);

        // The first card: its name, then the low, middle and high price per m².
        var inputs = page.FindAll(".mud-card").First().QuerySelectorAll("input");
        Assert.Equal("200", inputs[3].GetAttribute("value"));
        inputs[3].Input("210");
        await page.WaitForAssertionAsync(() => Assert.Equal(210m, types[0].Children[2].Unitprice), Wait);
    }

    [Fact]
    public async Task The_systems_page_lists_the_projects_systems()
    {
        await using var f = new LibraryFixture();
        var page = f.Ctx.Render<Systems>();
        Assert.All(f.Project.Systems.Children, s => Assert.Contains(s.Label, page.Markup));
    }

    [Fact]
    public async Task The_dashboard_texts_are_written_in_the_svg_namespace()
    {
        await using var f = new LibraryFixture();
        var page = f.Ctx.Render<DashboardPage>(p => p.Add(c => c.DashboardType, "alternatives"));
        await page.WaitForAssertionAsync(() => Assert.Contains("<svg", page.Find(".mb-6").InnerHtml), Wait);

        var svg = XDocument.Parse(page.FindComponents<SvgWithToolbar>().First().Instance.Svg);
        Assert.DoesNotContain(svg.Root!.Descendants(), e => e.Name.Namespace == XNamespace.None);
    }

    [Fact]
    public async Task The_criteria_page_opens_for_a_project_without_alternatives()
    {
        await using var f = new LibraryFixture();
        foreach (var v in f.Project.Versions.Children.ToList()) f.Project.Versions.DeleteChild(v, true);
        var criteria = f.Ctx.Render<Critaria>();
        Assert.Empty(criteria.FindAll("div.border-2"));
    }
}
