namespace NorriLor.Core;

public sealed record HelpTocGroup(string Title, IReadOnlyList<string> Contexts);

/// <summary>
/// Configuration for a help instance. Fully app-agnostic: contexts, TOC, FAQ context, content
/// source, AI providers (optional), UI strings and whether the
/// editorial toolbar shows (display vs authoring mode).
/// </summary>
public sealed class HelpOptions
{
    /// <summary>Content source, resolved from DI.</summary>
    public Func<IServiceProvider, IHelpContentSource>? ContentSource { get; set; }

    /// <summary>Route path → context token (e.g. "/admin/email" → "admin/email").
    /// Return null to use the route itself (a blank route falls back to SharedContext).</summary>
    public Func<string, string?>? ContextFromRoute { get; set; }

    public Func<string, string, string?>? EditPageUrl { get; set; }

    public Func<string, string?>? RouteForUiAnchor { get; set; }

    public Func<string, string?>? RouteForContext { get; set; }

    /// <summary>Route for a ui-anchor, falling back to the route for its context.</summary>
    public string? ResolveRoute(string uiAnchor, string context) =>
        RouteForUiAnchor?.Invoke(uiAnchor) ?? RouteForContext?.Invoke(context);

    public Func<IServiceProvider, HelpStrings>? Strings { get; set; }

    public HelpStrings ResolveStrings(IServiceProvider services)
    {
        var strings = Strings?.Invoke(services);
        if (strings is null)
        {
            strings = HelpStrings.Danish with { Title = Title };
        }
        return strings;
    }

    public HelpDisplayMode Display { get; set; }

    public bool Authoring { get; set; }

    public bool Guides { get; set; }

    public Func<IServiceProvider, IEmbeddingProvider>? EmbeddingProvider { get; set; }

    public Func<IServiceProvider, IChatProvider>? ChatProvider { get; set; }

    public Func<IServiceProvider, IPendingHelpStore>? PendingStore { get; set; }

    public string ResolveContext(string route)
    {
        var context = ContextFromRoute?.Invoke(route)
            ?? (string.IsNullOrWhiteSpace(route) ? SharedContext : route);
        return HelpDocumentParser.NormalizeContext(context);
    }

    public string? Version { get; set; } = "";

    /// <summary>Content language.</summary>
    public string Language { get; set; } = "da";

    /// <summary>All contexts incl. shared & faq.</summary>
    public IList<string> Contexts { get; } = new List<string>();

    /// <summary>Context whose chunks form the quick-FAQ (default "faq").</summary>
    public string FaqContext { get; set; } = "faq";

    /// <summary>TOC tabs. Each lists the doc contexts shown.</summary>
    public IList<HelpTocGroup> Toc { get; } = new List<HelpTocGroup>();

    public string SharedContext { get; set; } = "shared";

    /// <summary>Guide host. Resolved from DI.</summary>
    public Func<IServiceProvider, IGuideHost>? GuideHost { get; set; }

    /// <summary>Persists which guides each user has completed. Resolved from DI.</summary>
    public Func<IServiceProvider, IGuideProgressStore>? GuideProgressStore { get; set; }

    /// <summary>The app's guide JSON store. Resolved from DI.</summary>
    public Func<IServiceProvider, IGuideStore>? GuideStore { get; set; }

    /// <summary>Label of the drawer's synthetic "Guides" tab.</summary>
    public string GuidesGroupTitle { get; set; } = "Guides";

    /// <summary>Finder title.</summary>
    public string Title { get; set; } = "Hjælp";

    public string DrawerWidth { get; set; } = "440px";
}
