using LcComponents;

namespace AlvaNor.Services
{
    /// <summary>
    /// IUiPrefsStore backed by the persistence service, so UI preferences such as
    /// the language choice survive restarts.
    /// </summary>
    public sealed class PersistanceUiPrefsStore : IUiPrefsStore
    {
        private readonly IPersistanceService _persistance;

        public PersistanceUiPrefsStore(IPersistanceService persistance)
        {
            _persistance = persistance;
        }

        public string? Get(string key)
        {
            // A missing key and a stored empty string both come back as null and cannot be told
            // apart.
            var value = _persistance.ReadString(key, "");
            return string.IsNullOrEmpty(value) ? null : value;
        }

        public Task SetAsync(string key, string value)
        {
            // Null is stored as "", which Get then returns as null. The write is synchronous, so
            // the task is already completed.
            _persistance.WriteString(key, value ?? "");
            return Task.CompletedTask;
        }
    }
}
