/*
 * Shows a node's information text, either as read-only HTML or in a Markdown editor. On
 * initialization the stored HTML is converted to Markdown for the editor. In editable mode the
 * component also shows an optional name field bound to Node.Label and a paste button. The paste
 * button, or any custom toolbar button of the editor, reads the clipboard and appends
 * tab-separated text as a Markdown table. The editor's HTML output is held in HtmlString.
 */
using AlvaNor.Services;
using SolvaVel.Resources.ResourceFiles;
using LcModel;
using Markdig;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using MudBlazor;
using PSC.Blazor.Components.MarkdownEditor;
using PSC.Blazor.Components.MarkdownEditor.EventsArgs;
using ReverseMarkdown;


namespace LcComponents;

public class InformationSection : ComponentBase
{
    /// <summary>
    /// SVG path markup used as the paste button's icon.
    /// </summary>
    private const string PasteIcon =
        "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M19 2h-4.18C14.4.84 13.3 0 12 0S9.6.84 9.18 2H5c-1.1 0-2 .9-2 2v16c0 1.1.9 2 2 2h14c1.1 0 2-.9 2-2V4c0-1.1-.9-2-2-2zm-7 0c.55 0 1 .45 1 1s-.45 1-1 1-1-.45-1-1 .45-1 1-1zm7 18H5V4h2v3h10V4h2v16z\"/>";

    [Parameter] public bool IsEditable { get; set; }

    /// <summary>
    /// Captured when the editor is rendered, so it is set only in editable mode, where the paste
    /// button also appears.
    /// </summary>
    private MarkdownEditor markdownEditor;
    string _htmlstring;

    [Parameter] public bool ShowTitle { get; set; } = true;

    /// <summary>
    /// Markdown text bound two-way to the editor and appended to when a table is pasted.
    /// </summary>
    string Markdown { get; set; }


    /// <summary>
    /// Holds the editor's HTML output through ValueHTMLChanged; read mode does not use it and shows
    /// Node.Information instead.
    /// </summary>
    public string HtmlString
    {
        get => _htmlstring;
        set { _htmlstring = value; }
    }

    bool _editMode;

    [Parameter]
    public bool EditMode
    {
        get => _editMode;
        set { _editMode = value; }
    }


    [Parameter] public LcNode Node { get; set; }

    [Inject] private IClipboardService clipboardService { get; set; }
    [Inject] private IStringLocalizer<AppResources> localizer { get; set; }

