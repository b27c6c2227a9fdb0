using System.Linq;
using System.Xml.Linq;
using BaseDocumentsBundle;
using LcModel;
using LcServices;
using LcServices.UserLibraries;
using SolvaVel.Services;
using SpreadsheetIO;
using XmlUtilities;

namespace AlvaNor.Tests.LcServicesTests;

/// <summary>LcFactoryService on a loaded example, and the user-library comparison.</summary>
public class FactoryAndLibraryTests
{
    private static LcVersion FirstVersion(LcProject project) => project.Versions.Children.OfType<LcVersion>().First();

    private static LcNode LibraryRow(LcNode library, string name) => library.FlatRows.First(r => r.Name == name);

    [Fact]
    public void The_factory_adds_a_library_row_to_an_alternative_and_replaces_its_gwp_modules_from_the_gwp_library()
    {
        var service = ProjectServiceTests.NewService();
        var project = ProjectServiceTests.Open(service, "Eksempel_kontorhus.lccxml");
        var version = FirstVersion(project);
        var group = version.Children.OfType<LcGroup>().First();
        var template = LibraryRow(project.CostDataBreakdowns.Children.First(c => c.Name == "bygningsdele"), "Tag, tagpap");
        var factory = new LcFactoryService();

        factory.AddFromTemplates(group, [template]);
        var added = group.Children.Last();
        Assert.Equal("Tag, tagpap", added.Name);
        Assert.NotSame(template, added);
        Assert.Empty(added.Flats.OfType<LcModule>());

        var gwpRow = LibraryRow(service.GwpLibrary, "Tagpap");
        factory.ReplaceGwpModules(gwpRow, added);

        // A modules land under the acquisition, B4/C3 under the restoration (by module code).
        var acquire = added.Flats.OfType<LcAcquire>().Single();
        var restore = added.Flats.OfType<LcRestore>().Single();
        Assert.Equal(["A1_3"], acquire.Flats.OfType<LcModule>().Where(m => m.GetAncestorByCostType("restore") is null).Select(m => m.Code));
        Assert.Equal(["B4", "C3"], restore.Flats.OfType<LcModule>().Select(m => m.Code).Order());
        var a13 = acquire.Flats.OfType<LcModule>().Single(m => m.Code == "A1_3");
        Assert.Equal(9.5m, a13.GWP);
        // The copy is held by a base node that names the library row it came from.
        var holder = Assert.IsType<LcBaseNode>(a13.Parent);
        Assert.Equal(gwpRow.UUID.ToString(), holder.RefUUID);
        Assert.Equal("Tagpap - (" + service.GwpLibrary.Label + ")", holder.Name);

        // Replacing again swaps the modules rather than adding a second set.
        factory.ReplaceGwpModules(gwpRow, added);
        Assert.Equal(3, added.Flats.OfType<LcModule>().Count());
    }

    [Fact]
    public void Gwp_modules_given_per_MWh_are_scaled_onto_a_row_counted_in_kWh()
    {
        var service = ProjectServiceTests.NewService();
        var project = ProjectServiceTests.Open(service, "Eksempel_kontorhus.lccxml");
        var row = FirstVersion(project).FlatRows.First(r => r.Name == "El");

        new LcFactoryService().ReplaceGwpModules(LibraryRow(service.GwpLibrary, "El"), row);

        var module = row.Flats.OfType<LcModule>().Single();
        Assert.IsType<LcSupply>(module.GetAncestorByCostType("supply"));
        Assert.Equal("B6", module.Code);
        Assert.Equal(0.122m, module.GWP);
    }

    [Fact]
    public void A_cloned_alternative_calculates_as_its_original()
    {
        var project = ProjectServiceTests.Open(ProjectServiceTests.NewService(), "Eksempel_kontorhus.lccxml");
        project.RecalcScheduler = null;                        // the clone is calculated as it is added
        var version = FirstVersion(project);

        var clone = new LcFactoryService().AddCloneToParent(version, project.Versions, 1);

        Assert.Equal(version.Results.PostingsLcc!.NetPresentValue, clone.Results.PostingsLcc!.NetPresentValue);
    }

    private const string UserLibrary = """
        <costdatabreakdown name="Mit bibliotek" label="Mit bibliotek" uuid="5b0e6a51-54a7-4f6e-9b0e-2d8a4f1c7e01">
          <group name="Vægge">
            <row name="Murværk" code="21" units="m2" uuid="5b0e6a51-54a7-4f6e-9b0e-2d8a4f1c7e02">
              <acquire amount="1" unitprice="2000" lifetime="80" />
            </row>
            <row name="Gips" code="22" units="m2" uuid="5b0e6a51-54a7-4f6e-9b0e-2d8a4f1c7e03">
              <acquire amount="1" unitprice="600" lifetime="50" />
            </row>
            <row name="Beton" code="21" units="m2" uuid="5b0e6a51-54a7-4f6e-9b0e-2d8a4f1c7e04">
              <acquire amount="1" unitprice="1500" lifetime="100" />
            </row>
          </group>
        </costdatabreakdown>
        """;

