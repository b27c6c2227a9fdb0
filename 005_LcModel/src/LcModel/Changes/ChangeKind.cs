/*
 * Node change kinds; Route treats anything but the two child kinds as a value set.
 */
namespace LcModel.Changes
{
    public enum ChangeKind
    {
        ValueSet,
        ChildAdded,
        ChildRemoved,
    }
}
