/*
 * Subsection subclass with no own members; LcReportSection's first-child type mapping doesn't name
 * it.
 */
namespace LcModel
{
    public class LcReportSummarySubSection : LcReportSubSection
    {
        public LcReportSummarySubSection()
        {
        }

    }
}
