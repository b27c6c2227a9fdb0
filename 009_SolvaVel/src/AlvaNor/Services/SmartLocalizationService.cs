using Microsoft.Extensions.Localization;

namespace AlvaNor.Services;

/// <summary>
/// Localizes words by the row names.
/// </summary>
public class SmartLocalizationService
{
    /// <summary>
    /// Every lookup goes to the RowNames table; the LocalizedString converts implicitly to its
    /// Value.
    /// </summary>
    private IStringLocalizer<RowNames> _fallbacklocalizer;

    public SmartLocalizationService(IStringLocalizer<RowNames> fallbacklocalizer)
    {
        _fallbacklocalizer = fallbacklocalizer;
    }

    /// <summary>
    ///  if we can localize the word...
    /// </summary>
    public string this[string intext] => _fallbacklocalizer[intext];
}
