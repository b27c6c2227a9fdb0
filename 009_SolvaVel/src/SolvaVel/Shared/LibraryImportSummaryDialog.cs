/*
 * Shows a MudBlazor dialog that reports the result of a user-library import, with the whole layout
 * built in code in BuildRenderTree. The caller passes in a LibraryImportSummary. The dialog shows
 * that summary's library name, then either a single no-changes message or collapsible sections for
 * updated, added and removed rows, followed by a count of unchanged rows. Every label comes from
 * the AppResources localizer, including the chips that name each changed field on an updated row.
 * The only button closes the cascaded dialog instance with Ok(true), which is the result the code
 * that opened the dialog receives.
 */
using Microsoft.Extensions.Localization;
using LcServices.UserLibraries;
using SolvaVel.Resources.ResourceFiles;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace LcComponents {
    /// <summary>
    /// There is no .razor markup for this component; everything it displays comes from
    /// BuildRenderTree.
    /// </summary>
    public class LibraryImportSummaryDialog : ComponentBase {
        /// <summary>
        /// MudBlazor cascades this value only when the component is shown through its dialog
        /// service; placed straight in a page it stays null and Close would throw.
        /// </summary>
        [CascadingParameter] private IMudDialogInstance MudDialog { get; set; } = null!;
        [Parameter] public LibraryImportSummary Summary { get; set; } = null!;
        [Inject] private IStringLocalizer<AppResources> localizer { get; set; } = null!;
        /// <summary>
        /// The OK button is the only action here, and it always reports Ok(true), so the caller
        /// cannot tell one outcome from another.
        /// </summary>
        private void Close() => MudDialog.Close(DialogResult.Ok(true));

        /// <summary>
        /// Each literal number marks a fixed position in the render tree for Blazor's diffing.
        /// Numbers repeated inside loops are expected, and a new node needs its own unused number
        /// rather than a renumbering of the others.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder) {
            builder.OpenComponent<MudDialog>(0);
            builder.AddAttribute(1, "DialogContent", (RenderFragment)(content => {
                // With no summary, the content area stays empty and only the OK button is shown.
                if (Summary == null) {
                    return;
                }
                content.OpenComponent<MudText>(2);
                content.AddComponentParameter(3, "Typo", Typo.subtitle1);
                content.AddComponentParameter(4, "Class", "mb-2");
                content.AddAttribute(5, "ChildContent", (RenderFragment)(text => text.AddContent(6, Summary.LibraryName)));
                content.CloseComponent();

                // This return also skips the unchanged-count line at the end, so the no-changes
                // case shows only the library name and this message.
                if (!Summary.HasChanges) {
                    content.OpenComponent<MudText>(7);
                    content.AddAttribute(8, "ChildContent", (RenderFragment)(text => text.AddContent(9, localizer["LibraryImportNoChanges"].Value)));
                    content.CloseComponent();
                    return;
                }

                content.OpenComponent<MudExpansionPanels>(10);
                content.AddComponentParameter(11, "MultiExpansion", true);
                content.AddComponentParameter(12, "Dense", true);
                content.AddAttribute(13, "ChildContent", (RenderFragment)(panels => {
                    // Each section is added only when its list is non-empty, so no panel title
                    // ever shows a count of zero.
                    if (Summary.UpdatedRows.Count > 0) {
                        panels.OpenComponent<MudExpansionPanel>(14);
                        // The title is the localized word followed by the count in parentheses,
                        // for example "Updated (3)".
                        panels.AddComponentParameter(15, "Text", $"{localizer["LibraryImportUpdated"]} ({Summary.UpdatedRows.Count})");
                        panels.AddComponentParameter(16, "Expanded", true);
                        panels.AddAttribute(17, "ChildContent", (RenderFragment)(panel => {
                            panel.OpenComponent<MudList<string>>(18);
                            panel.AddComponentParameter(19, "Dense", true);
                            panel.AddComponentParameter(20, "ReadOnly", true);
                            panel.AddAttribute(21, "ChildContent", (RenderFragment)(list => {
                                // Each loop iteration gets a fresh foreach variable, so every
                                // nested fragment keeps its own change even though the fragment
                                // runs after the loop has moved on.
                                foreach (var change in Summary.UpdatedRows) {
                                    list.OpenComponent<MudListItem<string>>(22);
                                    list.AddAttribute(23, "ChildContent", (RenderFragment)(item => {
                                        item.OpenComponent<MudStack>(24);
                                        item.AddComponentParameter(25, "Row", true);
                                        item.AddComponentParameter(26, "Wrap", Wrap.Wrap);
                                        item.AddComponentParameter(27, "AlignItems", AlignItems.Center);
                                        item.AddComponentParameter(28, "Spacing", 1);
                                        item.AddAttribute(29, "ChildContent", (RenderFragment)(stack => {
                                            stack.OpenComponent<MudText>(30);
                                            stack.AddComponentParameter(31, "Typo", Typo.body2);
                                            stack.AddAttribute(32, "ChildContent", (RenderFragment)(text => text.AddContent(33, change.Row.Text)));
                                            stack.CloseComponent();
                                            // Each changed field name gets one chip, and the raw
                                            // field name is used directly as the resource key for
                                            // its text.
                                            foreach (var field in change.ChangedFields) {
                                                stack.OpenComponent<MudChip<string>>(34);
                                                stack.AddComponentParameter(35, "Size", Size.Small);
                                                stack.AddComponentParameter(36, "Variant", Variant.Outlined);
                                                stack.AddComponentParameter(37, "Color", Color.Primary);
                                                stack.AddAttribute(38, "ChildContent", (RenderFragment)(chip => chip.AddContent(39, localizer[field].Value)));
                                                stack.CloseComponent();
                                            }
                                        }));
                                        item.CloseComponent();
                                    }));
                                    list.CloseComponent();
                                }
                            }));
                            panel.CloseComponent();
                        }));
                        panels.CloseComponent();
                    }

                    if (Summary.AddedRows.Count > 0) {
                        panels.OpenComponent<MudExpansionPanel>(40);
                        panels.AddComponentParameter(41, "Text", $"{localizer["LibraryImportAdded"]} ({Summary.AddedRows.Count})");
                        // The added section opens by default only when there is no updated
                        // section. With 0 updated and 5 added, this panel starts open; with 2
                        // updated and 5 added, only the updated panel does.
                        panels.AddComponentParameter(42, "Expanded", Summary.UpdatedRows.Count == 0);
                        panels.AddAttribute(43, "ChildContent", (RenderFragment)(panel => {
                            panel.OpenComponent<MudList<string>>(44);
                            panel.AddComponentParameter(45, "Dense", true);
                            panel.AddComponentParameter(46, "ReadOnly", true);
                            panel.AddAttribute(47, "ChildContent", (RenderFragment)(list => {
                                foreach (var row in Summary.AddedRows) {
                                    list.OpenComponent<MudListItem<string>>(48);
                                    list.AddAttribute(49, "ChildContent", (RenderFragment)(item => {
                                        item.OpenComponent<MudText>(50);
                                        item.AddComponentParameter(51, "Typo", Typo.body2);
                                        item.AddAttribute(52, "ChildContent", (RenderFragment)(text => text.AddContent(53, row.Text)));
                                        item.CloseComponent();
                                    }));
                                    list.CloseComponent();
                                }
                            }));
                            panel.CloseComponent();
                        }));
                        panels.CloseComponent();
                    }

                    // No Expanded parameter is set here, so the removed section starts collapsed
                    // under the panel's default.
                    if (Summary.RemovedRows.Count > 0) {
                        panels.OpenComponent<MudExpansionPanel>(54);
                        panels.AddComponentParameter(55, "Text", $"{localizer["LibraryImportRemoved"]} ({Summary.RemovedRows.Count})");
                        panels.AddAttribute(56, "ChildContent", (RenderFragment)(panel => {
                            panel.OpenComponent<MudList<string>>(57);
                            panel.AddComponentParameter(58, "Dense", true);
                            panel.AddComponentParameter(59, "ReadOnly", true);
                            panel.AddAttribute(60, "ChildContent", (RenderFragment)(list => {
                                foreach (var row in Summary.RemovedRows) {
                                    list.OpenComponent<MudListItem<string>>(61);
                                    list.AddAttribute(62, "ChildContent", (RenderFragment)(item => {
                                        item.OpenComponent<MudText>(63);
                                        item.AddComponentParameter(64, "Typo", Typo.body2);
                                        item.AddAttribute(65, "ChildContent", (RenderFragment)(text => text.AddContent(66, row.Text)));
                                        item.CloseComponent();
                                    }));
                                    list.CloseComponent();
                                }
                            }));
                            panel.CloseComponent();
                        }));
                        panels.CloseComponent();
                    }
                }));
                content.CloseComponent();

                // This line is reached only when HasChanges is true, and it sits below all the
                // panels.
                content.OpenComponent<MudText>(67);
                content.AddComponentParameter(68, "Typo", Typo.button);
                content.AddComponentParameter(69, "Class", "mud-text-secondary mt-3");
                content.AddAttribute(70, "ChildContent", (RenderFragment)(text => {
                    text.AddContent(71, localizer["LibraryImportUnchanged"].Value);
                    text.AddContent(72, ": ");
                    // The unchanged-row count is added as its own content after the label and the
                    // colon, giving text such as "Unchanged: 12".
                    text.AddContent(73, Summary.UnchangedRows);
                }));
                content.CloseComponent();
            }));
            builder.AddAttribute(74, "DialogActions", (RenderFragment)(actions => {
                actions.OpenComponent<MudButton>(75);
                actions.AddComponentParameter(76, "Color", Color.Primary);
                // Passing this component as the receiver makes it the event target, so Blazor
                // treats it as the handler's owner when the button is clicked.
                actions.AddComponentParameter(77, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Close));
                actions.AddAttribute(78, "ChildContent", (RenderFragment)(text => text.AddContent(79, localizer["Ok"].Value)));
                actions.CloseComponent();
            }));
            builder.CloseComponent();
        }
    }
}
