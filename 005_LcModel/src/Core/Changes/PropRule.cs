using System;

namespace LcModel.Changes
{
    public sealed record PropRule(
        PropId Id,
        string Name,
        MementoType? MementoType,     // null ⇒ non-memento rule
        ChangeStep[] Script,
        decimal? Min = null,
        decimal? Max = null,
        int TruncateDecimals = -1,
        Func<LcNode, object?>? ParentValueForDedup = null,
        Func<LcNode, int?, int?>? TransformInt = null,
        bool MementoViaParent = false,
        bool UseClampValue = false
        );
}
