/*
 * Declares a service that returns the contents of a named document as a string.
 */
namespace LcServices {
    public interface ILcDocumentService {
        public string GetDocumentAsString(string name);

    }
}
