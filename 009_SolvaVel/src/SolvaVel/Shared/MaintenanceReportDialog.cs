/*
 * Shows a printable maintenance report for one project version inside a MudBlazor dialog. When the
 * dialog starts, it keeps only the question groups that are not excluded, sorts them by label and
 * builds an SVG chart string from them once. The render tree then shows a title, today's date and
 * that chart. After that, each group gets a heading, an optional comment and a table of questions,
 * answers and comments. All report content sits inside one div, and the print button passes that
 * div's id to a JavaScript function, so the id and the call must stay in step.
 */
using LcModel;
using SolvaVel.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using MudBlazor;
using SolvaVel.Resources.ResourceFiles;

namespace LcComponents {
    public class MaintenanceReportDialog : ComponentBase {
        [CascadingParameter] private IMudDialogInstance MudDialog { get; set; } = null!;
        [Parameter] public LcProject? Project { get; set; }
        [Parameter] public LcVersion? Version { get; set; }
        [Parameter] public IEnumerable<LcQuestions>? Groups { get; set; }
        [Inject] private IStringLocalizer<AppResources> localizer { get; set; } = null!;
        [Inject] private IJSRuntime JS { get; set; } = null!;

        /// <summary>
        /// The chart and the tables both read this list, so they show the same groups in the same
        /// order.
        /// </summary>
        private List<LcQuestions> _groups = new();
        /// <summary>
        /// An empty string here means there is no chart, and the no-data message is shown in its
        /// place.
        /// </summary>
        private string _reportSvg = "";

