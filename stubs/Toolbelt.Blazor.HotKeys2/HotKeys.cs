// Stand-in for Toolbelt.Blazor.HotKeys2 (not served by any registry here): keyboard shortcuts through a
// keydown listener in JS (wwwroot/hotkeys.js) that calls back .NET. Only the members SolvaVel calls.
using Microsoft.JSInterop;

namespace Toolbelt.Blazor.HotKeys2;

/// <summary>Modifier keys of a shortcut.</summary>
[Flags]
public enum ModCode
{
    None = 0,
    Alt = 1,
    Ctrl = 2,
    Shift = 4,
    Meta = 8,
}

/// <summary>Where a shortcut does not fire: while the focus is in such an element.</summary>
[Flags]
public enum Exclude
{
    None = 0,
    InputText = 1,
    InputNonText = 2,
    TextArea = 4,
    ContentEditable = 8,
}

/// <summary>A key, named as the browser's KeyboardEvent.code names it.</summary>
public readonly record struct Code(string Value)
{
    public static readonly Code N = new("KeyN");
    public static readonly Code O = new("KeyO");
    public static readonly Code P = new("KeyP");
    public static readonly Code S = new("KeyS");
    public static readonly Code Y = new("KeyY");
    public static readonly Code Z = new("KeyZ");
    public static readonly Code F1 = new("F1");

    public override string ToString() => Value;
}

/// <summary>The hotkeys service: hands out contexts whose shortcuts live until the context is disposed.</summary>
public class HotKeys
{
    private readonly IJSRuntime _js;

    public HotKeys(IJSRuntime js) => _js = js;

    public HotKeysContext CreateContext() => new(_js);
}

/// <summary>A set of shortcuts attached to the document while the context lives.</summary>
public class HotKeysContext : IDisposable, IAsyncDisposable
{
    private readonly IJSRuntime _js;
    private readonly List<HotKeyEntry> _entries = new();
    private DotNetObjectReference<HotKeysContext>? _selfRef;
    private Task<IJSObjectReference?>? _attach;
    private bool _disposed;
    private int _handle;

    internal HotKeysContext(IJSRuntime js) => _js = js;

    public IReadOnlyList<HotKeyEntry> Keys => _entries;

    public HotKeysContext Add(ModCode modifiers, Code code, Action action, string description = "", Exclude exclude = Exclude.None)
        => Add(modifiers, code, () => { action(); return Task.CompletedTask; }, description, exclude);

    public HotKeysContext Add(ModCode modifiers, Code code, Func<Task> action, string description = "", Exclude exclude = Exclude.None)
    {
        _entries.Add(new HotKeyEntry(modifiers, code, action, description, exclude));
        _attach ??= AttachAsync();
        return this;
    }

    private async Task<IJSObjectReference?> AttachAsync()
    {
        try
        {
            _selfRef = DotNetObjectReference.Create(this);
            var module = await _js.InvokeAsync<IJSObjectReference>("import", "./_content/Toolbelt.Blazor.HotKeys2/hotkeys.js");
            // The Add calls of the fluent chain have all run by now: hand the keys to the listener.
            var keys = _entries.Select(e => new
            {
                code = e.Code.Value,
                ctrl = e.Modifiers.HasFlag(ModCode.Ctrl),
                shift = e.Modifiers.HasFlag(ModCode.Shift),
                alt = e.Modifiers.HasFlag(ModCode.Alt),
                meta = e.Modifiers.HasFlag(ModCode.Meta),
                exclude = (int)e.Exclude,
            }).ToArray();
            _handle = await module.InvokeAsync<int>("attach", _selfRef, keys);
            return module;
        }
        catch (Exception)
        {
            // No JS yet (prerendering) or none at all (tests): the shortcuts stay inactive.
            return null;
        }
    }

    /// <summary>Called by hotkeys.js when a registered key combination was pressed outside the excluded elements.</summary>
    [JSInvokable]
    public async Task OnHotKey(int index)
    {
        if (_disposed || index < 0 || index >= _entries.Count) return;
        await _entries[index].Action();
    }

    public void Dispose()
    {
        _ = DisposeAsync().AsTask();
    }

    public async ValueTask DisposeAsync()
    {
        if (_disposed) return;
        _disposed = true;
        _entries.Clear();
        try
        {
            var module = _attach == null ? null : await _attach;
            if (module != null)
            {
                await module.InvokeVoidAsync("detach", _handle);
                await module.DisposeAsync();
            }
        }
        catch (Exception)
        {
            // The circuit may be gone already.
        }
        _selfRef?.Dispose();
    }
}

/// <summary>One registered shortcut.</summary>
public record HotKeyEntry(ModCode Modifiers, Code Code, Func<Task> Action, string Description, Exclude Exclude);
