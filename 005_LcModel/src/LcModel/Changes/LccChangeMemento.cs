/*
 * Undo/redo step for one property change: Core writes the stored old value onto the node through
 * UndoRouter.Appliers, then swaps old and new so the next Core call reapplies the change.
 */
using LcInterfaces;

namespace LcModel.Changes
{
    public sealed class LccChangeMemento : LccMemento
    {
        private readonly PropId _prop;
        private object? _oldvalue;       // before this step
        private object? _newvalue;        // after  this step

        public LccChangeMemento(LcNode node,  PropId prop,
            object? oldvalue, object? newvalue)
            : base(node, LcChangeRules.Rules[prop].MementoType??MementoType.Node)
        {
            _prop = prop;
            _oldvalue = oldvalue;
            _newvalue = newvalue;
        }

        public override void Core()
        {
            LcNode node = (LcNode)Originator;
            // Indexing throws if _prop has no applier; Route only builds these mementos for
            // properties that have one.
            UndoRouter.Appliers[_prop](node, _oldvalue);
            // swap roles so the next call reverts this step
            (_oldvalue, _newvalue) = (_newvalue, _oldvalue);
        }
    }
}
