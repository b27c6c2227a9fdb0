using System.Text;
using System.Text.Json;
using AlvaNor;
using Bunit;
using LcComponents;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.JSInterop;

namespace AlvaNor.Tests.WebStart;

/// <summary>Runs the web-start tests alone: the language switch changes the process-wide culture.</summary>
[CollectionDefinition(Name, DisableParallelization = true)]
public sealed class WebStartCollection
{
    public const string Name = "web start";
}

/// <summary>
/// The browser side of the host page in memory: the global functions of 011's wwwroot/js/lcc.js (files, recent
/// files, clipboard, the snapshot slot) as the web services call them, and the hotkeys module's listener. Values cross
/// as JSON, as over Blazor's interop. Every other call (MudBlazor's, NorriLor's, charts) answers nothing.
/// </summary>
internal sealed class FakeBrowser : IJSRuntime
{
    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web);

    /// <summary>Files the user will pick in the open dialog, in turn.</summary>
    public Queue<(string Name, byte[] Content)> Picks { get; } = new();
    /// <summary>Files handed back by save / save as (download or file picker).</summary>
    public List<(string Name, byte[] Content)> Saved { get; } = new();
    /// <summary>Recent files, newest first: name, key and content.</summary>
    public List<(string Name, string Key, byte[] Content)> Recent { get; } = new();
    /// <summary>The snapshot slot in IndexedDB; shared when a test "reloads" the page with a new context.</summary>
    public (string Meta, byte[] Bytes)? Snapshot { get; set; }
    public string Clipboard { get; set; } = "";
    private readonly List<(object DotNetRef, JsonElement Keys)> hotkeys = new();
    private (string Name, byte[] Content)? picked;

    /// <summary>Presses a key combination: the hotkeys listener calls .NET back for a registered one.</summary>
    public async Task PressAsync(string code, bool ctrl)
    {
        foreach (var (dotNetRef, keys) in hotkeys.ToList())
        {
            var index = keys.EnumerateArray().ToList().FindIndex(k =>
                k.GetProperty("code").GetString() == code && k.GetProperty("ctrl").GetBoolean() == ctrl);
            if (index < 0) continue;
            var target = dotNetRef.GetType().GetProperty("Value")!.GetValue(dotNetRef)!;
            await (Task)target.GetType().GetMethod("OnHotKey")!.Invoke(target, [index])!;
        }
    }

    public ValueTask<TValue> InvokeAsync<TValue>(string identifier, object?[]? args)
        => InvokeAsync<TValue>(identifier, CancellationToken.None, args);

    public async ValueTask<TValue> InvokeAsync<TValue>(string identifier, CancellationToken cancellationToken, object?[]? args)
    {
        await Task.Yield(); // interop never answers synchronously
        args ??= [];
        object? result = identifier switch
        {
            "import" => new Module(this),
            "lccFileOpen" => Pick(),
            "lccFileOpened" => Opened(),
            "lccOpenBytes" => Picks.TryDequeue(out var bytes) ? new { name = bytes.Name, content = Convert.ToBase64String(bytes.Content) } : null,
            "lccFileHasHandle" => false,
            "lccFileSaveAs" => Save((string)args[0]!, (string)args[1]!),
            "lccFileSaveBytesAs" => Save((string)args[0]!, (string)args[1]!),
            "lccRecentSupported" => true,
            "lccRecentList" => Recent.Select(r => r.Name + "|" + r.Key).ToArray(),
            "lccRecentOpen" => Recent.Where(r => r.Key == ((string)args[0]!).Split('|')[1])
                .Select(r => new { name = r.Name, content = Convert.ToBase64String(r.Content) }).FirstOrDefault(),
            "lccClipboardWrite" => Clipboard = (string)args[0]!,
            "lccClipboardRead" => Clipboard,
            "lccSnapshotWrite" => WriteSnapshot((string)args[0]!, (byte[])args[1]!),
            "lccSnapshotPeek" => Snapshot?.Meta,
            "lccSnapshotRead" => Snapshot is { } s ? new { meta = s.Meta, bytes = s.Bytes } : null,
            "lccSnapshotClear" => Snapshot = null,
            _ => null,
        };
        if (result is TValue same) return same;
        if (result is null || typeof(TValue).IsInterface || typeof(TValue) == typeof(object)) return default!;
        return JsonSerializer.Deserialize<TValue>(JsonSerializer.Serialize(result, Json), Json)!;
    }

    private object? Pick()
    {
        if (!Picks.TryDequeue(out var file)) return null; // the user cancelled
        picked = file; // remembered when the server has loaded it
        return new { name = file.Name, content = Convert.ToBase64String(file.Content) };
    }

    private object? Opened()
    {
        if (picked is { } file) Remember(file.Name, file.Content);
        picked = null;
        return null;
    }

    private string Save(string base64, string name)
    {
        var bytes = Convert.FromBase64String(base64);
        Saved.Add((name, bytes));
        Remember(name, bytes);
        return name;
    }

    private void Remember(string name, byte[] content)
    {
        Recent.RemoveAll(r => r.Name == name);
        Recent.Insert(0, (name, Guid.NewGuid().ToString("N"), content));
    }

    private object WriteSnapshot(string meta, byte[] bytes)
    {
        Snapshot = (meta, bytes);
        return new { ok = true, error = (string?)null, bytes = bytes.Length };
    }

    /// <summary>An ES module: the hotkeys listener keeps what "attach" gets; anything else answers nothing.</summary>
    private sealed class Module(FakeBrowser browser) : IJSObjectReference
    {
        public ValueTask<TValue> InvokeAsync<TValue>(string identifier, object?[]? args)
            => InvokeAsync<TValue>(identifier, CancellationToken.None, args);

        public ValueTask<TValue> InvokeAsync<TValue>(string identifier, CancellationToken cancellationToken, object?[]? args)
        {
            if (identifier == "attach" && args is [{ } dotNetRef, { } keys])
                browser.hotkeys.Add((dotNetRef, JsonSerializer.SerializeToElement(keys, Json)));
            return ValueTask.FromResult(default(TValue)!);
        }

        public ValueTask DisposeAsync() => ValueTask.CompletedTask;
    }
}

