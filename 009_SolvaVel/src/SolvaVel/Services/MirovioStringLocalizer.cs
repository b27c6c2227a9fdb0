using Microsoft.Extensions.Localization;
using System.Globalization;
using System.Resources;

namespace AlvaNor.Services
{
    /// <summary>
    /// Localizes UI strings. <typeparamref name="T"/> is a string-table type whose generated
    /// <c>ResourceManager</c> holds the strings. The active
    /// culture is <see cref="LccCulture.UiCulture"/>.
    ///
    /// <para><b>Tolerant of missing resources.</b> <see cref="ProbeResources"/> eagerly loads the
    /// invariant resource set once and, if the table is absent, every lookup falls back to the
    /// neutral name instead of throwing.</para>
    /// </summary>
    public sealed class LccStringLocalizer<T> : IStringLocalizer<T>
    {
        /// <summary>
        /// Static per T, so all instances for one string table share one ResourceManager.
        /// IgnoreCase makes key lookup case-insensitive.
        /// </summary>
        private static readonly ResourceManager Resources = new(typeof(T)) { IgnoreCase = true };

        // false means no table was found: short-circuit every lookup to the neutral name.
        private static readonly bool HasResources = ProbeResources();

        // Eagerly force-load the invariant resource set
        private static bool ProbeResources()
        {
            // Runs once per T; the result is fixed for the process lifetime. A type with no
            // embedded neutral resources throws and yields false.
            try { return Resources.GetResourceSet(CultureInfo.InvariantCulture, true, true) is not null; }
            catch (MissingManifestResourceException) { return false; }
        }

        // Cultures are resolved via LccCulture.Culture/UiCulture (the explicitly-set culture).
        public LocalizedString this[string name]
        {
            get
            {
                var text = Lookup(name);
                // A missing key returns the name itself as the value, with ResourceNotFound set.
                return new LocalizedString(name, text ?? name, resourceNotFound: text is null);
            }
        }

        // Formats the string with the arguments, using the selected culture.
        public LocalizedString this[string name, params object[] arguments]
        {
            get
            {
                var text = Lookup(name);
                // The string is looked up in UiCulture but formatted with Culture; the two differ
                // only when no override is set. Placeholders beyond the given arguments make
                // string.Format throw.
                var value = string.Format(LccCulture.Culture, text ?? name, arguments);
                return new LocalizedString(name, value, resourceNotFound: text is null);
            }
        }

        // All strings for the selected culture: an empty enumerable when no
        // table is present.
        public IEnumerable<LocalizedString> GetAllStrings(bool includeParentCultures)
        {
            // This is an iterator, so these checks run only when the result is enumerated, not
            // when the method is called.
            if (!HasResources) yield break;

            ResourceSet? set;
            try
            {
                // includeParentCultures is passed as tryParents; with false, a culture without its
                // own set yields nothing.
                set = Resources.GetResourceSet(LccCulture.UiCulture, true, includeParentCultures);
            }
            catch (MissingManifestResourceException)
            {
                // The type has no resource file at all.
                yield break;
            }
            if (set is null) yield break;

            // every entry of the set becomes a localized string
            foreach (System.Collections.DictionaryEntry entry in set)
            {
                if (entry.Key.ToString() is not { } key) continue;
                // A null value falls back to the key but is still reported as found.
                yield return new LocalizedString(key, entry.Value?.ToString() ?? key, false);
            }
        }

        // Null = "not found"; the indexers fall back to the neutral name themselves.
        private static string? Lookup(string name)
        {
            if (!HasResources) return null;
            // GetString returns null when the key is missing from the culture and all its parents.
            try { return Resources.GetString(name, LccCulture.UiCulture); }
            catch (MissingManifestResourceException) { return null; }
        }
    }
}
