/*
 * Table subsection whose children are the calculation service's postings for its Name rather than
 * stored nodes, so they are never serialized and assigning them has no effect. DataSet returns
 * null while postings exist or any version lacks totals. Calculation updates re-announce both
 * DataSet and Children.
 */
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Xml.Serialization;

namespace LcModel
{
public class LcReportTableSubSection : LcReportSubSection
{
public LcReportTableSubSection()
{
}

        public override DataSet? DataSet
        {
            get
            {
                if (Project == null)
                    return null;

                // A non-empty postings list makes this subsection supply no data set.
                if (Children.Any())
                    return null;

                foreach (LcNode n in Project.Versions.Children)
                    if (n.Totals == null)
                        return null;
                _datasetIsDirty = false;   // dirty is in a sense already clean
                return Project.CalulationService.GetDataSet(Name);

            }
        }

        [XmlIgnore]
        public override ObservableCollection<LcNode> Children
        {
            get { 
                if (Project == null)
                    return null;
                return Project.CalulationService?.GetPostings(Name);

            }
            set { }
        }

        public override bool ShouldSerializeChildren()
        {
            return false;
        }

        /// <summary>
        /// Doesn't call the base override, so the dirty flag is not set here; only the two change
        /// notices are raised.
        /// </summary>
        public override void CalculationWasUpdated()
        {
            RaisePropertyChanged("DataSet");
            RaisePropertyChanged("Children");
        }

}
}
