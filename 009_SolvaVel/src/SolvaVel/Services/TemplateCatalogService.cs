using System.Xml.Linq;
using LcModel;
using LcServices;

namespace SolvaVel.Services;

/// <summary>
/// The bundled template catalog library (template-catalog-library.md:1-19, Templates.xml): an XML
/// catalog of named template families grouping protected baseline LCC snapshots - opening a family opens the
/// same code/ExampleProjectFileName snapshot the example catalog does. Read-only.
/// </summary>
public sealed class TemplateCatalogService
{
    private readonly ILcDocumentService documents;
    private readonly ILcFileHandlingService files;
    private XDocument? catalog;

    public TemplateCatalogService(ILcDocumentService documents,
        ILcFileHandlingService files)
    {
        this.documents = documents;
        this.files = files;
    }

    /// <summary>
    /// Yields nothing when the catalog has no root element.
    /// </summary>
    public IEnumerable<XElement> Groups => Catalog.Root?.Elements("group") ?? [];

    private XDocument Catalog
    {
        get
        {
            // Parsed once on first use and then cached for the life of the service.
            if (catalog is not null)
            {
                return catalog;
            }
            using var reader = new StringReader(documents.GetDocumentAsString("Templates.xml"));
            return catalog = XDocument.Load(reader);
        }
    }

    public Task<LcProject?> OpenAsync(string name)
    {
        if (string.IsNullOrEmpty(name))
        {
            return Task.FromResult<LcProject?>(null);
        }
        // Only the last path segment is used, for both the code and the name. For example,
        // "family/abc" opens the example "abc", and a name with no '/' is used whole.
        var code = name.Split('/').Last();
        return files.OpenExampleAsync(new ExampleInfo(code, code));
    }
}
