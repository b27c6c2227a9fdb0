namespace LcModel.Changes
{
    /// <summary>
    /// Record struct equality compares every field; the object-typed values go through Equals, so
    /// boxed numbers compare by value.
    /// </summary>
    public readonly record struct NodeChange(
        LcNode Node,                          // the owner of the datum that changed
        PropId Prop,                          // which field of Node
        object? OldValue,                     // for memento / undo; null where not applicable
        object? NewValue,
        ChangeKind Kind = ChangeKind.ValueSet,
        int ChildIndex = -1,                  // for list ops; -1 for scalars
        LcNode? Parent = null                 // for Insert/Remove
        );
}
