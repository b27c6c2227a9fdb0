/*
 * Declares the UI's color lookups: hex strings by tone and index or by name, a MudBlazor color and
 * an icon, and inline CSS styles picked by inherited or modified flags, with a try-variant for
 * name lookup.
 */
using MudBlazor;

namespace AlvaNor.Services;

public interface IAppColorService
{
    string GetHexColor(AppColorService.ColorTone tone, int index);

    Color IsInheritedColor(bool isInherited);
    string IsInheritedIcon(int source);

    string IsInheritedForgroundColorStyle(bool isInherited);

    string IsInheritedBackgroundColorStyle(bool isInherited);

    string IsIsModifiedBackgroundColorStyle(bool isModified);
    string IsIsModifiedForegroundColorStyle(bool isModified);
    string IsIsModifiedForegroundColorStyle(bool isModified, bool verifiedInSources);
    string GetHexColorForName(string name);
    bool TryGetHexColorForName(string name, out string color);
}
