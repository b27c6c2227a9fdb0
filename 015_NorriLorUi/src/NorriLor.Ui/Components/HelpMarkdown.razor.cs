/*
 * Turns help Markdown into HTML through one shared pipeline that has raw HTML disabled. A fixed
 * set of bare HTML tags is first rewritten into Markdown, and content that is empty or only
 * whitespace renders as an empty string.
 */
using System.Text.RegularExpressions;
using Markdig;
using Microsoft.AspNetCore.Components;

namespace NorriLor.Ui;

public partial class HelpMarkdown
{
    [Parameter, EditorRequired]
    public string Content { get; set; } = string.Empty;

    // Raw HTML is disabled; the few legacy tags used in older articles are
    // converted to Markdown before rendering.
    private static readonly MarkdownPipeline Pipeline = new MarkdownPipelineBuilder()
        .UseAdvancedExtensions()
        .DisableHtml()
        .Build();

    private static string ToHtml(string markdown)
    {
        return string.IsNullOrWhiteSpace(markdown)
            ? string.Empty
            : Markdown.ToHtml(NormalizeLegacyHtml(markdown), Pipeline);
    }

    private static string NormalizeLegacyHtml(string markdown)
    {
        // Comments are stripped first, so no tags inside them get converted.
        var text = Regex.Replace(markdown, @"<!--[\s\S]*?-->", "");
        // A line break becomes a blank line, so it renders as a paragraph break.
        text = Regex.Replace(text, @"<br\s*/?>", "\n\n", RegexOptions.IgnoreCase);
        text = Regex.Replace(text, "</?(ul|ol)>", "\n", RegexOptions.IgnoreCase);
        text = Regex.Replace(text, "<li>", "\n- ", RegexOptions.IgnoreCase);
        text = Regex.Replace(text, "</li>", "", RegexOptions.IgnoreCase);
        // Opening and closing tags map to the same marker, so "<b>x</b>" becomes "**x**". A tag
        // with attributes, such as "<b class=a>", does not match and is left as it is.
        text = Regex.Replace(text, "</?(b|strong)>", "**", RegexOptions.IgnoreCase);
        return Regex.Replace(text, "</?(i|em)>", "*", RegexOptions.IgnoreCase);
    }
}
