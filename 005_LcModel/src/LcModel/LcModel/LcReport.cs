/*
 * Report root node of type "report" that creates its own report-section memento container, ignores
 * DirtyBubble calls, and raises a change notice for AvailableReportSections whenever its children
 * change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace LcModel
{
    public class LcReport : LcNode
    {

        public override string Type { get => "report"; }

        public LcReport()
        {
            _memento = new LccMementoContainer(ProjectMementoSection.Report);
        }

        /// <summary>
        /// Becomes true on the first CalculationWasUpdated call made while the project has a
        /// ReportSections node; until then each call returns early after the base update.
        /// </summary>
        bool _initted;

        /// <summary>
        /// No-op override, so a call from any originator does nothing here.
        /// </summary>
        public override void DirtyBubble(LcNode originator) { }

        public override void CalculationWasUpdated()
        {
            base.CalculationWasUpdated();
            if (!_initted)
            {
                if (Project.ReportSections == null)
                    return;
                _initted = true;
            }
        }

        public IEnumerable<LcNode> AvailableReportSections
        {
            get
            {
                // Null when there is no project or no report-sections node; otherwise a list copy
                // of that node's children, so later changes to the collection don't show in an
                // earlier result.
                if (Project?.ReportSections == null)
                    return null;
                return Project.ReportSections.Children.ToList();
            }
        }

        public override void OnChildrenChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            base.OnChildrenChanged(sender, e);
            RaisePropertyChanged("AvailableReportSections");
        }

    }
}
