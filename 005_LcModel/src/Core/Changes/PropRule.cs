using System;

namespace LcModel.Changes
{
    /// <summary>
    /// Record equality compares Script by reference, so two rules with equal steps in different
    /// arrays are unequal.
    /// </summary>
    public sealed record PropRule
    {
        public PropRule(
            PropId id,
            string name,
            MementoType? mementoType = null,  // null ⇒ non-memento rule
            ChangeStep[] steps = null,
            decimal? min = null,
            decimal? max = null,
            int truncateDecimals = -1,
            Func<LcNode, object?>? read = null,          // parent value; a value equal to it is cleared (inherits again)
            Func<LcNode, int?, int?>? adjust = null,     // transforms an int value before it is stored
            bool isInput = false,                        // the memento is kept by the parent (rate inputs)
            bool compareRounded = false)                 // the value goes through ClampValue
        {
            Id = id;
            Name = name;
            MementoType = mementoType;
            // A null steps argument gives an empty script rather than null.
            Script = steps ?? Array.Empty<ChangeStep>();
            Min = min;
            Max = max;
            TruncateDecimals = truncateDecimals;
            // The parameters read, adjust, isInput and compareRounded are stored as
            // ParentValueForDedup, TransformInt, MementoViaParent and UseClampValue.
            ParentValueForDedup = read;
            TransformInt = adjust;
            MementoViaParent = isInput;
            UseClampValue = compareRounded;
        }

        public PropId Id { get; init; }
        public string Name { get; init; }
        public MementoType? MementoType { get; init; }     // null ⇒ non-memento rule
        public ChangeStep[] Script { get; init; }
        public decimal? Min { get; init; }
        public decimal? Max { get; init; }
        public int TruncateDecimals { get; init; }
        public Func<LcNode, object?>? ParentValueForDedup { get; init; }
        public Func<LcNode, int?, int?>? TransformInt { get; init; }
        public bool MementoViaParent { get; init; }
        public bool UseClampValue { get; init; }
    }
}
