namespace LcComponents
{
    /// <summary>Synchronous key/value settings store (recent files, import memory and the like).</summary>
    public interface IPersistanceService
    {
        void WriteString(string key, string val);

        string? ReadString(string key, string? fallbackvalue);

        T? ReadObject<T>(string key);

        void WriteObject<T>(string key, T obj);
    }
}
