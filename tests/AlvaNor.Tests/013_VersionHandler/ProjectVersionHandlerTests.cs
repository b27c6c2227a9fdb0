using System.Xml.Linq;
using DraneTec;

namespace AlvaNor.Tests.VersionHandling;

public class ProjectVersionHandlerTests
{
    // Each generator version / extension pair selects another chain of XSLT steps (2.1→3.2 for .xml,
    // 3.0→3.2 below 3.3, none from 3.3 on); UpgradeToNewest then runs the 3.6–4.1 steps on every load.
    [Theory]
    [InlineData("4.1.0", ".lccxml")]
    [InlineData("3.2.0", ".lccxml")]
    [InlineData("LCCbyg.3.8.0.5", ".lccxml")]
    [InlineData("2.1", ".xml")]
    public void UpgradeProjectXml_runs_the_chain_and_keeps_the_content(string generator, string extension)
    {
        var xml = $"""<project generator="{generator}" name="Skole"><versions><version name="Alternativ 1"><rows><row name="Tag" /></rows></version></versions></project>""";

        var upgraded = ProjectVersionHandler.UpgradeProjectXml(xml, extension);

        Assert.NotNull(upgraded);
        Assert.True(XNode.DeepEquals(XDocument.Parse(xml), XDocument.Parse(upgraded)));
    }
}
