namespace NorriLor.Ui;

/// <summary>One help anchor on the page: its id and the title it shows in the overlay.</summary>
public sealed record HelpAnchorInfo(string Id, string? Title);

/// <summary>
/// The help anchors rendered right now (one per circuit). Each <see cref="HelpAnchor"/> registers
/// while it is rendered; the overlay numbers them, the guide runner waits for them.
/// </summary>
public sealed class HelpAnchorRegistry
{
    private readonly object _gate = new();
    private readonly List<Registration> _entries = [];

    /// <summary>The registered anchors, one per id, in the order they first registered.</summary>
    public IReadOnlyList<HelpAnchorInfo> Current
    {
        get
        {
            lock (_gate)
                return _entries.Select(e => e.Info).DistinctBy(a => a.Id).ToList();
        }
    }

    /// <summary>Raised when an anchor registers or unregisters.</summary>
    public event Action? Changed;

    /// <summary>Registers an anchor until the returned handle is disposed.</summary>
    public IDisposable Register(string id, string? title)
    {
        var entry = new Registration(this, new HelpAnchorInfo(id.Trim().ToLowerInvariant(), title));
        lock (_gate)
            _entries.Add(entry);
        Changed?.Invoke();
        return entry;
    }

    private void Remove(Registration entry)
    {
        bool removed;
        lock (_gate)
            removed = _entries.Remove(entry);
        if (removed) Changed?.Invoke();
    }

    private sealed class Registration(HelpAnchorRegistry owner, HelpAnchorInfo info) : IDisposable
    {
        public HelpAnchorInfo Info { get; } = info;
        public void Dispose() => owner.Remove(this);
    }
}
