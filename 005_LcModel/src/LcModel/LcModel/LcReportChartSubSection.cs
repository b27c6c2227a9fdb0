/*
 * Subsection subclass; as a section's first child it makes that section's Type read "charts".
 */
namespace LcModel
{
    public class LcReportChartsSubSection : LcReportSubSection
    {
        public LcReportChartsSubSection()
        {
        }

    }
}
