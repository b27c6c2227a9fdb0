using System.Globalization;

namespace AlvaNor.Services
{
    public static class LccCulture
    {
        // Canonical culture names.
        public const string Danish = "da-DK";
        public const string English = "en-US";

        public const string ReloadMarkerKey = "mirovio_sprogskifte";

        // optional explicit override of the culture the value providers read.
        // Set via Set(); leave null to mirror whatever the ambient
        // CultureInfo.CurrentCulture happens to be.
        private static CultureInfo? _override;

        // the explicitly set culture, or null
        public static CultureInfo? Override => _override;

        // the explicitly set culture, or the ambient one otherwise
        public static CultureInfo Culture => _override ?? CultureInfo.CurrentCulture;
        /// <summary>
        /// Set assigns the same culture to both, so an override makes Culture and UiCulture equal.
        /// </summary>
        public static CultureInfo UiCulture => _override ?? CultureInfo.CurrentUICulture;

        // Two-letter ISO code of the active UI language ("da" / "en").
        public static string Language => UiCulture.TwoLetterISOLanguageName;

        // The languages the application supports.
        public static readonly IReadOnlyList<string> Supported = [Danish, English];

        // Fold an arbitrary stored culture code into one of the supported cultures.
        // Anything that isn't clearly English becomes Danish.
        public static string Normalize(string name)
        {
            // Examples: "" becomes da-DK, "en-GB" and "EN" become en-US, and "de-DE" becomes
            // da-DK.
            if (string.IsNullOrWhiteSpace(name)) return Danish;
            if (name == English || name == Danish) return name;
            return name.StartsWith("en", StringComparison.OrdinalIgnoreCase) ? English : Danish;
        }

        // Set the explicit culture and make it the default for all threads.
        public static void Set(CultureInfo culture)
        {
            _override = culture;
            // These defaults only reach threads that have not set their own culture; reading
            // _override first keeps the value consistent there as well.
            CultureInfo.DefaultThreadCurrentCulture = culture;
            CultureInfo.DefaultThreadCurrentUICulture = culture;
        }

        /// <summary>
        /// The name is normalized first, so GetCultureInfo only ever receives a supported name.
        /// </summary>
        public static void Set(string name) => Set(CultureInfo.GetCultureInfo(Normalize(name)));

        // "Forget the explicit culture": subsequent code falls back to
        // the ambient CurrentCulture (drops the process-wide default too).
        public static void Reset()
        {
            _override = null;
            CultureInfo.DefaultThreadCurrentCulture = null;
            CultureInfo.DefaultThreadCurrentUICulture = null;
        }
    }
}
