/*
 * Declares how a project is loaded from a file, a bundle or an XML string, how it is unloaded, and
 * read access to the loaded project and the last error text.
 */
namespace LcServices {
    public interface ILcProjectService {

        public LcServiceCode LoadProjectFromFile(string projectFileName); 
        public LcServiceCode LoadProjectFromBundle(string projectFileName);
        public LcServiceCode UnloadProject();

        public LcServiceCode LoadProjectFromString(string xml, string extention);
        public LcModel.LcProject Project { get; }

        public string LastError { get; }
    }
}
