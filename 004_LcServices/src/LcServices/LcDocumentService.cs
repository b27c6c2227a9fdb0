/*
 * Returns a named document from the Documents resource bundle as a string.
 */
using BaseDocumentsBundle;
using LcInterfaces;

namespace LcServices;

public class LcDocumentService : ILcDocumentService
{
    public string? GetDocumentAsString(string name)
    {
        return Documents.GetResourceAsString(name);
    }
}
