/*
 * Keeps undo and redo history for a tree of LcNode objects as two stacks of mementos, where
 * replaying a memento's Core both performs and inverts a change. AddNode, AddChange and AddMarker
 * push onto the undo stack and clear the redo stack, but only while the static recording flag is
 * on. Undo and Redo move entries between the stacks and turn recording off while Core runs.
 * Markers with codes +1 and -1 bracket a batch so that one Undo or Redo call replays the whole
 * group, nested groups included. Purge removes every entry tied to a given object and then drops
 * empty marker pairs.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LcModel
{
    /// <summary>
    /// Base of every history entry; Code is 0 for ordinary entries and nonzero for batch markers.
    /// </summary>
    public abstract class LccMemento
    {
        protected MementoType _mementotype;
        /// <summary>
        /// Purge and the batching check compare this by reference; markers leave it null.
        /// </summary>
        public object Originator;
        internal int _code;

        /// <summary>
        /// Called by both Undo and Redo, so each implementation must act as its own inverse on the
        /// next call.
        /// </summary>
        public abstract void Core(); //what to do when recalled;
        public int Code => _code;
        public bool IsMarker => _code != 0;

        public LccMemento()
        {
        }

        public LccMemento(object originator, MementoType mementotype)
        {
            Originator = originator;
            _mementotype = mementotype;
        }
    }

    /**********************************************/

    public class LccNodeMemento : LccMemento
    {
        /// <summary>
        /// Flips after every Core call, so one instance alternates between removing and restoring
        /// its node.
        /// </summary>
        public bool IsNew { get; set; }

        LcNode _parent;
        int _index;

        public LccNodeMemento(object originator, MementoType mementotype, LcNode parent, int index,
            bool isnew) : base(originator, mementotype)
        {
            IsNew = isnew;
            _parent = parent;
            _index = index;
        }

        private void SwapVals(
        )
        {
        }

        /// <summary>
        /// Acts only for MementoType.Node and does nothing for other types.
        /// </summary>
        public override void Core()
        {
            if (_mementotype == MementoType.Node)
            {
                var lccnode = (LcNode) Originator;
                lccnode.IsExpanded = false;
                // A node recorded as newly added is undone by deleting it; a node recorded as
                // removed is put back at its old index under the same parent.
                if (IsNew)
                {
                    _parent.DeleteChild(lccnode, true);
                    IsNew = false;
                }
                else
                {
                    _parent.AddChild(lccnode, _index);
                    lccnode.NotifyChildrenAndDirtyBubble("", null);
                    IsNew = true;
                }
            }
        }
    }

    /**********************************************/

    public class LccMarkerMemento : LccMemento
    {
        /// <summary>
        /// Uses the parameterless base constructor, so Originator stays null and Purge never
        /// matches a marker by originator.
        /// </summary>
        public LccMarkerMemento(int code)
        {
            _code = code;
        }

        public override void Core()
        {
        }
    }

    /**********************************************/

    public class LccMementoContainer
    {
        public bool OverridesChildren { get; set; }
        /// <summary>
        /// Stack enumeration runs from top to bottom, so index 0 of any LINQ query is the newest
        /// entry.
        /// </summary>
        ObservableStack<LccMemento> _undoables;
        ObservableStack<LccMemento> _redoables;

        bool _ignorenodes;
        ProjectMementoSection _purpose;
        /// <summary>
        /// Static, so pausing or resuming affects every container; it starts false, and nothing is
        /// recorded until ResumeMementoSystem or a completed Undo or Redo sets it.
        /// </summary>
        private static bool _gEnabled = false;

        public ObservableStack<LccMemento> Undoables => _undoables;
        public ObservableStack<LccMemento> Redoables => _redoables;

        public bool IgnoreNodes
        {
            get => _ignorenodes;
            set => _ignorenodes = value;
        }

        private static int sMementoId = 1;

        static bool isbatching = false;

        /// <summary>
        /// A removal followed by a re-add of the same node is wrapped in a marker pair so that one
        /// Undo reverts both.
        /// </summary>
        public void BatchLastTwoUndoablesIfRelevant()
        {
            if (!(_undoables?.Count() >= 2))
            {
                return;
            }

            // Peek is the newest entry; Skip(1) is the one just below it.
            var newrecord = _undoables.Peek() as LccNodeMemento;
            var oldrecord = _undoables.Skip(1).First() as LccNodeMemento;
            if (newrecord != null && oldrecord != null)
            {
                if (newrecord.Originator == oldrecord.Originator && newrecord.IsNew && !oldrecord.IsNew)
                {
                    // Both entries are popped and pushed back in their old order between the
                    // markers, leaving top to bottom: -1, new, old, +1.
                    newrecord = _undoables.Pop() as LccNodeMemento;
                    oldrecord = _undoables.Pop() as LccNodeMemento;
                    BeginBatch();
                    _undoables.Push(oldrecord);
                    _undoables.Push(newrecord);
                    EndBatch();
                }
            }
        }

        public LccMementoContainer(ProjectMementoSection purpose)
        {
            _purpose = purpose;
            _undoables = new ObservableStack<LccMemento>();
            _redoables = new ObservableStack<LccMemento>();
        }

        public static event EventHandler StateChanged;

        /// <summary>
        /// Saves only the shared static flag, not per-container state; PopState on an empty stack
        /// leaves the flag as it is.
        /// </summary>
        Stack<bool> _statestack = new Stack<bool>();

        public void PushState()
        {
            _statestack.Push(_gEnabled);
        }

        public void PopState()
        {
            if (_statestack.Count() > 0)
            {
                _gEnabled = _statestack.Pop();
            }
        }

        public static bool GetMementoSystemState()
        {
            return _gEnabled;
        }

        public static void PauseMementoSystem()
        {
            _gEnabled = false;
        }

        public static void ResumeMementoSystem()
        {
            _gEnabled = true;
        }

        public void Clear()
        {
            _undoables?.Clear();
            _redoables?.Clear();
        }

        public bool CanUndo => _undoables.Count() > 0;
        public bool Active { get; set; } = true;

        /// <summary>
        /// Depth first: the entries of each descendant are removed before the node's own entries.
        /// </summary>
        internal void PurgeNode(LcNode node)
        {
            foreach (var child in node.Children)
            {
                PurgeNode(child);
                Purge(child);
            }

            Purge(node);
        }

        /// <summary>
        /// Popping into a temporary stack and back keeps the surviving entries in their original
        /// order.
        /// </summary>
        internal void Purge(object obj)
        {
            Stack<LccMemento> surviving = new Stack<LccMemento>();
            while (_undoables.Count > 0)
            {
                var mm = _undoables.Pop();
                if (mm.Originator != obj)
                {
                    surviving.Push(mm);
                }
            }

            while (surviving.Count > 0)
            {
                _undoables.Push(surviving.Pop());
            }

            surviving.Clear();

            while (_redoables.Count > 0)
            {
                var mm = _redoables.Pop();
                if (mm.Originator != obj)
                {
                    surviving.Push(mm);
                }
            }

            while (surviving.Count > 0)
            {
                _redoables.Push(surviving.Pop());
            }

            PurgeMarkers(_undoables);
            PurgeMarkers(_redoables);
        }


        /// <summary>
        /// Enumerates from the top, so prevmem is the entry just above memento; a pair with prevmem
        /// code -1 and memento code +1 is an end marker directly over its start marker, which means
        /// a batch left empty by the purge.
        /// </summary>
        private static void PurgeMarkers(Stack<LccMemento> mementos)
        {
            var lonelyNothings = new Stack<LccMemento>();
            LccMemento prevmem = null;
            foreach (var memento in mementos)
            {
                // For example, top to bottom -1, +1, X gives sum 0 with prevmem negative, so both
                // markers go and X stays. This is a single pass, so -1, -1, +1, +1 loses only the
                // middle pair.
                if (prevmem != null && memento != null && prevmem.Code != 0 && memento.Code != 0)
                {
                    var codeSum = prevmem.Code + memento.Code;
                    if (codeSum == 0 && prevmem.Code < 0)
                    {
                        if (!lonelyNothings.Contains(prevmem))
                        {
                            lonelyNothings.Push(prevmem);
                        }

                        if (!lonelyNothings.Contains(memento))
                        {
                            lonelyNothings.Push(memento);
                        }
                    }
                }

                prevmem = memento;
            }

            // Rebuilds the stack through a temporary one so the kept entries keep their order.
            var keepers = new Stack<LccMemento>();
            while (mementos.Count > 0)
            {
                var mem = mementos.Pop();
                if (!lonelyNothings.Contains(mem))
                {
                    keepers.Push(mem);
                }
            }

            while (keepers.Count > 0)
            {
                mementos.Push(keepers.Pop());
            }
        }


        public bool CanRedo => _redoables.Count() > 0;

        /// <summary>
        /// Returns null and adds nothing while recording is paused.
        /// </summary>
        public LccMemento AddMarker(int code)
        {
            if (!_gEnabled)
            {
                return null;
            }

            // Any new recorded step makes the redo history invalid.
            _redoables.Clear();
            var mm = new LccMarkerMemento(code);
            _undoables.Push(mm);
            return mm;
        }

        /// <summary>
        /// Returns null when node recording is ignored or paused; otherwise it records and may
        /// merge the entry with the previous one.
        /// </summary>
        public LccMemento AddNode(object vals, MementoType mtype, LcNode parent, int index, bool isnew)
        {
            if (_ignorenodes)
            {
                return null;
            }

            if (!_gEnabled)
            {
                return null;
            }

            _redoables.Clear();

            var mm = new LccNodeMemento(vals, mtype, parent, index, isnew);
            _undoables.Push(mm);
            BatchLastTwoUndoablesIfRelevant();
            StateChanged?.Invoke(this, new EventArgs());
            return mm;
        }

        /// <summary>
        /// Records a memento built by the caller; unlike AddNode it never merges it with earlier
        /// entries.
        /// </summary>
        public LccMemento AddChange(LccMemento mm)
        {
            if (!_gEnabled)
            {
                return null;
            }

            _redoables.Clear();
            _undoables.Push(mm);
            StateChanged?.Invoke(this, new EventArgs());
            return mm;
        }

        /// <summary>
        /// depth is an undo-stack count taken earlier; everything pushed since then becomes one
        /// batch.
        /// </summary>
        public void BatchSince(int depth)
        {
            // With zero or one new entries no markers are needed; for example, depth 3 and count 6
            // give 3 entries, which become +1, e4, e5, e6, -1.
            var numsince = _undoables.Count - depth;
            if (numsince <= 1)
            {
                return;
            }

            // The temporary stack reverses the entries once, and pushing them back reverses them
            // again, so the original order is kept.
            var ss = new Stack<LccMemento>();
            for (var i = 0; i < numsince; i++)
            {
                ss.Push(_undoables.Pop());
            }

            BeginBatch();

            while (ss.Count > 0)
            {
                _undoables.Push(ss.Pop());
            }

            EndBatch();
        }


        /// <summary>
        /// More than one new entry is batched so that a single Undo reverts them all; otherwise
        /// entries are undone one by one down to depth.
        /// </summary>
        public void RevertSince(int depth)
        {
            if (_undoables.Count - depth > 1)
            {
                BatchSince(depth);
                Undo();
            }
            else
            {
                while (_undoables.Count > depth && CanUndo)
                {
                    Undo();
                }
            }
        }

        /// <summary>
        /// If recording is paused, AddMarker adds nothing and the batch gets no brackets.
        /// </summary>
        public void BeginBatch()
        {
            isbatching = true;
            AddMarker(1);
        }

        public void EndBatch()
        {
            isbatching = false;
            AddMarker(-1);
        }

        /// <summary>
        /// Returns the last memento replayed, which for a batch is its start marker.
        /// </summary>
        public LccMemento Undo()
        {
            if (_undoables.Count() == 0)
            {
                return null;
            }

            // Keeps changes made by Core from being recorded as new history; the flag is set back
            // to true at the end whatever it was before.
            _gEnabled = false;

            var mm = _undoables.Pop();
            _redoables.Push(mm);
            mm.Core();
            // The top entry is an end marker (-1), so marker becomes +1 and popping continues to
            // the matching start.
            if (mm.Code != 0)
            {
                var marker = -mm.Code;
                var nest = 0;
                // For example, top to bottom -1, -1, B, +1, A, +1: the second -1 raises nest to 1,
                // the first +1 brings it back to 0 and the loop continues, and the last +1 ends
                // it.
                do
                {
                    mm = _undoables.Pop();
                    if (mm == null)
                    {
                        break;
                    }

                    _redoables.Push(mm);
                    mm.Core();
                    // An inner end marker means one more inner start marker has to be passed over.
                    if (mm.Code == -marker)
                    {
                        nest++;
                    }
                } while (mm.Code != marker || nest-- > 0);
            }

            _gEnabled = true;
            StateChanged?.Invoke(this, new EventArgs());
            return mm;
        }

        /// <summary>
        /// Entries come back in the reverse order that Undo pushed them, so a batch starts here
        /// with its +1 marker.
        /// </summary>
        public LccMemento Redo()
        {
            if (_redoables.Count() == 0)
            {
                return null;
            }

            _gEnabled = false;
            var mm = _redoables.Pop();
            _undoables.Push(mm);
            // Expands the row or group ancestors of the first entry's node so that the restored
            // change is visible; a batch starts with a marker with no originator, so nothing is
            // expanded for it.
            var node = mm.Originator as LcNode;
            while (node != null)
            {
                var grp = node as LcGroup;
                if (node.IsRow || grp != null)
                {
                    node.IsExpanded = true;
                }

                node = node.Parent;
            }

            mm.Core();
            if (mm.Code != 0)
            {
                var marker = -mm.Code;
                var nest = 0;
                // Each popped entry is moved back to the undo stack; inner +1 markers raise nest,
                // and the -1 that arrives at nest 0 closes the batch.
                while ((mm = _redoables.Pop()) != null)
                {
                    _undoables.Push(mm);
                    if (mm.Code == -marker)
                    {
                        nest++;
                    }
                    // The closing marker is moved back without calling Core, which does nothing
                    // for markers.
                    if (mm.Code == marker && nest-- == 0)
                    {
                        break;
                    }

                    mm.Core();
                }
            }

            _gEnabled = true;
            StateChanged?.Invoke(this, new EventArgs());
            return mm;
        }

        internal bool HasSteps()
        {
            if (CanRedo || CanUndo)
            {
                return true;
            }

            return false;
        }
    }
}
