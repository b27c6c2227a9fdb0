using System;

namespace LcModel.Changes
{
    public sealed class ChangeHub
    {
        public event Action<NodeChange> Changed; // multicast — multiple views can subscribe
        public bool Enabled { get; set; } = true;
        public void Publish(in NodeChange change)
        {
            if (!Enabled) return;                // cheap gate — no event raised while disabled
            // With no subscribers Changed is null and publishing does nothing; handlers run
            // synchronously, and one that throws stops the rest.
            Changed?.Invoke(change);
        }
    }

    // One step of the change script for a single property.
    public abstract record ChangeStep;

    public sealed record RaiseStep(string Name) : ChangeStep;      // "property changed"
    public sealed record NotifyStep(string Name, bool WithOriginator = false, bool NotifyOnly = false) : ChangeStep; // NotifyOnly: children only, no dirty-bubble
    public sealed record DirtyBubbleSelfStep : ChangeStep;         // dirty-bubble to parent

}