/// <summary>The web start's services (AlvaNor.WebHostServices) around a bunit context, with the browser in memory.</summary>
internal static class WebStartFixture
{
    public const string Example = "Eksempel_kontorhus.lccxml";
    public static readonly string ContentRoot = AlvaNor.Tests.Shared.TestProgram.ContentRoot;

    public static string RepoFile(params string[] parts) => Path.Combine([Path.GetDirectoryName(ContentRoot)!, .. parts]);

    public static byte[] ExampleFile() => File.ReadAllBytes(RepoFile("010_BaseDocumentsBundle", "Documents", Example));

    public static BunitContext NewContext(FakeBrowser browser)
    {
        // Opening a project calculates it on the renderer's thread: give the waits room.
        BunitContext.DefaultWaitTimeout = TimeSpan.FromSeconds(20);
        ThreadPool.GetMinThreads(out var workers, out var io);
        ThreadPool.SetMinThreads(Math.Max(workers, 32), io);
        var ctx = new BunitContext();
        ctx.Services.AddSingleton<IConfiguration>(new ConfigurationBuilder().Build());
        // Snapshot at once instead of after the 20 s debounce (AddLccbygCore keeps a registered one).
        ctx.Services.AddSingleton<IHostCapabilities>(new HostCapabilities { SnapshotDebounce = TimeSpan.Zero });
        ctx.Services.AddLccbygWeb(ContentRoot);
        ctx.Services.AddSingleton<IJSRuntime>(browser);
        return ctx;
    }

    /// <summary>The program's root component, at "/".</summary>
    public static IRenderedComponent<Main> Start(BunitContext ctx) => ctx.Render<Main>();

    /// <summary>Clicks the template card with this title, then its open button, as on the start page.</summary>
    public static async Task OpenTemplate(IRenderedComponent<Main> app, string title)
    {
        await ClickAsync(app, () => app.FindAll(".lcc-template-card").First(c => c.TextContent.Contains(title)));
        await ClickAsync(app, () => app.FindAll(".lcc-template-card-open button").First(b => b.TextContent.Contains("Menu_File_OpenFile")));
        WaitForAlternatives(app);
    }

    public static void WaitForAlternatives(IRenderedComponent<Main> app)
        => app.WaitForAssertion(() => Assert.NotEmpty(app.FindAll("#ticker input")), TimeSpan.FromSeconds(10));

    /// <summary>The figures of the results tickers, card by card.</summary>
    public static List<string> Figures(IRenderedComponent<Main> app)
        => app.FindAll("#ticker input").Select(i => i.GetAttribute("value") ?? "").ToList();

    /// <summary>The net present value of the first alternative, as calculated.</summary>
    public static decimal Npv(BunitContext ctx) => ctx.Services.GetRequiredService<LcServices.LcProjectService>().Project.Versions.Children
        .OfType<LcModel.LcVersion>().First().Results.PostingsLcc.NetPresentValue;

    public static int Cards(IRenderedComponent<Main> app) => app.FindAll(".mud-card").Count;

    /// <summary>Clicks the element as soon as it is there and its handler is current (the page re-renders while
    /// the project calculates).</summary>
    public static async Task ClickAsync(IRenderedComponent<Main> app, Func<AngleSharp.Dom.IElement> find)
    {
        for (var attempt = 0; ; attempt++)
        {
            try
            {
                await find().ClickAsync(new Microsoft.AspNetCore.Components.Web.MouseEventArgs());
                return;
            }
            catch (Exception) when (attempt < 100)
            {
                await Task.Delay(100);
            }
        }
    }

    /// <summary>The icon button whose svg path starts so.</summary>
    public static AngleSharp.Dom.IElement Button(IRenderedComponent<Main> app, string pathStart)
        => app.FindAll("button").First(b => b.InnerHtml.Contains(pathStart));

    public static string Text(byte[] bytes) => Encoding.UTF8.GetString(bytes);
}