        protected override void OnInitialized() {
            // A null Groups value becomes an empty list. Null labels sort as the empty string, so
            // labels "B", null and "A" come out as null, "A", "B".
            _groups = Groups?.Where(g => !g.Exclude).OrderBy(g => g.Label ?? "").ToList() ?? new();
            // OnInitialized runs once per instance, so later changes to the Groups parameter
            // update neither the chart nor the tables.
            _reportSvg = MaintenanceRoseChartRenderer.BuildStandaloneSvg(_groups, localizer);
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder) {
            builder.OpenComponent<MudDialog>(0);
            builder.AddComponentParameter(1, "DefaultFocus", DefaultFocus.FirstChild);
            builder.AddAttribute(2, "DialogContent", (RenderFragment)(content => {
                content.OpenElement(3, "div");
                // The print button passes this exact id, so renaming it means changing both
                // places.
                content.AddAttribute(4, "id", "maintenance-report-print-root");

                content.OpenComponent<MudText>(5);
                content.AddComponentParameter(6, "Typo", Typo.h4);
                content.AddAttribute(7, "ChildContent", (RenderFragment)(text => {
                    // Null labels render as nothing while the separator stays, so a missing
                    // project label shows as " - " followed by the version label.
                    text.AddContent(8, Project?.Label);
                    text.AddContent(9, " - ");
                    text.AddContent(10, Version?.Label);
                }));
                content.CloseComponent();

                content.OpenComponent<MudText>(12);
                content.AddComponentParameter(13, "Typo", Typo.body2);
                content.AddComponentParameter(14, "Class", "mb-4");
                // The date comes from the local clock in the current culture's short-date format,
                // and it is worked out again on every render.
                content.AddAttribute(15, "ChildContent", (RenderFragment)(text => text.AddContent(16, DateTime.Now.ToShortDateString())));
                content.CloseComponent();

                if (string.IsNullOrEmpty(_reportSvg)) {
                    content.OpenComponent<MudText>(17);
                    content.AddComponentParameter(18, "Typo", Typo.body2);
                    content.AddComponentParameter(19, "Color", Color.Secondary);
                    content.AddAttribute(20, "ChildContent", (RenderFragment)(text => text.AddContent(21, localizer["Ingen data at vise"].Value)));
                    content.CloseComponent();
                } else {
                    content.OpenComponent<MudPaper>(22);
                    content.AddComponentParameter(23, "Class", "pa-4 mb-6");
                    content.AddComponentParameter(24, "Outlined", true);
                    // MarkupString inserts the SVG as raw markup instead of encoding it as text,
                    // which is what lets it display as a drawing.
                    content.AddAttribute(25, "ChildContent", (RenderFragment)(paper => paper.AddContent(26, new MarkupString(_reportSvg))));
                    content.CloseComponent();
                }

                foreach (var group in _groups) {
                    content.OpenComponent<MudText>(27);
                    content.AddComponentParameter(28, "Typo", Typo.h5);
                    content.AddComponentParameter(29, "Class", "mt-6");
                    content.AddAttribute(30, "ChildContent", (RenderFragment)(text => text.AddContent(31, group.Label)));
                    content.CloseComponent();

                    // The comment box appears only when the group's comment contains something
                    // other than whitespace.
                    if (!string.IsNullOrWhiteSpace(group.Comment)) {
                        content.OpenComponent<MudAlert>(32);
                        content.AddComponentParameter(33, "Severity", Severity.Normal);
                        content.AddComponentParameter(34, "Class", "my-2");
                        content.AddComponentParameter(35, "Dense", true);
                        content.AddAttribute(36, "ChildContent", (RenderFragment)(alert => alert.AddContent(37, group.Comment)));
                        content.CloseComponent();
                    }

                    content.OpenComponent<MudSimpleTable>(38);
                    content.AddComponentParameter(39, "Dense", true);
                    content.AddComponentParameter(40, "Class", "mb-4");
                    content.AddAttribute(41, "ChildContent", (RenderFragment)(table => {
                        table.OpenElement(42, "thead");
                        table.OpenElement(43, "tr");
                        table.OpenElement(44, "th");
                        table.AddContent(45, localizer["Question"].Value);
                        table.CloseElement();
                        // This header is fixed markup and does not go through the localizer,
                        // unlike the two headers beside it, so it stays the same in every culture.
                        table.AddMarkupContent(47, "<th>Svar</th>");
                        table.OpenElement(48, "th");
                        table.AddContent(49, localizer["Kommentar"].Value);
                        table.CloseElement();
                        table.CloseElement();
                        table.CloseElement();

                        table.OpenElement(51, "tbody");
                        foreach (var question in group.Questions) {
                            table.OpenElement(52, "tr");
                            table.OpenElement(53, "td");
                            table.AddContent(54, question.Label);
                            table.CloseElement();
                            table.OpenElement(56, "td");
                            // A null answer shows as an en dash, while a null comment leaves its
                            // cell empty.
                            table.AddContent(57, question.Answer ?? "–");
                            table.CloseElement();
                            table.OpenElement(59, "td");
                            table.AddContent(60, question.Comment);
                            table.CloseElement();
                            table.CloseElement();
                        }
                        table.CloseElement();
                    }));
                    content.CloseComponent();
                }

                content.CloseElement();
            }));
            builder.AddAttribute(61, "DialogActions", (RenderFragment)(actions => {
                actions.OpenComponent<MudButton>(62);
                actions.AddComponentParameter(63, "Variant", Variant.Filled);
                actions.AddComponentParameter(64, "Color", Color.Primary);
                actions.AddComponentParameter(65, "StartIcon", Icons.Material.Filled.Print);
                actions.AddComponentParameter(66, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => {
                    // The returned task is discarded, so the click handler returns without waiting
                    // for the print call to finish.
                    _ = JS.InvokeVoidAsync("lccPrintElement", "maintenance-report-print-root");
                }));
                // The button label is fixed markup and does not go through the localizer.
                actions.AddAttribute(67, "ChildContent", (RenderFragment)(text => text.AddMarkupContent(68, "Udskriv")));
                actions.CloseComponent();
            }));
            builder.CloseComponent();
        }
    }
}
