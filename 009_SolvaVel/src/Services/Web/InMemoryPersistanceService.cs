/*
 * Keeps strings in a concurrent dictionary. Objects are stored as JSON text, so each ReadObject
 * call deserializes a new instance.
 */
using System.Collections.Concurrent;
using System.Text.Json;

using LcComponents;

namespace SolvaVel.Services.Web;

/// <summary>
/// Synchronous key/value store backed by a <see cref="ConcurrentDictionary{TKey,TValue}"/>.
/// Avoids needing JS interop; lost on page reload.
/// </summary>
public class InMemoryPersistanceService : IPersistanceService
{
    private readonly ConcurrentDictionary<string, string> _store = new();

    public void WriteString(string key, string val)
    {
        _store[key] = val;
    }

    public string? ReadString(string key, string? fallbackvalue)
    {
        return _store.TryGetValue(key, out string? v) ? v : fallbackvalue;
    }

    public T? ReadObject<T>(string key)
    {
        // A missing key or an empty stored string returns default(T) without deserializing.
        if (!_store.TryGetValue(key, out string? json) || string.IsNullOrEmpty(json))
        {
            return default;
        }

        return JsonSerializer.Deserialize<T>(json);
    }

    public void WriteObject<T>(string key, T obj)
    {
        // Overwrites any value already stored under the key.
        _store[key] = JsonSerializer.Serialize(obj);
    }
}
