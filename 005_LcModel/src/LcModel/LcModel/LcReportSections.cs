/*
 * Container node of type "reportsections" whose copies also take its locked state after the base
 * copy runs.
 */
using System;

namespace LcModel
{
    public class LcReportSections : LcNode
    {
        public override string Type { get => "reportsections"; }

        public LcReportSections()
        {
        }

        internal override void CopyMyVals(LcNode c)
        {
            base.CopyMyVals(c);
            c._locked = _locked;
        }
    }
}
