using System.Xml.Linq;
using BaseDocumentsBundle;

namespace AlvaNor.Tests.BaseDocuments;

public class DocumentsTests
{
    [Fact]
    public void GetResourceAsString_returns_an_embedded_document_by_name()
    {
        var text = Documents.GetResourceAsString("master_DK.lccxml");

        Assert.NotNull(text);
        Assert.Equal("project", XDocument.Parse(text).Root!.Name.LocalName);
        Assert.Null(Documents.GetResourceAsString("absent.lccxml"));
    }

    [Fact]
    public void Every_template_in_the_catalogue_is_a_bundled_project()
    {
        var catalogue = XDocument.Parse(Documents.GetResourceAsString("Templates.xml"));
        var bundled = Documents.GetProjectTemplateNames();

        var named = catalogue.Descendants("node").Select(n => n.Attribute("name")!.Value).ToList();

        Assert.Contains(catalogue.Descendants("group"), g => g.Attribute("label")?.Value == "Tomme skabeloner" && g.Elements("node").Any());
        Assert.All(named, name => Assert.Contains(name, bundled));
    }
}
