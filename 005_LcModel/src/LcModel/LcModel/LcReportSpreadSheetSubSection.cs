/*
 * Subsection whose CreateMyDataSet override always returns null, so it builds no data set.
 */
using System.Data;

namespace LcModel
{
    public class LcReportSpreadSheetSubSection : LcReportSubSection
    {
        public LcReportSpreadSheetSubSection()
        {
        }

        public override DataSet? CreateMyDataSet()
        {
            return null;
        }

    }
}
