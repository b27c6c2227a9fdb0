using LcServices;
using SolvaVel.Resources.ResourceFiles;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using Toolbelt.Blazor.HotKeys2;

namespace LcComponents
{
    /// <summary>
    /// Keyboard shortcuts to the main menu's pages: Alt+1 … Alt+8 open them in the menu's order.
    /// The pages that need a project are only reached when one is open. Renders nothing.
    /// </summary>
    public class NavigationShortcuts : ComponentBase, IDisposable
    {
        [Inject] private HotKeys HotKeys { get; set; } = null!;
        [Inject] private NavigationManager NavigationManager { get; set; } = null!;
        [Inject] private LcProjectService projectService { get; set; } = null!;
        [Inject] private IStringLocalizer<AppResources> localizer { get; set; } = null!;

        /// <summary>The menu's root items: route, text key, and whether the page needs a project.</summary>
        private static readonly (string Route, string Key, bool NeedsProject)[] Targets =
        [
            ("", "Start", false),
            ("project", "ProjectInformation", true),
            ("criteria", "Criteria", true),
            ("prerequisites", "Prerequisites", true),
            ("alternatives", "Alternatives", true),
            ("visninger", "Views", true),
            ("results/dashboards", "Dashboards", true),
            ("rapporter", "Reports", true),
        ];

        private HotKeysContext? hotKeysContext;

        protected override void OnInitialized()
        {
            var exclude = Exclude.InputText | Exclude.InputNonText | Exclude.TextArea;
            hotKeysContext = HotKeys.CreateContext();
            for (var i = 0; i < Targets.Length; i++)
            {
                var target = Targets[i];
                hotKeysContext.Add(ModCode.Alt, new Code($"Digit{i + 1}"), () => GoTo(target.Route, target.NeedsProject), localizer[target.Key], exclude);
            }
        }

        private void GoTo(string route, bool needsProject)
        {
            if (needsProject && !projectService.HasProject)
            {
                return;
            }
            NavigationManager.NavigateTo(route);
        }

        public void Dispose()
        {
            hotKeysContext?.Dispose();
        }
    }
}
