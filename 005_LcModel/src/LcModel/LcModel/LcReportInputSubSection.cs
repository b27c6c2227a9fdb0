/*
 * Subsection subclass; as a section's first child it makes the section's Type read "input".
 */
namespace LcModel
{
    public class LcReportInputSubSection : LcReportSubSection
    {
        public LcReportInputSubSection()
        {
        }

    }
}
