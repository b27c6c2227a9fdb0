/*
 * Container node of type "systems" with no behaviour beyond the base node.
 */
using System;

namespace LcModel
{
    public class LcSystems : LcNode
    {
        public LcSystems() {}

        public override string Type { get => "systems"; }

    }
}
