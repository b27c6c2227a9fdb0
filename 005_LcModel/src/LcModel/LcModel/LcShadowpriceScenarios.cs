/*
 * Container of type "shadowpricescenarios"; its SummCalculatations override adds nothing to the
 * destination.
 */
using System;

namespace LcModel
{
    public class LcShadowpriceScenarios : LcNode
    {
        public LcShadowpriceScenarios() {}

        public override void SummCalculatations(LcResultValues destination) { }

        public override string Type { get => "shadowpricescenarios"; }
    }
}