    MarkdownPipeline Pipeline;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudPaper>(0);
        builder.AddComponentParameter(1, "Elevation", 0);
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(content =>
        {
            if (IsEditable)
            {
                if (ShowTitle)
                {
                    content.OpenComponent<MudTextField<string>>(3);
                    content.AddComponentParameter(4, "Label", (string)localizer["Name"]);
                    content.AddComponentParameter(5, "Typo", Typo.h5);
                    content.AddComponentParameter(6, "Variant", Variant.Outlined);
                    content.AddAttribute(7, "spellcheck", "false");
                    // Changes from the text field are written straight onto the node's label.
                    content.AddComponentParameter(8, "Value", Node.Label);
                    content.AddComponentParameter(9, "ValueChanged",
                        EventCallback.Factory.Create<string>(this, (string value) => { Node.Label = value; }));
                    content.CloseComponent();
                }

                content.OpenComponent<MudIconButton>(10);
                content.AddComponentParameter(11, "Icon", PasteIcon);
                content.AddComponentParameter(12, "OnClick",
                    EventCallback.Factory.Create<MouseEventArgs>(this, ReadClipboadAndConvertToTable));
                content.CloseComponent();
                content.OpenElement(13, "div");
                content.AddAttribute(14, "class", "col-md-12");
                content.OpenComponent<MarkdownEditor>(15);
                content.AddComponentParameter(16, "AutoSaveEnabled", false);
                content.AddComponentParameter(17, "NativeSpellChecker", false);
                content.AddComponentParameter(18, "SpellChecker", false);
                content.AddComponentParameter(19, "CustomButtonClicked",
                    EventCallback.Factory.Create<MarkdownButtonEventArgs>(this, OnCustomButtonClicked));
                content.AddComponentParameter(20, "ValueHTML", HtmlString);
                content.AddComponentParameter(21, "ValueHTMLChanged",
                    EventCallback.Factory.Create<string>(this, (string value) => { HtmlString = value; }));
                content.AddComponentParameter(22, "Value", Markdown);
                content.AddComponentParameter(23, "ValueChanged",
                    EventCallback.Factory.Create<string>(this, (string value) => { Markdown = value; }));
                content.AddComponentReferenceCapture(24, value => markdownEditor = (MarkdownEditor)value);
                content.CloseComponent();
                content.CloseElement();
                return;
            }

            content.OpenElement(25, "div");
            content.AddAttribute(26, "class", "information");
            // Read mode shows the node's stored HTML unencoded.
            content.AddContent(27, (MarkupString)Node.Information?.HtmlString);
            content.CloseElement();
        }));
        builder.CloseComponent();
    }

    protected override Task OnInitializedAsync()
    {
        Pipeline = new MarkdownPipelineBuilder().UseAdvancedExtensions().Build();
        fromHtmlconverter = new Converter();
        try
        {
            string html = Node.Information?.HtmlString;
            // Converts the stored HTML to Markdown with ReverseMarkdown; empty HTML falls back to
            // a single space.
            Markdown = string.IsNullOrEmpty(html) ? " " : fromHtmlconverter.Convert(Node.Information?.HtmlString);
        }
        catch (Exception e)
        {
            // A failed conversion also falls back to a single space, so the editor still opens.
            Markdown = " ";
        }

        // Editable mode turns EditMode on only at initialization; later changes to IsEditable do
        // not touch it.
        if (IsEditable) EditMode = true;
        return base.OnInitializedAsync();
    }

    private Converter fromHtmlconverter;

    private async Task ReadClipboadAndConvertToTable()
    {
        var htmlData = await clipboardService.ReadTextFromClipboard();
        // Only clipboard text containing a tab is converted; anything else leaves the editor
        // unchanged.
        if (htmlData.Contains("\t"))
        {
            var table = ConvertToMarkdownTable(htmlData);
            // The table is appended to Markdown after a blank line, and the new text is pushed
            // into the editor through the captured reference.
            await markdownEditor.SetValueAsync(Markdown += "\n\n" + table);
        }
    }

    private Task OnCustomButtonClicked(MarkdownButtonEventArgs eventArgs)
    {
        // Started without awaiting, so the editor's event finishes at once while the clipboard
        // read continues.
        _ = ReadClipboadAndConvertToTable();
        return Task.CompletedTask;
    }

    /// <summary>
    /// Treats the first line as headers and each later line containing a tab as a row, with cells
    /// split on tabs. For example, "A\tB\r\n1\t2\r\n" gives "| A | B |", then "| --- | --- |", then
    /// "| 1 | 2 |". Trimming removes the trailing "\r" of each line.
    /// </summary>
    public string ConvertToMarkdownTable(string input)
    {
        string[] lines = input.Split('\n');
        var headers = lines[0].Split('\t').Select(h => h.Trim()).ToList();
        // Blank lines and lines without a tab are skipped.
        var rows = lines.Skip(1).Where(line => !string.IsNullOrWhiteSpace(line) && line.Contains('\t')).Select(line => line.Split('\t'));

        var sb = new System.Text.StringBuilder();
        sb.AppendLine("| " + string.Join(" | ", headers) + " |");
        sb.AppendLine("| " + string.Join(" | ", headers.Select(_ => "---")) + " |");

        foreach (var cols in rows)
        {
            // Rows whose cell count differs from the header count are dropped.
            if (cols.Length == headers.Count)
            {
                sb.AppendLine("| " + string.Join(" | ", cols.Select(c => c.Trim())) + " |");
            }
        }

        return sb.ToString();
    }
}
