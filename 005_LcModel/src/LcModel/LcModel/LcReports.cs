/*
 * Top-level reports container of type "reports" that creates its own report-section memento
 * container and adds nothing in SummCalculatations.
 */
using System;
using System.Xml.Serialization;

namespace LcModel
{
    public class LcReports : LcNode
    {
        public override string Type { get => "reports"; }
        public LcReports()
        {
            _memento = new LccMementoContainer(ProjectMementoSection.Report);
        }

        public override void SummCalculatations(LcResultValues destination)
        {
            
        }

    }
}
