/*
 * Subsection subclass with no own members, not named in LcReportSection's first-child type
 * mapping.
 */
namespace LcModel
{
    public class LcReportInputAreaSubSection : LcReportSubSection
    {
        public LcReportInputAreaSubSection()
        {
        }

    }
}
