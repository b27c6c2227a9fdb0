using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

using MudBlazor;

namespace LcComponents;

/// <summary>
/// The card of the landing pages (prerequisites, dashboards): a title, a secondary line, an open button that
/// navigates to the page, and an optional description, in the style of the libraries' landing; and the alert such a
/// page shows while no project is open.
/// </summary>
internal static class LandingCard
{
    private const string OpenIcon = "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><path d=\"M22,12c0-5.52-4.48-10-10-10C6.48,2,2,6.48,2,12s4.48,10,10,10C17.52,22,22,17.52,22,12z M4,12c0-4.42,3.58-8,8-8 c4.42,0,8,3.58,8,8s-3.58,8-8,8C7.58,20,4,16.42,4,12z M16,12l-4,4l-1.41-1.41L12.17,13H8v-2h4.17l-1.59-1.59L12,8L16,12z\"/></g>";

    public static void Build(RenderTreeBuilder builder, object receiver, NavigationManager navigation, int md,
        string title, string text, string route, bool enabled = true, string? html = null)
    {
        builder.OpenComponent<MudItem>(0);
        builder.AddComponentParameter(1, "md", md);
        builder.AddComponentParameter(2, "xs", 12);
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(item =>
        {
            item.OpenComponent<MudCard>(4);
            item.AddAttribute(5, "ChildContent", (RenderFragment)(card =>
            {
                card.OpenComponent<MudCardHeader>(6);
                card.AddAttribute(7, "CardHeaderContent", (RenderFragment)(header =>
                {
                    header.OpenComponent<MudText>(8);
                    header.AddComponentParameter(9, "Typo", Typo.h3);
                    header.AddAttribute(10, "ChildContent", (RenderFragment)(t => t.AddContent(11, title)));
                    header.CloseComponent();

                    header.OpenComponent<MudText>(12);
                    header.AddComponentParameter(13, "Typo", Typo.body2);
                    header.AddComponentParameter(14, "Class", "mud-text-secondary");
                    header.AddAttribute(15, "ChildContent", (RenderFragment)(t => t.AddContent(16, text)));
                    header.CloseComponent();
                }));
                card.AddAttribute(17, "CardHeaderActions", (RenderFragment)(actions =>
                {
                    actions.OpenComponent<MudIconButton>(18);
                    actions.AddComponentParameter(19, "Icon", OpenIcon);
                    actions.AddComponentParameter(20, "Size", Size.Large);
                    actions.AddComponentParameter(21, "Color", Color.Secondary);
                    actions.AddComponentParameter(22, "Disabled", !enabled);
                    actions.AddComponentParameter(23, "aria-label", title);
                    actions.AddComponentParameter(24, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(receiver, () => navigation.NavigateTo(route, false, false)));
                    actions.CloseComponent();
                }));
                card.CloseComponent();

                if (!string.IsNullOrEmpty(html))
                {
                    card.OpenComponent<MudCardContent>(25);
                    card.AddAttribute(26, "ChildContent", (RenderFragment)(content =>
                    {
                        content.OpenComponent<MudText>(27);
                        content.AddAttribute(28, "ChildContent", (RenderFragment)(t => t.AddContent(29, (MarkupString)html)));
                        content.CloseComponent();
                    }));
                    card.CloseComponent();
                }
            }));
            item.CloseComponent();
        }));
        builder.CloseComponent();
    }

    public static void NoProject(RenderTreeBuilder builder, string text)
    {
        builder.OpenComponent<MudAlert>(0);
        builder.AddComponentParameter(1, "Severity", Severity.Info);
        builder.AddComponentParameter(2, "Class", "ma-4");
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(alert => alert.AddContent(4, text)));
        builder.CloseComponent();
    }
}
