using System.Xml.Linq;
using LcElementReplacer;

namespace AlvaNor.Tests.ElementReplacement;

public class ElementReplacerTests
{
    private static readonly XDocument Bank = XDocument.Parse("""
        <project>
          <systems>
            <system name="SfB" uuid="3f2504e0-4f89-11d3-9a0c-0305e82c3301"><code name="(21)" /></system>
            <system name="Loop"><reference type="system" name="Loop" /></system>
          </systems>
        </project>
        """);

    [Fact]
    public void ResolveInserts_grafts_bank_element_and_reports_unresolved()
    {
        var xml = """<project><systems><insert type="system" name="SfB" /><insert type="system" name="Missing" /></systems></project>""";

        var result = XDocument.Parse(ElementReplacer.ResolveInserts(xml, Bank, out var unresolved)!);

        var grafted = Assert.Single(result.Descendants("system"));
        Assert.Equal("SfB", grafted.Attribute("name")!.Value);
        Assert.Equal("(21)", grafted.Element("code")!.Attribute("name")!.Value);
        Assert.Equal("""<insert type="system" name="Missing" />""", Assert.Single(unresolved));
        Assert.Single(result.Descendants("insert"));
    }

    [Fact]
    public void Reference_resolves_by_uuid_before_name()
    {
        var xml = """<project><reference type="system" name="Renamed" uuid="3f2504e0-4f89-11d3-9a0c-0305e82c3301" /></project>""";

        var result = XDocument.Parse(ElementReplacer.ResolveInserts(xml, Bank, out var unresolved)!);

        Assert.Empty(unresolved);
        Assert.Equal("SfB", result.Root!.Element("system")!.Attribute("name")!.Value);
    }

    [Fact]
    public void Self_referencing_bank_entry_is_reported_not_expanded_forever()
    {
        var xml = """<project><insert type="system" name="Loop" /></project>""";

        var result = XDocument.Parse(ElementReplacer.ResolveInserts(xml, Bank, out var unresolved)!);

        Assert.Single(result.Descendants("system"));
        Assert.Equal("""<reference type="system" name="Loop" />""", Assert.Single(unresolved));
    }

    [Fact]
    public void Placeholders_in_a_referenceset_are_left_alone()
    {
        var xml = """<project><referenceset><insert type="system" name="SfB" /></referenceset></project>""";

        var result = XDocument.Parse(ElementReplacer.ResolveInserts(xml, Bank, out var unresolved)!);

        Assert.Empty(unresolved);
        Assert.Empty(result.Descendants("system"));
    }
}
