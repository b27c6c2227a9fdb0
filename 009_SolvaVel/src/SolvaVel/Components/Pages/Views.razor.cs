/*
 * Lists the catalog's view definitions, filters them by search text, and navigates to the chosen
 * view, refreshing the set of views with data whenever parameters are set.
 */
using SolvaVel.Services;
using SolvaVel.Resources.ResourceFiles;
using LcModel;
using LcServices;
using LcViews;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using MudBlazor;

namespace LcComponents;

public partial class Views
{
    [Inject]
    private NavigationManager nav { get; set; } = null!;

    [Inject]
    private ViewCatalogService catalog { get; set; } = null!;

    [Inject]
    private IStringLocalizer<AppResources> localizer { get; set; } = null!;

    [Inject]
    private LcProjectService projectService { get; set; } = null!;

    private string? _search;

    private IReadOnlySet<string> _withData = new HashSet<string>();

    protected override void OnParametersSet()
    {
        // Reloaded on every parameter change, so the set reflects the catalog at that moment.
        _withData = catalog.ViewsWithData();
    }

    private IEnumerable<ViewDefinition> Matching()
    {
        var all = catalog.All();
        // Empty or whitespace-only search text returns every view unfiltered.
        if (string.IsNullOrWhiteSpace(_search))
        {
            return all;
        }
        // Matches on display name or description, ignoring case under the current culture; a null
        // description counts as no match.
        return all.Where(v => catalog.DisplayName(v).Contains(_search, StringComparison.CurrentCultureIgnoreCase)
            || (v.Description?.Contains(_search, StringComparison.CurrentCultureIgnoreCase) ?? false));
    }

    private void Open(ViewDefinition view)
    {
        // A relative path, resolved against the app's base URI.
        nav.NavigateTo("visning/" + view.Id);
    }
}
