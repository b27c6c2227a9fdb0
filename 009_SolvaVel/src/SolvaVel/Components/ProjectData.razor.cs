/*
 * Renders the project page at /project as a MudBlazor grid with one card per report section of the
 * current project, skipping the section named "summery". Each card shows a localized title and one
 * input per child node. The nodes named projecttitle, projectowner, projectdescription and
 * projectdate bind to fields on projectService.Project, and every other node binds to its own
 * Text. Edits write directly into the project object held by the injected LcProjectService. Title
 * edits also call ProjectTitleChanged, which has the injected app state refresh the window title.
 * Labels come from the resource localizer, and section titles and generic lines fall back to the
 * node's own Label when a key has no resource.
 */
using System;
using System.Linq;
using LcModel;
using SolvaVel.Resources.ResourceFiles;
using LcServices;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;

namespace LcComponents;

[Route("/project")]
public class Project : ComponentBase
{
    /// <summary>
    /// The tree is built by hand. Each integer passed to the builder is a sequence number that must
    /// stay constant for its call site, because the renderer uses it to match frames between
    /// renders; changing one makes components get recreated instead of updated.
    /// </summary>
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<MudBlazor.MudGrid>(0);
        __builder.AddAttribute(1, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)(__builder2 =>
        {
            // Report is dereferenced with !, so a project whose Report is null throws here. Cards
            // appear in the order of Report.Children.
            foreach (LcNode sec in (from s in projectService.Project.Report!.Children where s.Name != "summery" select s))
            {
                // The projectinformation section spans the full row at md and lg. Other sections
                // take 4 of 12 columns at md (three per row) and 3 at lg (four per row), while sm
                // 6 and xs 12 apply to every section.
                int md = sec.Name == "projectinformation" ? 12 : 4;
                int lg = sec.Name == "projectinformation" ? 12 : 3;

                __builder2.OpenComponent<MudBlazor.MudItem>(2);
                __builder2.AddComponentParameter(3, "md", md);
                __builder2.AddComponentParameter(4, "sm", 6);
                __builder2.AddComponentParameter(5, "xs", 12);
                __builder2.AddComponentParameter(6, "lg", lg);
                __builder2.AddAttribute(7, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)(__builder3 =>
                {
                    if (sec.Name == "projectinformation")
                    {
                        // The projectinformation card is preceded by a help bubble with id
                        // stamoplysninger, titled with the same "Projectinformation" resource that
                        // GetSectionTitle uses.
                        __builder3.OpenComponent<HelpBubble>(8);
                        __builder3.AddComponentParameter(9, "Id", "stamoplysninger");
                        __builder3.AddComponentParameter(10, "Title", localizer["Projectinformation"].Value);
                        __builder3.CloseComponent();
                    }
                    else if (sec == (from s in projectService.Project.Report!.Children
                                     where s.Name != "summery" && s.Name != "projectinformation"
                                     select s).FirstOrDefault())
                    {
                        // This second help bubble goes only above the first section that is
                        // neither summery nor projectinformation. It is found by re-running the
                        // query for every section and comparing the result with sec by reference.
                        __builder3.OpenComponent<HelpBubble>(11);
                        __builder3.AddComponentParameter(12, "Id", "rapportfelter");
                        __builder3.AddComponentParameter(13, "Title", localizer["HelpString_InterfaceReportsections"].Value);
                        __builder3.CloseComponent();
                    }

                    __builder3.OpenComponent<MudBlazor.MudPaper>(14);
                    __builder3.AddComponentParameter(15, "Class", "pa-4");
                    __builder3.AddAttribute(16, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)(__builder4 =>
                    {
                        __builder4.OpenComponent<MudBlazor.MudText>(17);
                        __builder4.AddComponentParameter(18, "Class", "mb-4 mt-4");
                        __builder4.AddComponentParameter(19, "Typo", MudBlazor.Typo.h3);
                        __builder4.AddAttribute(20, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)(__builder5 =>
                        {
                            // The title goes through GetSectionTitle, so a section with no
                            // resource entry shows its Label.
                            __builder5.AddContent(21, GetSectionTitle(sec));
                        }));
                        __builder4.CloseComponent();

                        // Each child node becomes one input field, in child order. The branch is
                        // chosen by the node's Name, except for the line count in the final
                        // branch.
                        foreach (LcNode line in sec.Children)
                        {
                            if (line.Name == "projecttitle")
                            {
                                __builder4.OpenComponent<MudBlazor.MudTextField<string>>(22);
                                __builder4.AddComponentParameter(23, "Variant", MudBlazor.Variant.Outlined);
                                // Immediate with a 50 ms debounce pushes the value while the user
                                // types instead of on blur. Keystrokes within 50 ms of each other
                                // are coalesced into one update.
                                __builder4.AddComponentParameter(24, "Immediate", true);
                                __builder4.AddComponentParameter(25, "DebounceInterval", 50.0);
                                __builder4.AddComponentParameter(26, "Typo", MudBlazor.Typo.h3);
                                __builder4.AddComponentParameter(27, "Margin", MudBlazor.Margin.Dense);
                                __builder4.AddComponentParameter(28, "Label", localizer[line.Name].Value);
                                __builder4.AddComponentParameter(29, "ShrinkLabel", true);
                                __builder4.AddComponentParameter(30, "Value", projectService.Project.Label);
                                __builder4.AddComponentParameter(31, "ValueChanged", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<string>(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredBindSetter((string __value) =>
                                {
                                    // Label is assigned before ProjectTitleChanged runs, so the
                                    // window title is rebuilt from the new value.
                                    projectService.Project.Label = __value;
                                    return Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.InvokeAsynchronousDelegate(ProjectTitleChanged);
                                }, projectService.Project.Label), projectService.Project.Label)));
                                __builder4.CloseComponent();
                            }
                            else if (line.Name == "projectowner")
                            {
                                __builder4.OpenComponent<MudBlazor.MudTextField<string>>(32);
                                __builder4.AddComponentParameter(33, "Variant", MudBlazor.Variant.Outlined);
                                __builder4.AddComponentParameter(34, "Immediate", true);
                                __builder4.AddComponentParameter(35, "DebounceInterval", 50.0);
                                __builder4.AddComponentParameter(36, "Typo", MudBlazor.Typo.body1);
                                __builder4.AddComponentParameter(37, "Margin", MudBlazor.Margin.Dense);
                                __builder4.AddComponentParameter(38, "Label", localizer[line.Name].Value);
                                __builder4.AddComponentParameter(39, "ShrinkLabel", true);
                                __builder4.AddComponentParameter(40, "Value", projectService.Project.Owner);
                                // The owner and description bindings only store the value. Unlike
                                // the title, they trigger no window-title update.
                                __builder4.AddComponentParameter(41, "ValueChanged", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<string>(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, (string __value) => projectService.Project.Owner = __value, projectService.Project.Owner)));
                                __builder4.CloseComponent();
                            }
                            else if (line.Name == "projectdescription")
                            {
                                __builder4.OpenComponent<MudBlazor.MudTextField<string>>(42);
                                __builder4.AddComponentParameter(43, "Lines", 10);
                                __builder4.AddComponentParameter(44, "Variant", MudBlazor.Variant.Outlined);
                                __builder4.AddComponentParameter(45, "Immediate", true);
                                __builder4.AddComponentParameter(46, "DebounceInterval", 50.0);
                                __builder4.AddComponentParameter(47, "Margin", MudBlazor.Margin.Dense);
                                __builder4.AddComponentParameter(48, "Label", localizer[line.Name].Value);
                                __builder4.AddComponentParameter(49, "ShrinkLabel", true);
                                __builder4.AddComponentParameter(50, "Value", projectService.Project.Description);
                                __builder4.AddComponentParameter(51, "ValueChanged", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<string>(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, (string __value) => projectService.Project.Description = __value, projectService.Project.Description)));
                                __builder4.CloseComponent();
                            }
                            else if (line.Name == "projectdate")
                            {
                                __builder4.OpenComponent<MudBlazor.MudDatePicker>(52);
                                __builder4.AddComponentParameter(53, "Variant", MudBlazor.Variant.Outlined);
                                __builder4.AddComponentParameter(54, "Label", localizer[line.Name].Value);
                                __builder4.AddComponentParameter(55, "ShrinkLabel", true);
                                __builder4.AddComponentParameter(56, "Date", projectService.Project.Date);
                                // The date is nullable, so a cleared picker stores null in
                                // Project.Date.
                                __builder4.AddComponentParameter(57, "DateChanged", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<DateTime?>(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, (DateTime? __value) => projectService.Project.Date = __value, projectService.Project.Date)));
                                __builder4.CloseComponent();
                            }
                            else
                            {
                                // Input-area subsections get a 10-line field and any other node
                                // gets a single line. For example, a plain LcNode line renders
                                // with Lines = 1.
                                int lines = line is LcReportInputAreaSubSection ? 10 : 1;
                                __builder4.OpenComponent<MudBlazor.MudTextField<string>>(58);
                                __builder4.AddComponentParameter(59, "Lines", lines);
                                __builder4.AddComponentParameter(60, "Variant", MudBlazor.Variant.Outlined);
                                __builder4.AddComponentParameter(61, "Immediate", true);
                                __builder4.AddComponentParameter(62, "DebounceInterval", 50.0);
                                __builder4.AddComponentParameter(63, "Margin", MudBlazor.Margin.Dense);
                                __builder4.AddComponentParameter(64, "Label", GetLineLabel(line));
                                __builder4.AddComponentParameter(65, "ShrinkLabel", true);
                                __builder4.AddComponentParameter(66, "Value", line.Text);
                                // The setter captures the loop variable line. Because C# gives
                                // each foreach iteration its own variable, each field writes back
                                // to its own node.
                                __builder4.AddComponentParameter(67, "ValueChanged", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<string>(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, (string __value) => line.Text = __value, line.Text)));
                                __builder4.CloseComponent();
                            }
                        }
                    }));
                    __builder3.CloseComponent();
                }));
                __builder2.CloseComponent();
            }
        }));
        __builder.CloseComponent();
    }
    #region NavManeger stuff

    /// <summary>
    /// Used only by ProjectTitleChanged to refresh the window title.
    /// </summary>
    [Inject]
    private AlvaNor.Services.AppState appState { get; set; }

    [Inject]
    private IStringLocalizer<AppResources> localizer { get; set; }
    /// <summary>
    /// Runs after projectService.Project.Label has been set. It passes the whole service rather
    /// than the new title string.
    /// </summary>
    private void ProjectTitleChanged()
    {
        appState.UpdateWindowTitle(projectService);
    }
    /// <summary>
    /// Returns the localized value when the resource exists, otherwise the fallback. For example, a
    /// node named "foo" with no resource entry and Label "Foo" shows "Foo". The fixed-name fields
    /// above index localizer directly instead, so a missing key there shows the key name itself.
    /// </summary>
    private string GetLocalizedText(string resourceKey, string fallback)
    {
        var localized = localizer[resourceKey];
        return localized.ResourceNotFound ? fallback : localized.Value;
    }
    private string GetSectionTitle(LcNode section)
    {
        // Only projectinformation maps to a different resource key, the capitalized
        // "Projectinformation". Every other section uses its Name as the key.
        string key = section.Name == "projectinformation" ? "Projectinformation" : section.Name;
        return GetLocalizedText(key, section.Label);
    }
    private string GetLineLabel(LcNode line)
    {
        return GetLocalizedText(line.Name, line.Label);
    }

    /// <summary>
    /// Holds the current project that every binding above reads and mutates. Its Project must have
    /// a non-null Report before the page renders.
    /// </summary>
    [Inject]
    private LcProjectService projectService { get; set; }

    [Inject]
    private NavigationManager NavigationManager { get; set; }

    #endregion NavManeger stuff
}
