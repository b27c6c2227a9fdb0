using System.IO;
using System.Linq;
using System.Xml.Serialization;
using LcModel;

namespace AlvaNor.Tests.LcModelTests;

/// <summary>A small .lccxml project: one development set, one version with a group and an acquire/maintain/restore row.</summary>
internal static class TestProject
{
    public const string Xml = """
        <?xml version="1.0" encoding="utf-8"?>
        <project name="Test" label="Testprojekt" generator="4.1.0" end="50" developmentset="standard">
          <systems>
            <system name="codes" />
          </systems>
          <developmentsets>
            <developmentset name="standard">
              <development name="discountrate"><rate year="1" value="3" /></development>
              <development name="inflationgeneral"><rate year="1" value="0" /></development>
            </developmentset>
          </developmentsets>
          <versions>
            <version name="v1" label="Alternativ 1" grossfloorarea="100">
              <group name="g1" label="Gruppe">
                <row name="r1" label="Tag">
                  <acquire name="a" amount="10" unitprice="100" lifetime="30" maintenance="1">
                    <maintain name="m" maintenanceinterval="5" />
                    <restore name="re" restore="100" />
                  </acquire>
                </row>
                <row name="r2" label="Rengøring">
                  <cleaning name="c" amount="50" unitprice="2" frequency="4" />
                </row>
              </group>
            </version>
          </versions>
        </project>
        """;

    public static XmlSerializer Serializer { get; } = new(typeof(LcProject));

    public static LcProject Load(string xml = Xml)
    {
        using var reader = new StringReader(xml);
        return (LcProject)Serializer.Deserialize(reader)!;
    }

    public static string Save(LcProject project)
    {
        using var writer = new StringWriter();
        Serializer.Serialize(writer, project);
        return writer.ToString();
    }

    public static LcVersion Version(LcProject p) => (LcVersion)p.Versions.Children[0];
    public static LcRow Row(LcProject p, string name) => (LcRow)Version(p).FlatRows.First(r => r.Name == name);
}
