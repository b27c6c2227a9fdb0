/*
 * Container of type "values" whose SummCalculatations override adds nothing to the destination.
 */
using System;

namespace LcModel
{
    public class LcValues : LcNode
    {
        public LcValues() { }

        public override void SummCalculatations(LcResultValues destination) { }
        public override string Type { get => "values"; }

    }
}
