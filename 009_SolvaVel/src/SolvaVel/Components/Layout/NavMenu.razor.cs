using System;
using System.Linq;
using AlvaNor.Services;
using SolvaVel.Resources.ResourceFiles;
using SolvaVel.Services;
using LcServices;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.Extensions.Localization;

namespace LcComponents
{
  public partial class NavMenu : ComponentBase, IDisposable
  {
    [Inject] private SmartLocalizationService smartLocalizer { get; set; }
    [Inject] private ViewCatalogService catalog { get; set; }
    [Inject] private LcProjectService projectService { get; set; }
    [Inject] private IStringLocalizer<AppResources> localizer { get; set; }
    [Inject] private NavigationManager NavigationManager { get; set; }

    // Den aktuelle rute i form af første segment: det styrer, hvilken gren menuen skal vise
    private string[] _segments = [];
    private string _first = "";

    private bool InPrerequisites => _first is "prerequisites" or "library" or "developmentsets" or "impactscenarios" or "shadowpricescenarios" or "maintenanceprerequisites";
    private bool InAlternatives => _first is "alternatives" or "alternative";
    private bool InViews => _first is "visninger" or "visning";
    private bool InDashboards => _first == "results";

    // Gruppepunkterne ligger kun under det aabne alternativ - det er derfor, ruten
    // skal klares foer menuen kan styre foldningen.
    private string OpenAlternativeKey => _first == "alternative" && _segments.Length > 1 ? _segments[1] : null;

    // Rodpunktet for den aabne gren faar en ekstra klasse, saa det kan fremhaeves.
    private string ParentClass(bool inBranch) => inBranch ? "lcc-nav-parent lcc-nav-parent-active" : "lcc-nav-parent";

    // Alternativerne skal ikke alle fremhaeves: kun det aabne - og kun naar man
    // staar paa en af dets gruppesider (fx /alternative/<noegle>/<gruppe>). Paa
    // alternativets egen rute vaelges der ingen gruppe.
    private bool OnGroupPage => _first == "alternative" && _segments.Length > 2;

    private string AlternativeClass(bool openAlternative) =>
        openAlternative && OnGroupPage ? "lcc-nav-parent lcc-nav-ancestor" : "lcc-nav-parent";

    // Vedligeholdelses-dashboardet er kun aktivt, naar der findes en vedligeholdelsesversion
    private bool HasMaintenanceVersions => projectService.HasProject && projectService.Project.Versions.Children.OfType<LcModel.LcVersion>().Any(v => !string.IsNullOrEmpty(v.MaintenanceCalculationType));

    protected override void OnInitialized()
    {
      NavigationManager.LocationChanged += HandleLocationChanged;
      // LocationChanged only fires on later navigations, so the starting route is read here.
      SetRoute(NavigationManager.ToBaseRelativePath(NavigationManager.Uri));
    }

    private void HandleLocationChanged(object sender, LocationChangedEventArgs e)
    {
      SetRoute(NavigationManager.ToBaseRelativePath(e.Location));
      // LocationChanged can be raised outside the renderer's context, so the re-render is
      // dispatched through InvokeAsync.
      InvokeAsync(StateHasChanged);
    }

    private void SetRoute(string route)
    {
      // Query and fragment are cut off before splitting, so "alternative/a1/g2?tab=3" yields the
      // segments alternative, a1 and g2, and "results#top" still counts as results.
      var hash = route.IndexOfAny(['?', '#']);
      if (hash >= 0) route = route.Substring(0, hash);

      _segments = route.Split('/', StringSplitOptions.RemoveEmptyEntries);
      // Only the first segment is lowercased for the branch checks; the alternative key keeps its
      // case. An empty route gives "", so no branch is open.
      _first = _segments.Length > 0 ? _segments[0].ToLowerInvariant() : "";
    }

    public void Dispose()
    {
      // Must match the subscription in OnInitialized, or the handler keeps running after the menu
      // is gone.
      NavigationManager.LocationChanged -= HandleLocationChanged;
    }

    public void UpdateState()
    {
      StateHasChanged(); // Handles the update from other components
    }
  }
}
