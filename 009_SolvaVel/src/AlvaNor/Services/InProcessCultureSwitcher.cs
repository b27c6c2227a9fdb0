namespace AlvaNor.Services
{
    /// <summary>
    /// In-process implementation: the UI language is applied to the current process
    /// and stored in the UI preferences; the app is not reloaded.
    /// </summary>
    public sealed class InProcessCultureSwitcher : ICultureSwitcher
    {
        private readonly IUiPrefsStore _uiPrefs;

        public InProcessCultureSwitcher(IUiPrefsStore uiPrefs)
        {
            _uiPrefs = uiPrefs;
        }

        public bool ReloadsApp => false;

        /// <summary>
        /// Normalizing first means the stored value is always "da-DK" or "en-US". The culture is
        /// applied before the preference is written, so a failing store still leaves the new
        /// language active.
        /// </summary>
        public Task SwitchAsync(string cultureName)
        {
            var target = LccCulture.Normalize(cultureName);
            LccCulture.Set(target);
            return _uiPrefs.SetAsync("lccbygguilanguage", target);
        }
    }
}
