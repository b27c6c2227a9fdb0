namespace SolvaVel.Services;

/// <summary>
/// In-memory log of live-snapshot attempts - <see cref="ProjectSnapshotScope.Snapshot"/> lands here instead of
/// being swallowed by its fire-and-forget <c>catch</c>. C#'s Recalculate-time snapshots and their failure
/// were both silent in C# too: a failing snapshot never cost the user a save (the file on disk stays the
/// authoritative copy), so the rewrite surfaces attempts in the UI without promoting failure to an error.
/// </summary>
public sealed class SnapshotLog
{
    private readonly LinkedList<string> _lines = new();
    private readonly Lock _gate = new();
    private const int Capacity = 80;

    public event Action? Changed;

    public void Add(string message)
    {
        // Local wall-clock time, to the second.
        var line = $"{DateTime.Now:HH:mm:ss}  {message}";
        using (_gate.EnterScope())
        {
            // Newest lines go first, and lines beyond Capacity are dropped from the oldest end.
            // The log never holds more than 80 entries.
            _lines.AddFirst(line);
            while (_lines.Count > Capacity)
            {
                _lines.RemoveLast();
            }
        }
        // Raised outside the gate, so handlers do not run while the gate is held.
        Changed?.Invoke();
    }

    public string Text
    {
        get
        {
            using (_gate.EnterScope())
            {
                return string.Join(Environment.NewLine, _lines);
            }
        }
    }

    public int Count
    {
        get
        {
            using (_gate.EnterScope())
            {
                return _lines.Count;
            }
        }
    }

    public void Clear()
    {
        using (_gate.EnterScope())
        {
            _lines.Clear();
        }
        Changed?.Invoke();
    }
}
