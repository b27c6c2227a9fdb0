using System.Text;
using System.Text.Json;
using LcServices;
using Microsoft.Extensions.Configuration;
using Microsoft.JSInterop;

namespace SolvaVel.Services.Web;

/// <summary>
/// Persists the working document in the browser through the snapshot scripts. One slot, always
/// current - see <see cref="IProjectSnapshotStore"/>. The bytes are the resolved XML gzipped.
///
/// This is best-effort and never throws. Losing the snapshot costs the user one reset.
/// </summary>
public sealed class BrowserProjectSnapshotStore : IProjectSnapshotStore
{
    /// <summary>appsettings key. It defaults on; set it to false to switch the whole feature off.</summary>
    public const string EnabledKey = "Lccbyg:ProjectSnapshot:Enabled";

    /// <summary>
    /// Web defaults: camelCase property names, case-insensitive on read.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web);

    private readonly IJSRuntime _js;
    private readonly SnapshotLog _log;

    public BrowserProjectSnapshotStore(IJSRuntime js, IConfiguration configuration, SnapshotLog log)
    {
        _js = js;
        _log = log;
        // A missing key reads as true, so the feature is on unless configured off.
        Enabled = configuration.GetValue(EnabledKey, true);
    }

    /// <inheritdoc />
    public bool Enabled { get; }

    /// <inheritdoc />
    public async Task<bool> WriteAsync(string resolvedXml, string fileName, bool dirty, CancellationToken ct = default)
    {
        // Empty XML returns false without touching the script slot, so the last snapshot survives.
        if (!Enabled || string.IsNullOrEmpty(resolvedXml)) return false;

        try
        {
            var raw = Encoding.UTF8.GetBytes(resolvedXml);
            using var ms = new MemoryStream();
            // The gzip stream must be disposed before ms.ToArray to flush its trailer; leaveOpen
            // keeps ms readable after that.
            using (var gz = new System.IO.Compression.GZipStream(
                       ms, System.IO.Compression.CompressionLevel.Fastest, leaveOpen: true))
                await gz.WriteAsync(raw, ct);

            var bytes = ms.ToArray();
            // The stamp carries the uncompressed byte count, not the gzipped one.
            var meta = SnapshotStamp.Create(fileName, dirty, raw.Length);
            var result = await _js.InvokeAsync<WriteResult>("lccSnapshotWrite", ct,
                JsonSerializer.Serialize(meta, JsonOptions), bytes);
            if (result.Ok)
                Log($"wrote {bytes.Length / 1024} KB (raw {raw.Length / 1024} KB) dirty={dirty}");
            else
                Log($"WRITE FAILED after {bytes.Length / 1024} KB (raw {raw.Length / 1024} KB): {result.Error}");
            return result.Ok;
        }
        catch (Exception ex)
        {
            Log("write failed: " + ex.Message);
            return false;
        }
    }

    /// <inheritdoc />
    public async Task<SnapshotStamp> PeekAsync()
    {
        if (!Enabled) return null;
        try
        {
            var json = await _js.InvokeAsync<string>("lccSnapshotPeek");
            return Validate(json);
        }
        catch (Exception ex)
        {
            Log("peek failed: " + ex.Message);
            return null;
        }
    }

    /// <inheritdoc />
    public async Task<string> ReadXmlAsync()
    {
        if (!Enabled) return null;
        try
        {
            var record = await _js.InvokeAsync<SnapshotRecord>("lccSnapshotRead");
            if (record?.Bytes == null || record.Bytes.Length == 0) return null;
            // The stamp is checked before decompressing. An incompatible stamp returns null but is
            // not cleared; only an exception clears.
            if (Validate(record.Meta) == null) return null;

            using var src = new MemoryStream(record.Bytes);
            using var gz = new System.IO.Compression.GZipStream(
                src, System.IO.Compression.CompressionMode.Decompress);
            using var dst = new MemoryStream();
            await gz.CopyToAsync(dst);
            return Encoding.UTF8.GetString(dst.ToArray());
        }
        catch (Exception ex)
        {
            // A bad read means a bad snapshot; drop it so it is not tried again after a refresh.
            Log("read failed, discarding snapshot: " + ex.Message);
            // ClearAsync catches its own failures, so this path still returns null.
            await ClearAsync();
            return null;
        }
    }

    /// <inheritdoc />
    public async Task ClearAsync()
    {
        if (!Enabled) return;
        try
        {
            await _js.InvokeVoidAsync("lccSnapshotClear");
        }
        catch (Exception ex)
        {
            Log("clear failed: " + ex.Message);
        }
    }

    /// <summary>
    /// The stamp has to match the current build before anything else is trusted.
    /// </summary>
    private SnapshotStamp Validate(string json)
    {
        if (string.IsNullOrEmpty(json)) return null;
        SnapshotStamp stamp;
        try { stamp = JsonSerializer.Deserialize<SnapshotStamp>(json, JsonOptions); }
        catch (Exception ex) { Log("discarded - unreadable stamp: " + ex.Message); return null; }
        // A JSON null literal deserializes to null and is treated like an empty stamp.
        if (stamp == null) return null;
        if (!stamp.IsCompatibleWithCurrentBuild(out var why))
        {
            Log("discarded - " + why);
            return null;
        }

        return stamp;
    }

    private void Log(string message)
    {
        Console.WriteLine("[lcc-snapshot] " + message);
        _log.Add(message);
        // The task is discarded so logging never waits on the browser; only a synchronous throw is
        // caught here.
        try { _ = _js.InvokeVoidAsync("console.log", "[lcc-snapshot] " + message); }
        catch { /* the circuit may already be going down */ }
    }

    private sealed record SnapshotRecord(string Meta, byte[] Bytes);

    /// <summary>Reply from lccSnapshotWrite. Ok is the definition of saved.</summary>
    private sealed record WriteResult(bool Ok, string Error, long Bytes);
}
