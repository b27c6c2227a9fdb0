/*
 * Service contracts for the model: calculating an LcProject, updating one node, fetching DataSets
 * and postings by name, translating names to text, and fetching image data from results.
 */
using LcInterfaces;
using LcModel.Changes;
using System.Data;

namespace LcInterfaces {
    public interface ICalulationService
    {
        void Calculate(LcModel.LcProject project);

        void UpdateNode(INode node);
        DataSet GetDataSet(string datasetname);

        System.Collections.ObjectModel.ObservableCollection<LcModel.LcNode> GetPostings(string name);
    }

    public interface ILocalizationService
    {
        string T(string name);
    }

    public interface IImageService
    {
        DataSet? GetImage(LcModel.LcResults results, string imageName);
    }

}
