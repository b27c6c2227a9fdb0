/*
 * Shows the shared snapshot log as read-only text in a paper panel, with a title, a copy button
 * and a clear button above it. At initialisation the component subscribes to the log's Changed
 * event and re-renders whenever it fires. Dispose removes that handler again. The render tree is
 * built by hand: BuildRenderTree lays out the header row and the text area, and RenderHeader fills
 * the header row.
 */
using AlvaNor.Services;
using SolvaVel.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using MudBlazor;

namespace LcComponents;

/// <summary>
/// Container for the snapshot request/response log. It owns UI behavior
/// only: rendering <see cref="SnapshotLog" /> and wiring copy/clear buttons.
/// </summary>
public class SnapshotLogPanel : ComponentBase, IDisposable
{
    /// <summary>
    /// SVG path markup passed unchanged as the Icon parameter of the copy button.
    /// </summary>
    private const string CopyIcon =
        "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M16 1H4c-1.1 0-2 .9-2 2v14h2V3h12V1zm3 4H8c-1.1 0-2 .9-2 2v14c0 1.1.9 2 2 2h11c1.1 0 2-.9 2-2V7c0-1.1-.9-2-2-2zm0 16H8V7h11v14z\"/>";

    /// <summary>
    /// SVG path markup passed unchanged as the Icon parameter of the clear button.
    /// </summary>
    private const string ClearIcon =
        "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M15 16h4v2h-4zm0-8h7v2h-7zm0 4h6v2h-6zM3 18c0 1.1.9 2 2 2h6c1.1 0 2-.9 2-2V8H3v10zm2-8h6v8H5v-8zm5-6H6L5 5H2v2h12V5h-3z\"/>";

    /// <summary>
    /// The flex:1 1 auto rule lets the text area take the height left below the header when the
    /// outer Style is a flex column, as the default is. Pre-wrap keeps the log's line breaks and
    /// wraps long lines.
    /// </summary>
    private const string TextAreaStyle =
        "flex:1 1 auto;width:100%;box-sizing:border-box;resize:none;padding:6px 8px;\n" +
        "                     font-family:ui-monospace,SFMono-Regular,Consolas,monospace;font-size:0.7rem;\n" +
        "                     line-height:1.4;white-space:pre-wrap;word-break:break-word;overflow-y:auto;overflow-x:hidden;\n" +
        "                     border:1px solid var(--mud-palette-lines-inputs);border-radius:4px;\n" +
        "                     background:var(--mud-palette-background-gray);color:var(--mud-palette-text-primary);";

    /// <summary>Outer panel class; pages already provide spacing from their surrounding layout.</summary>
    [Parameter] public string Class { get; set; } = "mt-4 pa-2";

    /// <summary>Inner panel style chosen by the page: compact drawer, console drawer, or embedded expansion.</summary>
    [Parameter]
    public string Style { get; set; } = "flex:1 1 auto;min-height:150px;display:flex;flex-direction:column;overflow:hidden;";

    [Inject] private IClipboardService clipboard { get; set; } = default!;
    [Inject] private SnapshotLog snapshotLog { get; set; } = default!;
    [Inject] private IStringLocalizer<SolvaVel.Resources.ResourceFiles.AppResources> localizer { get; set; } = default!;

    protected override void OnInitialized()
    {
        // Each subscription here must be matched by the unsubscription in Dispose.
        snapshotLog.Changed += OnSnapshotLogChanged;
    }

    /// <summary>
    /// InvokeAsync sends the re-render through the renderer's dispatcher, so the log may raise
    /// Changed from any thread. The returned task is discarded.
    /// </summary>
    private void OnSnapshotLogChanged() => InvokeAsync(StateHasChanged);

    /// <summary>
    /// Copies whatever text the log holds at the moment of the click.
    /// </summary>
    private void CopySnapshotLog() => clipboard.WriteTextToClipboard(snapshotLog.Text);

    /// <summary>Drops the subscription so the singleton log does not keep this page's component alive.</summary>
    public void Dispose() => snapshotLog.Changed -= OnSnapshotLogChanged;

    /// <summary>
    /// The sequence numbers are fixed literals so that the diff can match frames between renders;
    /// keep each one unique and stable when editing.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudPaper>(0);
        builder.AddComponentParameter(1, nameof(MudPaper.Class), Class);
        builder.AddComponentParameter(2, nameof(MudPaper.Style), Style);
        builder.AddComponentParameter(3, nameof(MudPaper.ChildContent), (RenderFragment)(paper =>
        {
            paper.OpenComponent<MudStack>(4);
            paper.AddComponentParameter(5, nameof(MudStack.Row), true);
            paper.AddComponentParameter(6, nameof(MudStack.Justify), (Justify?)Justify.SpaceBetween);
            paper.AddComponentParameter(7, nameof(MudStack.AlignItems), (AlignItems?)AlignItems.Center);
            paper.AddComponentParameter(8, nameof(MudStack.Class), "pa-2");
            paper.AddComponentParameter(9, nameof(MudStack.ChildContent), (RenderFragment)RenderHeader);
            paper.CloseComponent();

            paper.OpenElement(32, "textarea");
            paper.AddAttribute(33, "readonly");
            paper.AddAttribute(34, "spellcheck", "false");
            paper.AddAttribute(35, "style", TextAreaStyle);
            // An empty log shows a localised placeholder instead of its text, so the placeholder
            // never ends up in a copy.
            paper.AddContent(36, snapshotLog.Count == 0 ? localizer["SnapshotLogEmpty"].Value : snapshotLog.Text);
            paper.CloseElement();
        }));
        builder.CloseComponent();
    }

    /// <summary>Title on the left, copy and clear buttons on the right.</summary>
    private void RenderHeader(RenderTreeBuilder header)
    {
        header.OpenComponent<MudText>(10);
        header.AddComponentParameter(11, nameof(MudText.Color), MudBlazor.Color.Primary);
        header.AddComponentParameter(12, nameof(MudText.Typo), Typo.h3);
        // The cast uses the LocalizedString conversion to its string value.
        header.AddComponentParameter(13, nameof(MudText.ChildContent),
            (RenderFragment)(title => title.AddContent(14, (string)localizer["SnapshotLogTitle"])));
        header.CloseComponent();

        header.OpenComponent<MudStack>(16);
        header.AddComponentParameter(17, nameof(MudStack.Row), true);
        header.AddComponentParameter(18, nameof(MudStack.Spacing), 0);
        header.AddComponentParameter(19, nameof(MudStack.ChildContent), (RenderFragment)(buttons =>
        {
            buttons.OpenComponent<MudIconButton>(20);
            buttons.AddComponentParameter(21, "Icon", CopyIcon);
            buttons.AddComponentParameter(22, "Size", Size.Small);
            buttons.AddComponentParameter(23, "Title", localizer["SnapshotLogCopy"].Value);
            // Because the callback's receiver is this component, Blazor re-renders the panel after
            // the handler returns.
            buttons.AddComponentParameter(24, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, CopySnapshotLog));
            buttons.CloseComponent();

            buttons.OpenComponent<MudIconButton>(26);
            buttons.AddComponentParameter(27, "Icon", ClearIcon);
            buttons.AddComponentParameter(28, "Size", Size.Small);
            buttons.AddComponentParameter(29, "Title", localizer["SnapshotLogClear"].Value);
            // The lambda reads the injected log when clicked; any text refresh then comes from the
            // same re-render or from the Changed handler.
            buttons.AddComponentParameter(30, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => snapshotLog.Clear()));
            buttons.CloseComponent();
        }));
        header.CloseComponent();
    }
}
