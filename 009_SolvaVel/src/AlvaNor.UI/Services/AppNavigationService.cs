/*
 * Keeps an in-app back/forward history and sends every navigation through a same-origin check.
 * AddPageToHistory pushes each arrived-at location onto a back stack whose top is the current
 * page. GoBack and GoForward move entries between the back and forward stacks and queue their
 * target, so the next AddPageToHistory call can tell history moves from fresh navigations; only
 * fresh ones clear the forward stack. GetGoUpUri maps the current route to a fixed parent.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using SolvaVel.Resources.ResourceFiles;
using SolvaVel.Services;


namespace AlvaNor.Services
{
    public class AppNavigationService (IStringLocalizer<AppResources> localizer)
    {
        #region Privat

        private const int MaxLocaltionStackDepth = 50;

        private readonly IStringLocalizer<AppResources> localizer = localizer;

        /// <summary>
        /// The top of previousPages is the current page, so going back needs at least two entries.
        /// nextPages holds pages left by GoBack until a fresh navigation clears them.
        /// </summary>
        private Stack<string> previousPages = new Stack<string>();
        private Stack<string> nextPages = new Stack<string>();
        /// <summary>
        /// Targets of GoBack and GoForward waiting to be matched by AddPageToHistory; a match marks
        /// the arrival as a history move.
        /// </summary>
        private readonly Queue<string> historyNavigations = new Queue<string>();
        #endregion

        public string CurrentLocation { get; set; } = "/";

        public AppNavigationService() : this(null) { }

        public void ReloadLastLocation(NavigationManager navigationManager) =>
            NavigateTo(navigationManager, CurrentLocation);

        /// <summary>
        /// NavigationManager resolves the relative result against the app's base URI, so "" opens
        /// the home page; a rejected location is silently dropped.
        /// </summary>
        public void NavigateTo (NavigationManager navigationManager, string location, bool forceReload = false) {
            var within = WithinApp (location);
            if (within == null) return; // external: refuse
            navigationManager.NavigateTo(within, forceReload);
        }

        /// <summary>
        /// Validates that <paramref name="location"/> targets the application. Returns the
        /// app-relative path to navigate to, or <c>null</c> if it is a cross-origin location.
        /// Catches odd-number-of-slashes schemes (<c>https:/host</c>, <c>https:///host</c>) that
        /// Blazor's own guard misses on JS-reported locations.
        /// </summary>
        public static string WithinApp(string location) {
            if (location == null) return null;
            var path = location.Trim();
            // A blank location maps to "", the app root, rather than being rejected.
            if (path.Length == 0) return "";
            // Anything carrying a scheme ("://") or a protocol-relative prefix is cross-origin.
            if (path.Contains("://", StringComparison.Ordinal)) return null;
            if (path.StartsWith("//", StringComparison.Ordinal)) return null;
            // Strip ALL leading slashes + relative markers: a user entering "/xxx" must
            // behave identically to "xxx", not produce "https://host//xxx".
            path = path.TrimStart('/');
            while (path.StartsWith("./", StringComparison.Ordinal)) path = path[2..];
            // A colon before the first '/', '?' or '#' marks a scheme such as "mailto:x" or
            // "https:/host" (colon at 5, slash at 6) and is refused; a later colon, as in "a/b:c",
            // is allowed.
            var colon = path.IndexOf(':');
            var delimiter = path.IndexOfAny(new[] { '/', '?', '#' });
            if (colon >= 0 && (delimiter < 0 || colon < delimiter)) return null;
            // Reject path traversal out of the app root.
            if (path.Split('?', 2)[0].Split('#', 2)[0].Split('/').Any(segment => segment == "..")) return null;
            return path;
        }

        public void AddPageToHistory(NavigationManager navigationManager) {
            var relativeUri = navigationManager.ToBaseRelativePath(navigationManager.Uri);
            var locationString = relativeUri.ToString();
            // An arrival equal to the queue head came from GoBack or GoForward, so it is dequeued
            // and the forward stack kept; any other arrival drops the pending queue and the
            // forward pages.
            if (historyNavigations.Count > 0 && historyNavigations.Peek() == locationString) historyNavigations.Dequeue();
            else { historyNavigations.Clear(); nextPages.Clear(); }
            previousPages.Push(locationString);
            CurrentLocation = locationString;
        }


        public string FriendlyLocation {
            get {
                // Example: segments results, tables, x give "results > tables > x" with each part
                // localized; a dashboards route gives "dashboard > " plus its last segment, and no
                // segments gives the projects label.
                var segments = ProjectRoutes.StripKeySegments(CurrentLocation);
                var friendlyLocation = "";
                if (segments.Any()) {
                    if (segments.Contains("dashboards")) {
                        friendlyLocation = $"{localizer[ "dashboard" ]} > ";
                        friendlyLocation += localizer[ segments.Last() ];
                    }
                    else {
                        if (segments.Contains("results")) {
                            friendlyLocation += localizer[ "results" ] + " > ";
                        }
                        if (segments.Contains("tables")) {
                            friendlyLocation += localizer[ "tables" ] + " > ";
                        }
                        if (segments.Contains("charts")) {
                            friendlyLocation += localizer[ "charts" ] + " > ";
                        }
                        friendlyLocation += localizer[ segments.Last() ];
                        if (segments.Contains("project")) {
                            friendlyLocation = localizer[ "ProjectInformation" ];
                        }
                    }
                }
                if (friendlyLocation == "") {
                    friendlyLocation = localizer[ "projects" ];
                }
                return friendlyLocation;
            }
        }

        public string GetGoBackUri () {
            if (previousPages.Count > 1) {
                // Stack enumeration starts at the top, so index 1 is the page before the current
                // one.
                return previousPages.ElementAt(1);
            }
            return null;
        }

        public string GetGoForwardUri () {
            return nextPages.FirstOrDefault();
        }

        public void GoBack (NavigationManager navigationManager) {
            var url = previousPages.FirstOrDefault() ?? "/";
            if (previousPages.Count > 1) {
                // Example: back stack C,B,A with C current becomes A, with C on the forward stack;
                // B is popped here and pushed again by AddPageToHistory on arrival, giving B,A.
                nextPages.Push(previousPages.Pop());
                url = previousPages.Pop();
                historyNavigations.Enqueue(url);
                NavigateTo(navigationManager, url);
            }
        }

        public void GoForward (NavigationManager navigationManager) {
            var url = nextPages.FirstOrDefault() ?? "/";
            if (nextPages.Any()) {
                // With forward stack C, C is popped and queued; on arrival AddPageToHistory pushes
                // it onto the back stack and keeps any remaining forward pages.
                url = nextPages.Pop();
                historyNavigations.Enqueue(url);
                NavigateTo(navigationManager, url);
            }
        }

        public bool CantGoUp => GetGoUpUri() == null;

        public bool CanGoForward => nextPages.Any();
        public bool CantGoForward => !CanGoForward;
        public bool CanGoBack => previousPages.Count > 1;
        public bool CantGoBack => !CanGoBack;


        /// <summary>
        /// Up targets are not queued in historyNavigations, so when AddPageToHistory records them
        /// they count as fresh navigations.
        /// </summary>
        public void GoUp (NavigationManager navigationManager) {
            var newLocation = GetGoUpUri();
            if (newLocation != null) {
                NavigateTo(navigationManager, newLocation);
            }
        }
        

        /// <summary>
        /// Parents come from a fixed table on the slash-trimmed location: "" has none; alternatives
        /// and reports go to ""; report/… goes to reports; visning/… goes to visninger, and
        /// visninger to alternatives; results/dashboards goes to alternatives, deeper dashboard
        /// routes to results/dashboards; anything else goes to alternatives.
        /// </summary>
        public string GetGoUpUri () {
            var newLocation = CurrentLocation.Trim('/');
            if (newLocation == "") return null;
            if (newLocation == "alternatives") return "";

            if (newLocation == "reports") return "";
            var route = newLocation.Split('/');
            if (route[0] == "report") return "reports";
            if (route[0] == "visning") return "visninger";

            if (newLocation == "visninger") return "alternatives";

            if (route[0] == "results" && route.Length >= 2 && route[1] == "dashboards") {
                return route.Length <= 2 ? "alternatives" : "results/dashboards";
            }
            if (route[0] == "alternative") {
                // Drops the last two segments, e.g. "alternative/1/group/2" becomes
                // "alternative/1".
                return route.Length <= 2 ? "alternatives" : String.Join('/', route[..^2]);
            }
            return "alternatives";
        }
    }
}
