/*
 * Base report subsection that tracks whether its data set is stale and reads it from the project's
 * calculation service, raising DataSet and Information change notices as calculations change.
 * InitMe and CalculationWasUpdated mark the data set dirty. InitMe then resumes calculation, which
 * notifies listeners. Reading DataSet clears the flag once a set is fetched.
 */
using System.Data;
using System.Linq;
using System.Xml.Serialization;

namespace LcModel
{
    public class LcReportSubSection : LcNode
    {
        /// <summary>
        /// Cleared only when DataSet gets as far as fetching a set; while it is set,
        /// ResumeCalculation raises a DataSet change notice in addition to the Information one.
        /// </summary>
        [XmlIgnore]
        public bool _datasetIsDirty;

        public override void InitMe()
        {
            _datasetIsDirty = true;
            ResumeCalculation(true);
        }

        internal override void CopyMyVals(LcNode c)
        {
            base.CopyMyVals(c);
            c._locked = _locked;
        }

        public LcReportSubSection()
        {
            _labeldoesnotinheritname = true;
        }

        /// <summary>
        /// No-op override, so subsections add nothing to the destination values.
        /// </summary>
        public override void SummCalculatations(LcResultValues destination) { }

        /// <summary>
        /// Doesn't call the base implementation; it only marks the data set stale and notifies
        /// DataSet and Information listeners.
        /// </summary>
        public override void CalculationWasUpdated()
        {
            _datasetIsDirty = true;
            RaisePropertyChanged("DataSet");
            RaisePropertyChanged("Information");
        }

        public override void SuspendCalculation()
        {
            base.SuspendCalculation();
        }

        public override void ResumeCalculation(bool calculatenow = true)
        {
            base.ResumeCalculation(calculatenow);
            if (_datasetIsDirty)
                RaisePropertyChanged("DataSet");
            RaisePropertyChanged("Information");
        }

        public override DataSet? DataSet
        {
            get
            {
                if (Project == null)
                    return null;

                _ = Children.Any();

                // Returns null while any version lacks Totals, leaving the dirty flag set; once
                // all have them, the set is fetched by this subsection's Name.
                foreach (LcNode n in Project.Versions.Children)
                    if (n.Totals == null)
                        return null;
                _datasetIsDirty = false;
                return Project.CalulationService.GetDataSet(Name);
            }
        }
    }
}
