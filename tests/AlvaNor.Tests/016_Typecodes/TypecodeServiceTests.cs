using System.Xml.Linq;
using Typecodes;

namespace AlvaNor.Tests.TypeCodes;

public class TypecodeServiceTests
{
    private static readonly TypecodeService Service = new();

    private static Dictionary<string, string> Facets(string xml, int index = 0)
        => XDocument.Parse(xml).Descendants("attributes").ElementAt(index).Elements("facet")
            .ToDictionary(f => f.Attribute("name")!.Value, f => f.Attribute("code")!.Value);

    [Fact]
    public void AddTypeCodesToAttributesAsFacets_adds_the_mapped_facets()
    {
        var xml = """<project><row><attributes><facet name="SfB" code="(21)" /></attributes></row></project>""";

        var facets = Facets(Service.AddTypeCodesToAttributesAsFacets(xml));

        Assert.Equal("21", facets["BOSSINF"]);
        Assert.Equal("b.ydv", facets["Forvaltningsklassifikation"]);
        Assert.Equal("21.1", facets["BIMTypeCode"]);
        Assert.Equal("Klimaskærm", facets["Vedligehold"]);
    }

    [Fact]
    public void Existing_facets_are_kept_and_an_unmapped_code_gets_an_incomplete_BIMTypeCode()
    {
        var xml = """
            <project>
              <row><attributes><facet name="SfB" code="(27)" /><facet name="BOSSINF" code="egen" /><facet name="Forvaltningsklassifikation" code="a" /><facet name="Forvaltningsklassifikation" code="b" /></attributes></row>
              <row><attributes><facet name="SfB" code="(99).1" /></attributes></row>
            </project>
            """;

        var result = Service.AddTypeCodesToAttributesAsFacets(xml);

        var kept = Facets(result);
        Assert.Equal("egen", kept["BOSSINF"]);
        Assert.Equal("a", kept["Forvaltningsklassifikation"]);
        Assert.Equal("(99)1?", Facets(result, 1)["BIMTypeCode"]);
    }

    [Fact]
    public void FixLcc3SfBCodes_strips_the_unit_position()
    {
        var xml = """<project><attributes><facet name="SfB" code="2.(21)" /></attributes></project>""";

        Assert.Equal("(21)", Facets(Service.FixLcc3SfBCodes(xml))["SfB"]);
    }
}
