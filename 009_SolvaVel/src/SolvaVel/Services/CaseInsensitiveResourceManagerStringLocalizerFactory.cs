/*
 * Builds resource-manager localizers whose key lookups ignore case by setting IgnoreCase on each
 * localizer's private resource manager, reached through reflection. The field is looked up once
 * per factory. If it cannot be read as a ResourceManager, the localizer is returned unchanged.
 */
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System.Reflection;
using System.Resources;


namespace SolvaVel.Services;

/// <summary>
/// Makes resource lookups through string localizers ignore key case, by setting IgnoreCase on
/// ResourceManagerStringLocalizer's private resource manager.
/// </summary>
public class CaseInsensitiveResourceManagerStringLocalizerFactory : ResourceManagerStringLocalizerFactory
{
    private readonly FieldInfo _field = typeof(ResourceManagerStringLocalizer)
        .GetField("_resourceManager", BindingFlags.NonPublic | BindingFlags.Instance)!;

    public CaseInsensitiveResourceManagerStringLocalizerFactory(
        IOptions<LocalizationOptions> localizationOptions,
        ILoggerFactory loggerFactory)
        : base(localizationOptions, loggerFactory) { }

    /// <summary>
    /// The base method builds the localizer first. Only afterwards is IgnoreCase switched on, so
    /// "save" and "Save" resolve to the same entry.
    /// </summary>
    protected override ResourceManagerStringLocalizer CreateResourceManagerStringLocalizer(
        Assembly assembly, string baseName)
    {
        var localizer = base.CreateResourceManagerStringLocalizer(assembly, baseName);
        if (_field == null) return localizer;
        if (_field.GetValue(localizer) is ResourceManager rm)
            rm.IgnoreCase = true;
        return localizer;
    }
}