    [Fact]
    public void A_user_library_import_compared_with_the_existing_one_reports_added_changed_and_removed_rows()
    {
        // The project holds the user library; the import keeps Murværk, changes Gips's price
        // (and loses its uuid, so it pairs by code|name|variant), drops Beton and brings Træ.
        var doc = XDocument.Parse(Documents.GetResourceAsString("Tom_LCC.lccxml"));
        doc.Root!.Element("sources")!.Add(XElement.Parse(UserLibrary));
        var service = ProjectServiceTests.NewService();
        Assert.Equal(LcServiceCode.Ok, service.LoadProjectFromString(doc.ToString(), ".lccxml"));
        var project = service.PrepareLoadedProject("user.lccxml");
        var existing = project.CostDataBreakdowns.Children.Single(UserLibraryRules.IsUserLibrary);

        var import = XElement.Parse(UserLibrary);
        var rows = import.Descendants("row").ToList();
        rows[1].Attribute("uuid")!.Remove();
        rows[1].Element("acquire")!.SetAttributeValue("unitprice", "650");
        rows[2].Remove();
        rows[0].Parent!.Add(XElement.Parse("""<row name="Træ" code="21" units="m2"><acquire amount="1" unitprice="1200" lifetime="40" /></row>"""));
        var imported = XmlUtils.LoadObjectFromXmlString<LcCostdataBreakdown>(import.ToString(), "costdatabreakdown")!;

        var partition = UserLibraryDiff.Partition(project, imported);
        Assert.Same(existing, partition.ExistingUserLibrary);
        Assert.Null(partition.LockedClash);

        var summary = UserLibraryDiff.Compare(existing, imported);

        Assert.Equal(LibraryImportOutcome.Replaced, summary.Outcome);
        Assert.Equal(["Træ"], summary.AddedRows.Select(r => r.Label));
                var change = Assert.Single(summary.UpdatedRows);
        Assert.Equal("Gips", change.Row.Label);
        Assert.Equal(["UnitPrice"], change.ChangedFields);
        Assert.Equal(["Beton"], summary.RemovedRows.Select(r => r.Label));
        Assert.Equal(1, summary.UnchangedRows);
    }

    [Fact]
    public async Task An_unchanged_user_library_exported_and_imported_again_with_update_reports_no_change_and_keeps_its_amounts()
    {
        var doc = XDocument.Parse(Documents.GetResourceAsString("Tom_LCC.lccxml"));
        doc.Root!.Element("sources")!.Add(XElement.Parse(UserLibrary));
        var service = ProjectServiceTests.NewService();
        Assert.Equal(LcServiceCode.Ok, service.LoadProjectFromString(doc.ToString(), ".lccxml"));
        var library = service.PrepareLoadedProject("user.lccxml").CostDataBreakdowns.Children.Single(UserLibraryRules.IsUserLibrary);
        var files = new Shared.TestFiles();
        var libraries = new UserLibraryService(service, new SpreadsheetService(), files);

        await libraries.ExportAsync(library);
        var summary = libraries.Commit(libraries.Parse(files.Saved.Single().Data, files.Saved.Single().Name), LibraryImportMode.Update);

        Assert.Empty(summary.UpdatedRows);
        Assert.Equal(3, summary.UnchangedRows);
        Assert.All(library.FlatRows, row => Assert.Equal(1m, row.GetDecendantOfType<LcAcquire>()!.Amount));
    }

    [Fact]
    public void An_import_sharing_a_uuid_with_a_system_library_is_a_locked_clash()
    {
        var service = ProjectServiceTests.NewService();
        var project = ProjectServiceTests.Open(service, "Tom_LCC.lccxml");
        var master = project.CostDataBreakdowns.Children.First(c => c.Name == "bygningsdele");
        // A renamed copy of the locked plan under a new library uuid: its rows keep their uuids.
        var copy = XDocument.Parse(Documents.GetResourceAsString("Master_dk.lccxml")).Descendants("accountplan").First(e => (string?)e.Attribute("name") == "bygningsdele");
        copy.SetAttributeValue("uuid", Guid.NewGuid().ToString());
        copy.SetAttributeValue("locked", null);
        copy.SetAttributeValue("name", "Min kopi");
        var imported = XmlUtils.LoadObjectFromXmlString<LcAccountplan>(copy.ToString(), "accountplan")!;

        var partition = UserLibraryDiff.Partition(project, imported);

        Assert.Same(master, partition.LockedClash);
        Assert.False(partition.IsNew);
    }
}
