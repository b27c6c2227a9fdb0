namespace AlvaNor.Services
{
    /// <summary>Key/value store for UI preferences (language, theme, dark mode, guides done).</summary>
    public interface IUiPrefsStore
    {
        string? Get(string key);

        Task SetAsync(string key, string value);
    }
}
