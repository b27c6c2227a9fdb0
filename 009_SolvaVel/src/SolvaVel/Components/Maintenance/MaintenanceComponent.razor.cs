/*
 * Renders the maintenance page for the project's selected version and keeps its question data in
 * step with that version's knowledge tree. When the version has no maintenance calculation type,
 * the page shows only a hint, a disabled building-type select and a switch to turn the plan on.
 * When a type is set and useStepper is true, it shows a toolbar, sortable group chips with
 * question menus, a rose chart and one answer table per included group; otherwise it shows one
 * grouped MudTable. OnInitializedAsync and OnMaintenanceCalculationTypeChanged both rebuild the
 * shared questionGroups, maintenanceplanquestions and _useVedligeholdsplan fields that every
 * render reads. Answer colours come from where the chosen answer sits in
 * LcQuestions.RankedWorstFirst. The memento StateChanged subscription made at init is removed in
 * Dispose.
 */
using SolvaVel.Resources.ResourceFiles;
using SolvaVel.Services;
using LcModel;
using LcServices;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Sections;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using MudBlazor;

namespace LcComponents;

/// <summary>
/// Component with injected services and no parameters; all state comes from projectService. It
/// implements IDisposable only so the memento event handler can be detached.
/// </summary>
public class MaintenanceComponent : ComponentBase, IDisposable
{
	[Inject] private ISnackbar Snackbar { get; set; } = default!;
	[Inject] private IDialogService DialogService { get; set; } = default!;
	/// <summary>
	/// Used to copy the master project's knowledge into a version that has none yet, in both the
	/// init path and the calculation-type change path.
	/// </summary>
	[Inject] private ILcFactoryService factoryService { get; set; } = default!;
	/// <summary>
	/// Source of Project, SelectedVersion and MasterProject. Every render reads SelectedVersion
	/// again, so the view follows whichever version is selected at that moment.
	/// </summary>
	[Inject] private LcProjectService projectService { get; set; } = default!;
	[Inject] private IStringLocalizer<AppResources> localizer { get; set; } = default!;

	/// <summary>
	/// The integer passed to each builder call is a sequence number that Blazor's diff uses to
	/// match output between renders. Each call site keeps its own fixed number, so added calls need
	/// new unused numbers and must not renumber existing ones.
	/// </summary>
	protected override void BuildRenderTree(RenderTreeBuilder __builder)
	{
		// Sent to the shell's BottomRow section on every render, before the branch below, so the
		// cost ticker appears whichever layout is chosen.
		__builder.OpenComponent<SectionContent>(0);
		__builder.AddComponentParameter(1, "SectionId", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<object>(LcShell.BottomRow));
		__builder.AddAttribute(2, "ChildContent", (RenderFragment)((__builder2) => {
			__builder2.OpenComponent<HelpBubble>(3);
			__builder2.AddComponentParameter(4, "Id", "vedligehold-noegletal");
			__builder2.AddComponentParameter(5, "Title", "Vedligeholdets nøgletal");
			__builder2.AddAttribute(6, "ChildContent", (RenderFragment)((__builder3) => {
				__builder3.OpenComponent<MaintenanceCostTicker>(7);
				__builder3.AddComponentParameter(8, "Version", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<LcModel.LcVersion>(projectService.SelectedVersion));
				__builder3.CloseComponent();
			}
			));
			__builder2.CloseComponent();
		}
		));
		__builder.CloseComponent();
		// Null and empty both count as "no calculation type", and so does a missing
		// SelectedVersion. In that case only the intro view with the hint and the switch renders.
		if (string.IsNullOrEmpty(projectService.SelectedVersion?.MaintenanceCalculationType))
		{
			__builder.OpenComponent<MudStack>(9);
			__builder.AddComponentParameter(10, "Class", "ma-6");
			__builder.AddComponentParameter(11, "Spacing", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<int>(2));
			__builder.AddAttribute(12, "ChildContent", (RenderFragment)((__builder2) => {
				__builder2.OpenComponent<MudText>(13);
				__builder2.AddComponentParameter(14, "Typo", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Typo>(Typo.body1));
				__builder2.AddAttribute(15, "ChildContent", (RenderFragment)((__builder3) => {
					__builder3.AddContent(16, localizer["Hint_EnableVedligeholdsplan"]);
				}
				));
				__builder2.CloseComponent();
				__builder2.AddMarkupContent(17, "\n\t\t");
				__builder2.OpenComponent<MudStack>(18);
				__builder2.AddComponentParameter(19, "Row", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(true));
				__builder2.AddComponentParameter(20, "AlignItems", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<AlignItems?>(AlignItems.Center));
				__builder2.AddComponentParameter(21, "Spacing", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<int>(2));
				__builder2.AddAttribute(22, "ChildContent", (RenderFragment)((__builder3) => {
					__builder3.OpenComponent<MudField>(23);
					__builder3.AddComponentParameter(24, "Label", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(localizer["Label_MaintenanceCalculationType"]));
					__builder3.AddComponentParameter(25, "Variant", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Variant>(Variant.Outlined));
					__builder3.AddComponentParameter(26, "Margin", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Margin>(Margin.Dense));
					__builder3.AddComponentParameter(27, "InnerPadding", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(false));
					__builder3.AddComponentParameter(28, "Style", "max-width:300px;");
					__builder3.AddAttribute(29, "ChildContent", (RenderFragment)((__builder4) => {
						// In this state the select is always disabled. Turning on the switch below
						// is what sets a type, by picking the first building type through
						// OnVedligeholdsplanToggled.
						__builder4.OpenElement(30, "select");
						__builder4.AddAttribute(31, "disabled");
						__builder4.AddAttribute(32, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, (ChangeEventArgs e) => OnMaintenanceCalculationTypeChanged(e.Value?.ToString())));
						__builder4.AddAttribute(33, "style", "width:100%;background:transparent;border:0;outline:0;font-size:0.875rem;padding:6px 8px;color:inherit;cursor:not-allowed;opacity:0.5;");
						// Options come from buildingTypeGroups, filled once at init from the
						// project's MaintenancePrerequisites children. Each option's value is the
						// node Name, which becomes MaintenanceCalculationType when picked.
						foreach (var group in buildingTypeGroups)
						{
							__builder4.OpenElement(34, "option");
							__builder4.AddAttribute(35, "value", group.Name);
							__builder4.AddAttribute(36, "selected", group.Name == projectService.SelectedVersion?.MaintenanceCalculationType);
							__builder4.AddContent(37, group.Label);
							__builder4.CloseElement();
						}

						__builder4.CloseElement();
					}
					));
					__builder3.CloseComponent();
					__builder3.AddMarkupContent(38, "\n\t\t\t\t");
					__builder3.OpenComponent<MudSwitch<bool>>(39);
					// Fixed to false because this branch only renders when no type is set.
					// Flipping it calls OnVedligeholdsplanToggled(true).
					__builder3.AddComponentParameter(40, "Value", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(false));
					__builder3.AddComponentParameter(41, "ValueChanged", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EventCallback<bool>>(EventCallback.Factory.Create<bool>(this, OnVedligeholdsplanToggled)));
					__builder3.AddComponentParameter(42, "Label", "Brug vedligeholdsplan");
					__builder3.AddComponentParameter(43, "Color", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Color>(Color.Primary));
					__builder3.CloseComponent();
				}
				));
				__builder2.CloseComponent();
			}
			));
			__builder.CloseComponent();
		}
		else if (useStepper)
		{
			// Toolbar for the question-based layout: report button on the left, then a spacer, the
			// building-type select and the plan switch.
			__builder.OpenComponent<MudToolBar>(44);
			__builder.AddComponentParameter(45, "id", "maintenance-toolbar");
			__builder.AddComponentParameter(46, "Dense", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(true));
			__builder.AddComponentParameter(47, "DisableGutters", "true");
			__builder.AddComponentParameter(48, "Class", "px-4 pt-2");
			__builder.AddAttribute(49, "ChildContent", (RenderFragment)((__builder2) => {
				__builder2.OpenComponent<MudTooltip>(50);
				__builder2.AddComponentParameter(51, "Text", "Rapport");
				__builder2.AddAttribute(52, "ChildContent", (RenderFragment)((__builder3) => {
					__builder3.OpenComponent<MudIconButton>(53);
					__builder3.AddComponentParameter(54, "Icon", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>("<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 3H5c-1.1 0-2 .9-2 2v14c0 1.1.9 2 2 2h14c1.1 0 2-.9 2-2V5c0-1.1-.9-2-2-2zM9 17H7v-7h2v7zm4 0h-2V7h2v10zm4 0h-2v-4h2v4z\"/>"));
					__builder3.AddComponentParameter(55, "Color", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Color>(Color.Primary));
					__builder3.AddComponentParameter(56, "Variant", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Variant>(Variant.Outlined));
					__builder3.AddComponentParameter(57, "Size", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Size>(Size.Small));
					__builder3.AddComponentParameter(58, "aria-label", "Udskriv rapport");
					// Opens MaintenanceReportDialog with the current project, version and
					// questionGroups.
					__builder3.AddComponentParameter(59, "OnClick", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EventCallback<MouseEventArgs>>(EventCallback.Factory.Create<MouseEventArgs>(this, OpenReportDialog)));
					__builder3.CloseComponent();
				}
				));
				__builder2.CloseComponent();
				__builder2.AddMarkupContent(60, "\n\t\t");
				__builder2.OpenComponent<MudSpacer>(61);
				__builder2.CloseComponent();
				__builder2.AddMarkupContent(62, "\n\t\t");
				__builder2.OpenComponent<MudField>(63);
				__builder2.AddComponentParameter(64, "Label", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(localizer["Label_MaintenanceCalculationType"]));
				__builder2.AddComponentParameter(65, "Variant", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Variant>(Variant.Outlined));
				__builder2.AddComponentParameter(66, "Margin", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Margin>(Margin.Dense));
				__builder2.AddComponentParameter(67, "InnerPadding", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(false));
				__builder2.AddComponentParameter(68, "Style", "max-width:220px;");
				__builder2.AddAttribute(69, "ChildContent", (RenderFragment)((__builder3) => {
					__builder3.OpenElement(70, "select");
					// The select is usable only while _useVedligeholdsplan is true. The style on
					// the next line swaps cursor and opacity to match.
					__builder3.AddAttribute(71, "disabled", !_useVedligeholdsplan);
					__builder3.AddAttribute(72, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, (ChangeEventArgs e) => OnMaintenanceCalculationTypeChanged(e.Value?.ToString())));
					__builder3.AddAttribute(73, "style", !_useVedligeholdsplan ? "width:100%;background:transparent;border:0;outline:0;font-size:0.875rem;padding:6px 8px;color:inherit;cursor:not-allowed;opacity:0.5;" : "width:100%;background:transparent;border:0;outline:0;font-size:0.875rem;padding:6px 8px;color:inherit;cursor:pointer;");
					// The version's current type is marked selected. Picking another option calls
					// OnMaintenanceCalculationTypeChanged with its Name, which keeps the existing
					// knowledge and answers.
					foreach (var group in buildingTypeGroups)
					{
						__builder3.OpenElement(74, "option");
						__builder3.AddAttribute(75, "value", group.Name);
						__builder3.AddAttribute(76, "selected", group.Name == projectService.SelectedVersion?.MaintenanceCalculationType);
						__builder3.AddContent(77, group.Label);
						__builder3.CloseElement();
					}

					__builder3.CloseElement();
				}
				));
				__builder2.CloseComponent();
				__builder2.AddMarkupContent(78, "\n\t\t");
				__builder2.OpenComponent<MudSwitch<bool>>(79);
				// One-way bound. ValueChanged goes through OnVedligeholdsplanToggled, which can
				// set the flag back to true if the user cancels the delete confirmation.
				__builder2.AddComponentParameter(80, "Value", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(_useVedligeholdsplan));
				__builder2.AddComponentParameter(81, "ValueChanged", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EventCallback<bool>>(EventCallback.Factory.Create<bool>(this, OnVedligeholdsplanToggled)));
				__builder2.AddComponentParameter(82, "Label", "Brug vedligeholdsplan");
				__builder2.AddComponentParameter(83, "Color", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Color>(Color.Primary));
				__builder2.AddComponentParameter(84, "Class", "ml-2");
				__builder2.CloseComponent();
			}
			));
			__builder.CloseComponent();
			__builder.OpenComponent<HelpBubble>(85);
			__builder.AddComponentParameter(86, "Id", "vedligehold-grupper");
			__builder.AddComponentParameter(87, "Title", "Spørgsmålsgrupperne");
			__builder.AddAttribute(88, "ChildContent", (RenderFragment)((__builder2) => {
				__builder2.OpenElement(89, "div");
				__builder2.AddAttribute(90, "style", "display:flex; gap:16px; padding:12px 16px; flex-wrap:wrap;");
				__builder2.OpenComponent<MudField>(91);
				__builder2.AddComponentParameter(92, "Label", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(localizer["Grupper"]));
				__builder2.AddComponentParameter(93, "Style", "flex:1; min-width:200px;");
				__builder2.AddAttribute(94, "ChildContent", (RenderFragment)((__builder3) => {
					// Six sort buttons. The callback writes chipSort and chipSortAsc, and because
					// SortToolbar creates its EventCallbacks with this component as receiver, the
					// click re-renders the chips and the tables below in the new order.
					__builder3.AddContent(95, SortToolbar([ChipSort.Name, ChipSort.Value, ChipSort.Score, ChipSort.Answered, ChipSort.Included, ChipSort.Questions],
						chipSort, chipSortAsc, (s, asc) => { chipSort = s; chipSortAsc = asc; }));
					__builder3.AddMarkupContent(96, "\n\t\t\t");
					__builder3.OpenElement(97, "div");
					__builder3.AddAttribute(98, "style", "display:flex; flex-wrap:wrap; gap:8px; padding:4px 0;");
					// The same ordering is used again for the per-group tables further down, so
					// chips and tables appear in the same order.
					foreach (var group in SortedGroups(questionGroups, chipSort, chipSortAsc))
					{
						// Excluded groups get a dashed, muted chip with no progress bar. Their
						// menu offers only re-inclusion.
						if (group.Exclude)
						{
							__builder3.OpenComponent<MudMenu>(99);
							__builder3.AddComponentParameter(100, "AnchorOrigin", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Origin?>(Origin.BottomLeft));
							__builder3.AddComponentParameter(101, "TransformOrigin", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Origin>(Origin.TopLeft));
							__builder3.AddAttribute(102, "ActivatorContent", (RenderFragment<MenuContext>)((context) => (__builder4) => {
								__builder4.OpenComponent<MudChip<string>>(103);
								__builder4.AddComponentParameter(104, "Class", "ma-0");
								__builder4.AddComponentParameter(105, "Size", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Size?>(Size.Medium));
								__builder4.AddComponentParameter(106, "Variant", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Variant?>(Variant.Text));
								__builder4.AddComponentParameter(107, "Icon", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>("<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M12 2C6.48 2 2 6.48 2 12s4.48 10 10 10 10-4.48 10-10S17.52 2 12 2zM4 12c0-4.42 3.58-8 8-8 1.85 0 3.55.63 4.9 1.69L5.69 16.9C4.63 15.55 4 13.850 4 12zm8 8c-1.85 0-3.55-.63-4.9-1.69L18.31 7.1C19.37 8.45 20 10.15 20 12c0 4.42-3.58 8-8 8z\"/>".Replace("13.850", "13.85")));
								__builder4.AddComponentParameter(108, "OnClick", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EventCallback<MouseEventArgs>>(EventCallback.Factory.Create<MouseEventArgs>(this, () => context.ToggleAsync())));
								__builder4.AddComponentParameter(109, "Style", $"background-color:transparent; border:1px dashed {Tint(ColorGrayDark, 30)}; color:{ColorTextMuted}; font-weight:400;");
								__builder4.AddAttribute(110, "ChildContent", (RenderFragment)((__builder5) => {
									__builder5.AddContent(111, group.Label);
								}
								));
								__builder4.CloseComponent();
							}));
							__builder3.AddAttribute(112, "ChildContent", (RenderFragment)((__builder4) => {
								__builder4.OpenComponent<MudMenuItem>(113);
								__builder4.AddComponentParameter(114, "OnClick", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EventCallback<MouseEventArgs>>(EventCallback.Factory.Create<MouseEventArgs>(this, async () =>
								{
									// ReIncludeGroup clears the group's exclusion and also wipes
									// its answers and comments.
									await ReIncludeGroup(group);
								})));
								__builder4.AddComponentParameter(115, "Icon", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>("<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M12 2C6.48 2 2 6.48 2 12s4.48 10 10 10 10-4.48 10-10S17.52 2 12 2zm-2 15-5-5 1.41-1.41L10 14.17l7.59-7.59L19 8l-9 9z\"/>"));
								__builder4.AddComponentParameter(116, "IconColor", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Color>(Color.Success));
								__builder4.AddAttribute(117, "ChildContent", (RenderFragment)((__builder5) => {
									__builder5.AddContent(118, localizer["Medtag i vurdering"]);
								}
								));
								__builder4.CloseComponent();
							}
							));
							__builder3.CloseComponent();
						}
						else
						{
							// The summary is computed once per group per render, and every value
							// below is derived from it.
							var stats = group.Summarize();
							var allAnswered = stats.AllAnswered;
							var anyUnanswered = stats.AnyUnanswered;
							var anyAnswered = stats.AnyAnswered;
							// Any unanswered question forces score 1 for the colour.
							// GetScoreColor(1) gives normalized (1+2)/4 = 0.75, so r=220 and
							// g=(1-0.5)*175=87, i.e. rgb(220,87,0). Unanswered groups also get
							// lighter tints: 10% and 26% instead of 16% and 38%.
							var chipColor = GetScoreColor(anyUnanswered ? 1 : stats.NormalizedScore);
							var chipBg = Tint(chipColor, anyUnanswered ? 10 : 16);
							var chipBorder = Tint(chipColor, anyUnanswered ? 26 : 38);
							// Text colour is 60% chip colour mixed with the theme's primary text
							// colour, so it follows light and dark palettes.
							var chipInk = $"color-mix(in srgb, {chipColor} 60%, var(--mud-palette-text-primary))";
							var chipTrack = Tint(chipColor, 22);
							// The icon shows whether every question in the group has an answer.
							// Completed groups also get bold (600) chip text.
							var chipIcon = allAnswered
								? "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M12 2C6.48 2 2 6.48 2 12s4.48 10 10 10 10-4.48 10-10S17.52 2 12 2zm-2 15-5-5 1.41-1.41L10 14.17l7.59-7.59L19 8l-9 9z\"/>"
								: "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M11 18h2v-2h-2v2zm1-16C6.48 2 2 6.48 2 12s4.48 10 10 10 10-4.48 10-10S17.52 2 12 2zm0 18c-4.41 0-8-3.59-8-8s3.59-8 8-8 8 3.59 8 8-3.59 8-8 8zm0-14c-2.21 0-4 1.79-4 4h2c0-1.1.9-2 2-2s2 .9 2 2c0 2-3 1.75-3 5h2c0-2.25 3-2.5 3-5 0-2.21-1.79-4-4-4z\"/>";
							__builder3.OpenComponent<MudMenu>(119);
							__builder3.AddComponentParameter(120, "AnchorOrigin", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Origin?>(Origin.BottomLeft));
							__builder3.AddComponentParameter(121, "TransformOrigin", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Origin>(Origin.TopLeft));
							// Open is bound to _openChipMenu, so at most one chip menu is open at
							// a time. Opening a menu replaces the reference in OnChipMenuToggled.
							__builder3.AddComponentParameter(122, "Open", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(_openChipMenu == group));
							__builder3.AddComponentParameter(123, "OpenChanged", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EventCallback<bool>>(EventCallback.Factory.Create<bool>(this, open => OnChipMenuToggled(group, open))));
							__builder3.AddAttribute(124, "ActivatorContent", (RenderFragment<MenuContext>)((context) => (__builder4) => {
								__builder4.OpenComponent<MudStack>(125);
								__builder4.AddComponentParameter(126, "Spacing", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<int>(0));
								__builder4.AddAttribute(127, "ChildContent", (RenderFragment)((__builder5) => {
									__builder5.OpenComponent<MudChip<string>>(128);
									__builder5.AddComponentParameter(129, "Class", "ma-0");
									__builder5.AddComponentParameter(130, "Size", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Size?>(Size.Medium));
									__builder5.AddComponentParameter(131, "Variant", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Variant?>(Variant.Text));
									__builder5.AddComponentParameter(132, "Icon", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(chipIcon));
									__builder5.AddComponentParameter(133, "OnClick", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EventCallback<MouseEventArgs>>(EventCallback.Factory.Create<MouseEventArgs>(this, () => context.ToggleAsync())));
									__builder5.AddComponentParameter(134, "Style", $"background-color:{chipBg}; border:1px solid {chipBorder}; color:{chipInk}; font-weight:{(allAnswered ? "600" : "400")};");
									__builder5.AddAttribute(135, "ChildContent", (RenderFragment)((__builder6) => {
										__builder6.AddContent(136, group.Label);
									}
									));
									__builder5.CloseComponent();
									__builder5.AddMarkupContent(137, "\n\t\t\t\t\t\t\t\t\t");
									__builder5.OpenComponent<MudProgressLinear>(138);
									__builder5.AddComponentParameter(139, "Size", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Size>(Size.Small));
									// Fills by answered count against group.Children.Count as the
									// maximum.
									__builder5.AddComponentParameter(140, "Value", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<double>(stats.Answered));
									__builder5.AddComponentParameter(141, "Min", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<double>(0));
									__builder5.AddComponentParameter(142, "Max", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<double>(group.Children.Count));
									__builder5.AddComponentParameter(143, "Class", "mt-0 pa-0");
									__builder5.AddComponentParameter(144, "Color", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Color>(Color.Primary));
									__builder5.AddComponentParameter(145, "Style", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>("background-color:" + chipTrack));
									__builder5.CloseComponent();
								}
								));
								__builder4.CloseComponent();
							}));
							__builder3.AddAttribute(146, "ChildContent", (RenderFragment)((__builder4) => {
								// Menu items are built only for the group whose menu is open.
								// Closed chips render just their activator.
								if (_openChipMenu == group)
								{
									foreach (var q in group.Questions)
									{
										var qCaptured = q;
										// Dot colour comes from the chosen answer's rank among the
										// question's answers. Unanswered questions get the
										// disabled palette colour.
										var answerColor = GetQuestionDotColor(qCaptured);
										__builder4.OpenComponent<MudMenuItem>(147);
										__builder4.AddComponentParameter(148, "OnClick", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EventCallback<MouseEventArgs>>(EventCallback.Factory.Create<MouseEventArgs>(this, async () => await OpenAnswerDialog(qCaptured))));
										__builder4.AddAttribute(149, "ChildContent", (RenderFragment)((__builder5) => {
											__builder5.OpenElement(150, "div");
											__builder5.AddAttribute(151, "style", "display:flex; align-items:center; gap:8px;");
											__builder5.OpenElement(152, "div");
											__builder5.AddAttribute(153, "style", "width:10px; height:10px; border-radius:50%; background-color:" + answerColor + "; flex-shrink:0;");
											__builder5.CloseElement();
											__builder5.AddMarkupContent(154, "\n\t\t\t\t\t\t\t\t\t\t\t\t");
											__builder5.AddContent(155, qCaptured.Label);
											__builder5.CloseElement();
										}
										));
										__builder4.CloseComponent();
									}
									__builder4.OpenComponent<MudDivider>(156);
									__builder4.CloseComponent();
									__builder4.AddMarkupContent(157, "\n\t\t\t\t\t\t\t\t\t");
									__builder4.OpenComponent<MudMenuItem>(158);
									__builder4.AddComponentParameter(159, "OnClick", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EventCallback<MouseEventArgs>>(EventCallback.Factory.Create<MouseEventArgs>(this, async () => await ConfirmDeleteAllAnswers(group))));
									__builder4.AddComponentParameter(160, "Icon", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>("<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M6 19c0 1.1.9 2 2 2h8c1.1 0 2-.9 2-2V7H6v12zm2.46-7.12l1.41-1.41L12 12.59l2.12-2.12 1.41 1.41L13.41 14l2.12 2.12-1.41 1.41L12 15.41l-2.12 2.12-1.41-1.41L10.59 14l-2.13-2.12zM15.5 4l-1-1h-5l-1 1H5v2h14V4z\"/>"));
									// With no answers in the group, the delete item is disabled
									// and its icon and text fall back to the default colour.
									__builder4.AddComponentParameter(161, "IconColor", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Color>(anyAnswered ? Color.Error : Color.Default));
									__builder4.AddComponentParameter(162, "Disabled", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(!anyAnswered));
									__builder4.AddAttribute(163, "ChildContent", (RenderFragment)((__builder5) => {
										__builder5.OpenComponent<MudText>(164);
										__builder5.AddComponentParameter(165, "Color", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Color>(anyAnswered ? Color.Error : Color.Default));
										__builder5.AddAttribute(166, "ChildContent", (RenderFragment)((__builder6) => {
											__builder6.AddContent(167, localizer["DeleteAllAnswers"]);
										}
										));
										__builder5.CloseComponent();
									}
									));
									__builder4.CloseComponent();
								}
							}
							));
							__builder3.CloseComponent();
						}
					}

					__builder3.CloseElement();
				}
				));
				__builder2.CloseComponent();
				__builder2.CloseElement();
			}
			));
			__builder.CloseComponent();
			__builder.OpenComponent<HelpBubble>(168);
			__builder.AddComponentParameter(169, "Id", "vedligehold-rose");
			__builder.AddComponentParameter(170, "Title", "Rosen");
			__builder.AddAttribute(171, "ChildContent", (RenderFragment)((__builder2) => {
				__builder2.OpenComponent<MaintenanceRoseChart>(172);
				// The chart receives every group, excluded ones included. A question clicked in
				// the chart opens the same answer dialog as the tables.
				__builder2.AddComponentParameter(173, "Groups", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Collections.Generic.IEnumerable<LcModel.LcQuestions>>(questionGroups));
				__builder2.AddComponentParameter(174, "OnQuestionClick", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EventCallback<LcModel.LcQuestion>>(EventCallback.Factory.Create<LcModel.LcQuestion>(this, OpenAnswerDialog)));
				__builder2.CloseComponent();
			}
			));
			__builder.CloseComponent();
			// One table per included group, in the chip sort order. Excluded groups appear only as
			// chips.
			foreach (var group in SortedGroups(questionGroups, chipSort, chipSortAsc).Where(g => !g.Exclude))
			{
				__builder.OpenComponent<MudText>(175);
				__builder.AddComponentParameter(176, "Typo", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Typo>(Typo.h5));
				__builder.AddComponentParameter(177, "Class", "mt-6 px-4");
				__builder.AddAttribute(178, "ChildContent", (RenderFragment)((__builder2) => {
					__builder2.AddContent(179, group.Label);
				}
				));
				__builder.CloseComponent();
				// The group Comment shows as a neutral alert. ReIncludeGroup and RandomizeAnswers
				// clear it.
				if (!string.IsNullOrWhiteSpace(group.Comment))
				{
					__builder.OpenComponent<MudAlert>(180);
					__builder.AddComponentParameter(181, "Severity", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Severity>(Severity.Normal));
					__builder.AddComponentParameter(182, "Class", "mx-4 my-2");
					__builder.AddComponentParameter(183, "Dense", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(true));
					__builder.AddAttribute(184, "ChildContent", (RenderFragment)((__builder2) => {
						__builder2.AddContent(185, group.Comment);
					}));
					__builder.CloseComponent();
				}
				// SkippedQuestions is counted once, and SkippedNote chooses singular or plural
				// wording from that count.
				var skipped = group.SkippedQuestions.Count();
				if (skipped > 0)
				{
					__builder.OpenComponent<MudAlert>(186);
					__builder.AddComponentParameter(187, "Severity", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Severity>(Severity.Info));
					__builder.AddComponentParameter(188, "Class", "mx-4 my-2");
					__builder.AddComponentParameter(189, "Dense", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(true));
					__builder.AddAttribute(190, "ChildContent", (RenderFragment)((__builder2) => {
						__builder2.AddContent(191, SkippedNote(skipped));
					}));
					__builder.CloseComponent();
				}
				__builder.OpenComponent<MudSimpleTable>(192);
				__builder.AddComponentParameter(193, "Dense", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(true));
				__builder.AddComponentParameter(194, "Class", "mb-4 mx-4");
				__builder.AddComponentParameter(195, "Style", "width:calc(100% - 32px);");
				__builder.AddAttribute(196, "ChildContent", (RenderFragment)((__builder2) => {
					__builder2.OpenElement(197, "thead");
					__builder2.OpenElement(198, "tr");
					__builder2.AddMarkupContent(199, "<th></th>\n\t\t\t\t\t");
					__builder2.OpenElement(200, "th");
					__builder2.AddContent(201, localizer["Question"]);
					__builder2.CloseElement();
					__builder2.AddMarkupContent(202, "\n\t\t\t\t\t");
					__builder2.AddMarkupContent(203, "<th>Svar</th>\n\t\t\t\t\t");
					__builder2.OpenElement(204, "th");
					__builder2.AddContent(205, localizer["Kommentar"]);
					__builder2.CloseElement();
					__builder2.CloseElement();
					__builder2.CloseElement();
					__builder2.AddMarkupContent(206, "\n\t\t\t");
					__builder2.OpenElement(207, "tbody");
					foreach (var q in group.Questions)
					{
						var qCaptured = q;

						// Button label depends on whether the question already has an answer; both
						// texts go through the localizer.
						var buttontext = qCaptured.IsAnswered ? localizer["Ret svar"] : localizer["Besvar"];
						__builder2.OpenElement(208, "tr");
						__builder2.OpenElement(209, "td");
						__builder2.OpenComponent<MudButton>(210);
						__builder2.AddComponentParameter(211, "Variant", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Variant>(Variant.Outlined));
						__builder2.AddComponentParameter(212, "Size", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Size>(Size.Small));
						__builder2.AddComponentParameter(213, "OnClick", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EventCallback<MouseEventArgs>>(EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenAnswerDialog(qCaptured))));
						__builder2.AddAttribute(214, "ChildContent", (RenderFragment)((__builder3) => {
							__builder3.AddContent(215, buttontext);
						}));
						__builder2.CloseComponent();
						__builder2.CloseElement();
						__builder2.AddMarkupContent(216, "\n\t\t\t\t\t\t");
						__builder2.OpenElement(217, "td");
						__builder2.AddContent(218, qCaptured.Label);
						__builder2.CloseElement();
						__builder2.AddMarkupContent(219, "\n\t\t\t\t\t\t");
						__builder2.OpenElement(220, "td");
						// A null answer shows a dash so the cell is never empty.
						__builder2.AddContent(221, qCaptured.Answer ?? "–");
						__builder2.CloseElement();
						__builder2.AddMarkupContent(222, "\n\t\t\t\t\t\t");
						__builder2.OpenElement(223, "td");
						__builder2.AddContent(224, qCaptured.Comment);
						__builder2.CloseElement();
						__builder2.CloseElement();
					}

					__builder2.CloseElement();
				}
				));
				__builder.CloseComponent();
			}
		}
		else
		{
			// Fallback layout: a flat table of the non-excluded maintenance-plan questions,
			// grouped by parent name through _groupDefinition.
			__builder.OpenComponent<MudTable<LcModel.LcQuestion>>(225);
			__builder.AddComponentParameter(226, "Items", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Collections.Generic.IEnumerable<LcModel.LcQuestion>>(maintenanceplanquestions));
			__builder.AddComponentParameter(227, "Hover", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(true));
			__builder.AddComponentParameter(228, "Breakpoint", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Breakpoint>(Breakpoint.Sm));
			__builder.AddComponentParameter(229, "Dense", true);
			__builder.AddComponentParameter(230, "GroupBy", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<TableGroupDefinition<LcModel.LcQuestion>>(_groupDefinition));
			__builder.AddAttribute(231, "ColGroup", (RenderFragment)((__builder2) => {
				__builder2.AddMarkupContent(232, "<col style=\"width:30px;\">\n\t\t<col style=\"width:200px;\">\n\t\t<col>\n\t\t<col style=\"width:100px;\">");
			}
			));
			__builder.AddAttribute(233, "HeaderContent", (RenderFragment)((__builder2) => {
				__builder2.OpenComponent<MudTh>(234);
				__builder2.CloseComponent();
				__builder2.AddMarkupContent(235, "\n\t\t");
				__builder2.OpenComponent<MudTh>(236);
				__builder2.CloseComponent();
				__builder2.AddMarkupContent(237, "\n\t\t");
				__builder2.OpenComponent<MudTh>(238);
				__builder2.CloseComponent();
			}
			));
			__builder.AddAttribute(239, "RowTemplate", (RenderFragment<LcModel.LcQuestion>)((context) => (__builder2) => {
				var buttontext = context.IsAnswered ? localizer["Ret svar"] : localizer["Besvar"];
				__builder2.OpenComponent<MudTd>(240);
				__builder2.AddAttribute(241, "ChildContent", (RenderFragment)((__builder3) => {
					__builder3.OpenComponent<MudButton>(242);
					__builder3.AddComponentParameter(243, "Variant", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Variant>(Variant.Outlined));
					__builder3.AddComponentParameter(244, "Size", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Size>(Size.Small));
					__builder3.AddComponentParameter(245, "OnClick", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EventCallback<MouseEventArgs>>(EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenAnswerDialog(context))));
					__builder3.AddAttribute(246, "ChildContent", (RenderFragment)((__builder4) => {
						__builder4.AddContent(247, buttontext);
					}));
					__builder3.CloseComponent();
				}));
				__builder2.CloseComponent();
				__builder2.AddMarkupContent(248, "\n\t\t");
				__builder2.OpenComponent<MudTd>(249);
				__builder2.AddComponentParameter(250, "DataLabel", "Spørgsmål");
				__builder2.AddAttribute(251, "ChildContent", (RenderFragment)((__builder3) => {
					__builder3.OpenComponent<MudText>(252);
					__builder3.AddComponentParameter(253, "Typo", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Typo>(Typo.h4));
					__builder3.AddAttribute(254, "ChildContent", (RenderFragment)((__builder4) => {
						__builder4.AddContent(255, context.Label);
					}));
					__builder3.CloseComponent();
					__builder3.AddMarkupContent(256, "\n\t\t\t");
					// Cast to MarkupString so the information text renders as HTML markup instead
					// of encoded text.
					__builder3.AddContent(257, (MarkupString)context.Information.HtmlString);
				}));
				__builder2.CloseComponent();
				__builder2.AddMarkupContent(258, "\n\t\t");
				__builder2.OpenComponent<MudTd>(259);
				__builder2.AddAttribute(260, "ChildContent", (RenderFragment)((__builder3) => {
					// The chosen answer is the first child whose Amount has a value. Its index in
					// the worst-first ranking drives the colour: with five answers, index 0 gives
					// rgb(220,0,0), index 2 gives rgb(220,175,0) and index 4 gives rgb(0,175,0).
					var answeredChild = context.Children.OfType<LcModel.LcAnswer>().FirstOrDefault(a => a.Amount.HasValue);
					if (answeredChild != null)
					{
						var ranked = LcQuestions.RankedWorstFirst(context);
						var rank = ranked.IndexOf(answeredChild);
						var color = GetAnswerColor(rank, ranked.Count);
						__builder3.OpenElement(261, "div");
						__builder3.AddAttribute(262, "style", "display:inline-flex; align-items:center; gap:6px; border:2px solid " + color + ";\n\t\t\t\t\t\t\t\tborder-radius:8px; padding:4px 10px; background-color:" + color + "22;");
						__builder3.OpenElement(263, "div");
						__builder3.AddAttribute(264, "style", "width:12px; height:12px; border-radius:50%; background-color:" + color + "; flex-shrink:0;");
						__builder3.CloseElement();
						__builder3.AddMarkupContent(265, "\n\t\t\t\t\t\t");
						__builder3.OpenComponent<MudText>(266);
						__builder3.AddComponentParameter(267, "Typo", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Typo>(Typo.body2));
						__builder3.AddComponentParameter(268, "Style", "font-weight:700; color:" + color + ";");
						__builder3.AddAttribute(269, "ChildContent", (RenderFragment)((__builder4) => {
							__builder4.AddContent(270, answeredChild.Label);
						}));
						__builder3.CloseComponent();
						__builder3.CloseElement();
					}
				}));
				__builder2.CloseComponent();
			}));
			// Each group header shows the parent name, then a row of dots with one per question in
			// that group, each opening the answer dialog.
			__builder.AddAttribute(271, "GroupHeaderTemplate", (RenderFragment<TableGroupData<object, LcModel.LcQuestion>>)((context) => (__builder2) => {
				var groupKey = context.Key;
				__builder2.OpenComponent<MudTh>(272);
				__builder2.AddComponentParameter(273, "Class", "mud-table-cell-custom-group");
				__builder2.AddComponentParameter(274, "colspan", "1");
				__builder2.AddAttribute(275, "ChildContent", (RenderFragment)((__builder3) => {
					__builder3.AddContent(276, $"{groupKey}");
				}));
				__builder2.CloseComponent();
				__builder2.AddMarkupContent(277, "\n\t\t");
				__builder2.OpenComponent<MudTh>(278);
				__builder2.AddComponentParameter(279, "colspan", "3");
				__builder2.AddAttribute(280, "ChildContent", (RenderFragment)((__builder3) => {
					// Inline rules shrink the timeline items so the dots sit close together
					// without connectors after the last one.
					__builder3.AddMarkupContent(281, "<style>\n\t\t\t\t.maintenance-dots .mud-timeline-item { min-width: 0 !important; padding: 0 2px !important; }\n\t\t\t\t.maintenance-dots .mud-timeline-item-start,\n\t\t\t\t.maintenance-dots .mud-timeline-item-end { min-width: 2px !important; flex: 0 0 2px !important; }\n\t\t\t\t.maintenance-dots .mud-timeline-item:last-child .mud-timeline-item-end { display: none !important; }\n\t\t\t</style>\n\t\t\t");
					__builder3.OpenComponent<MudTimeline>(282);
					__builder3.AddComponentParameter(283, "TimelineOrientation", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<TimelineOrientation>(TimelineOrientation.Horizontal));
					__builder3.AddComponentParameter(284, "TimelineAlign", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<TimelineAlign>(TimelineAlign.Start));
					__builder3.AddComponentParameter(285, "DisableModifiers", "true");
					__builder3.AddComponentParameter(286, "Class", "pa-0 ma-0 maintenance-dots");
					__builder3.AddAttribute(287, "ChildContent", (RenderFragment)((__builder4) =>
					{
						foreach (var q in context.Items)
						{
							var dotColor = GetQuestionDotColor(q);
							__builder4.OpenComponent<MudTimelineItem>(288);
							__builder4.AddComponentParameter(289, "Size", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Size>(Size.Small));
							__builder4.AddAttribute(290, "ItemDot", (RenderFragment)((__builder5) => {
								__builder5.OpenComponent<MudTooltip>(291);
								__builder5.AddComponentParameter(292, "Text", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(q.Label));
								__builder5.AddAttribute(293, "ChildContent", (RenderFragment)((__builder6) => {
									__builder6.OpenElement(294, "div");
									__builder6.AddAttribute(295, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenAnswerDialog(q)));
									// Answered questions get a filled dot in their rank colour.
									// Unanswered ones get a hollow dot with the disabled palette
									// border.
									__builder6.AddAttribute(296, "style", "width:18px; height:18px; border-radius:50%; cursor:pointer;\n\t\t\t\t\t\t\t\t\t        " + (q.IsAnswered ? $"background-color:{dotColor}; border:2px solid {dotColor};" : "background-color:transparent; border:2px solid var(--mud-palette-action-disabled);"));
									__builder6.CloseElement();
								}));
								__builder5.CloseComponent();
							}));
							__builder4.CloseComponent();
						}
					}));
					__builder3.CloseComponent();
				}));
				__builder2.CloseComponent();
				__builder2.AddMarkupContent(297, "\n\t\t");
				__builder2.OpenComponent<MudTh>(298);
				__builder2.CloseComponent();
			}));
			__builder.CloseComponent();
		}
	}

	/// <summary>
	/// Chooses which layout renders once a calculation type is set: true gives the chips-and-tables
	/// view, false the grouped MudTable.
	/// </summary>
	private bool useStepper = true;

	/// <summary>
	/// Mixes the colour with transparent at the given share. For example, Tint("rgb(220,87,0)", 16)
	/// gives "color-mix(in srgb, rgb(220,87,0) 16%, transparent)", leaving the colour at 16%
	/// strength.
	/// </summary>
	private static string Tint(string color, int percent)
	{
		return $"color-mix(in srgb, {color} {percent}%, transparent)";
	}

	/// <summary>
	/// These refer to MudBlazor palette CSS variables, so the browser resolves them against the
	/// active theme.
	/// </summary>
	private const string ColorGrayDark = "var(--mud-palette-dark)";
	private const string ColorGrayDarkAlpha = "color-mix(in srgb, var(--mud-palette-dark) 7%, transparent)";
	private const string ColorUnanswered = "var(--mud-palette-action-disabled)";
	private const string ColorTextMuted = "var(--mud-palette-text-secondary)";

	/// <summary>
	/// Group whose chip menu is open. Null means none is open; the null-forgiving initialiser only
	/// silences the nullable warning, so null is an expected value here.
	/// </summary>
	private LcModel.LcQuestions _openChipMenu = null!;

	/// <summary>
	/// Opening always takes over. Closing clears the field only if it still points at this group,
	/// so a close event from menu A arriving after menu B opened leaves B open.
	/// </summary>
	private void OnChipMenuToggled(LcModel.LcQuestions group, bool open)
	{
		if (open)
		{
			_openChipMenu = group;
		}
		else if (ReferenceEquals(_openChipMenu, group))
		{
			_openChipMenu = null!;
		}
	}

	/// <summary>
	/// Member names double as localizer keys, because SortToolbar looks up sort.ToString().
	/// </summary>
	private enum ChipSort { Name, Value, Score, Answered, Included, Questions }
	private ChipSort chipSort;
	private bool chipSortAsc = true;

	/// <summary>
	/// Share of answered questions, from 0 to 1. For example, 3 answered out of 4 gives 0.75. A
	/// group with no questions gives 0 instead of dividing by zero. The list is materialised so
	/// Questions is enumerated only once.
	/// </summary>
	private static double AnsweredPct(LcModel.LcQuestions g)
	{
		var questions = g.Questions.ToList();
		if (!questions.Any()) return 0;
		return (double)questions.Count(q => q.IsAnswered) / questions.Count;
	}

	private ChipSort chipSortAnswered = ChipSort.Score;
	private bool chipSortAnsweredAsc = true;

	/// <summary>
	/// Returns a deferred LINQ query that runs again on each render. For Answered the direction is
	/// inverted, so ascending puts the most-answered groups first. For Included, ascending puts
	/// false (included) before true (excluded). Any other value returns the input unordered.
	/// </summary>
	private IEnumerable<LcModel.LcQuestions> SortedGroups(IEnumerable<LcModel.LcQuestions> groups, ChipSort sort, bool asc) => sort switch
	{
		ChipSort.Name => asc ? groups.OrderBy(g => g.Label) : groups.OrderByDescending(g => g.Label),
		ChipSort.Value => asc ? groups.OrderBy(g => g.Value) : groups.OrderByDescending(g => g.Value),
		ChipSort.Score => asc ? groups.OrderBy(g => g.NormalizedScore) : groups.OrderByDescending(g => g.NormalizedScore),
		ChipSort.Answered => asc ? groups.OrderByDescending(AnsweredPct) : groups.OrderBy(AnsweredPct),
		ChipSort.Included => asc ? groups.OrderBy(g => g.Exclude) : groups.OrderByDescending(g => g.Exclude),
		ChipSort.Questions => asc ? groups.OrderBy(g => g.Questions.Count()) : groups.OrderByDescending(g => g.Questions.Count()),
		_ => groups
	};

	/// <summary>
	/// Builds one button per option. Clicking the active button flips the direction, and clicking
	/// another button makes it active in ascending order. For example, with Score ascending active,
	/// clicking Score calls onChange(Score, false) and clicking Name calls onChange(Name, true).
	/// isActive and asc are captured at render time.
	/// </summary>
	private RenderFragment SortToolbar(ChipSort[] options, ChipSort active, bool asc, Action<ChipSort, bool> onChange) => __builder =>
	{
		__builder.OpenComponent<MudToolBar>(299);
		__builder.AddComponentParameter(300, "Dense", true);
		__builder.AddComponentParameter(301, "DisableGutters", "true");
		__builder.AddComponentParameter(302, "Class", "mb-1");
		__builder.AddAttribute(303, "ChildContent", (RenderFragment)((__builder2) =>
		{
			foreach (var option in options)
			{
				var sort = option;
				var isActive = active == sort;
				__builder2.OpenComponent<MudButton>(304);
				__builder2.AddComponentParameter(305, "Size", Size.Small);
				__builder2.AddComponentParameter(306, "Variant", isActive ? Variant.Filled : Variant.Outlined);
				__builder2.AddComponentParameter(307, "Color", Color.Primary);
				__builder2.AddComponentParameter(308, "Class", "mr-1");
				__builder2.AddComponentParameter(309, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { onChange(sort, isActive ? !asc : true); }));
				__builder2.AddAttribute(310, "ChildContent", (RenderFragment)((__builder3) =>
				{
					__builder3.AddContent(311, localizer[sort.ToString()]);
					// Only the active button shows an arrow icon, chosen from the current
					// direction.
					if (isActive)
					{
						__builder3.OpenComponent<MudIcon>(312);
						__builder3.AddComponentParameter(313, "Icon", asc
							? "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M4 12l1.41 1.41L11 7.83V20h2V7.83l5.58 5.59L20 12l-8-8-8 8z\"/>"
							: "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M20 12l-1.41-1.41L13 16.17V4h-2v12.17l-5.58-5.59L4 12l8 8 8-8z\"/>");
						__builder3.AddComponentParameter(314, "Size", Size.Small);
						__builder3.AddComponentParameter(315, "Class", "ml-1");
						__builder3.AddComponentParameter(316, "Style", "font-size:14px;");
						__builder3.CloseComponent();
					}
				}));
				__builder2.CloseComponent();
			}
		}));
		__builder.CloseComponent();
	};

	/// <summary>
	/// The event may be raised outside the renderer's synchronisation context, so the re-render is
	/// queued through InvokeAsync rather than calling StateHasChanged directly.
	/// </summary>
	private void OnMementoStateChanged(object? sender, EventArgs e)
	{
		InvokeAsync(StateHasChanged);
	}
	/// <summary>
	/// Removes the handler added in OnInitializedAsync, so later memento changes no longer call
	/// into this disposed component.
	/// </summary>
	public void Dispose()
	{
		LccMementoContainer.StateChanged -= OnMementoStateChanged;
	}

	/// <summary>
	/// Question groups under the version's maintenanceplanning node. It is a lazy sequence over
	/// Children, so it reflects the tree at each enumeration. It is empty when no type is set.
	/// </summary>
	private IEnumerable<LcModel.LcQuestions> questionGroups = Enumerable.Empty<LcQuestions>();
	/// <summary>
	/// Building types from the project's MaintenancePrerequisites. Filled once at init and never
	/// cleared, and it feeds both selects and the switch's default pick.
	/// </summary>
	private List<LcNode> buildingTypeGroups = [];
	private IEnumerable<LcModel.LcNode> selectedquestions = null!;
	/// <summary>
	/// Groups the fallback table by each question's parent Name, with groups starting collapsed.
	/// </summary>
	private TableGroupDefinition<LcModel.LcQuestion> _groupDefinition = new()
	{
		GroupName = "Group",
		Indentation = true,
		Expandable = true,
		Selector = (e) => e.Parent.Name,
		IsInitiallyExpanded = false
	};
	/// <summary>
	/// Non-excluded questions under maintenanceplanning. The Where is deferred, so exclusion
	/// changes show on the next enumeration. It is null when that node is missing or the type was
	/// cleared.
	/// </summary>
	private IEnumerable<LcModel.LcQuestion> maintenanceplanquestions = null!;
	private LcModel.LcQuestions selectedGroup = null!;
	/// <summary>
	/// Tracks whether a calculation type is set. It differs only briefly while a toggle is being
	/// handled.
	/// </summary>
	private bool _useVedligeholdsplan;

	/// <summary>
	/// Subscribes to memento changes, loads building types, and, when a type is already set, finds
	/// the maintenanceplanning group. If that group is missing, knowledge is attached and the
	/// lookup is repeated before questionGroups is built. Group weights are then copied from the
	/// master project by Name, overwriting the version's own values on every init.
	/// </summary>
	protected override async Task OnInitializedAsync()
	{
		LccMementoContainer.StateChanged += OnMementoStateChanged;
		if (projectService.Project?.MaintenancePrerequisites != null)
		{
			buildingTypeGroups.AddRange(projectService.Project.MaintenancePrerequisites.Children);
		}
		_useVedligeholdsplan = !string.IsNullOrEmpty(projectService.SelectedVersion?.MaintenanceCalculationType);

		if (!string.IsNullOrEmpty(projectService.SelectedVersion?.MaintenanceCalculationType))
		{
			var maintenancePlanningGroup = projectService.SelectedVersion?.Knowledge?.Flats
				.Where(c => c.Name == "maintenanceplanning").FirstOrDefault() as LcGroup;
			maintenanceplanquestions = maintenancePlanningGroup != null
				? maintenancePlanningGroup.Flats.OfType<LcModel.LcQuestion>().Where(q => !q.Exclude) : null;
			if (maintenanceplanquestions == null)
			{
				// Uses the version's knowledge if present, otherwise a clone of the master
				// project's knowledge, and attaches it to the version before searching again.
				var knowledge1 = projectService.SelectedVersion!.Knowledge
					?? (LcModel.LcKnowledge)factoryService.Clone(projectService.MasterProject!.Knowledge)!;
				projectService.SelectedVersion!.AddChild(knowledge1);
				maintenancePlanningGroup = projectService.SelectedVersion?.Knowledge?.Flats
					.Where(c => c.Name == "maintenanceplanning").FirstOrDefault() as LcGroup;
				maintenanceplanquestions = maintenancePlanningGroup != null
					? maintenancePlanningGroup.Flats.OfType<LcModel.LcQuestion>().Where(q => !q.Exclude) : null;
			}
			questionGroups = maintenancePlanningGroup?.Children.OfType<LcQuestions>()
				?? Enumerable.Empty<LcQuestions>();
			// ToDictionary throws if the master knowledge holds two LcQuestions with the same
			// Name. Version groups with no master counterpart keep their own Value.
			var masterGroup1 = projectService.MasterProject?.Knowledge?.Flats.OfType<LcModel.LcQuestions>().ToDictionary(g => g.Name, g => g.Value);
			if (masterGroup1 != null)
			{
				foreach (var g in questionGroups)
				{
					if (masterGroup1.TryGetValue(g.Name, out var masterValue))
						g.Value = masterValue;
				}
			}
			// Null when there are no groups.
			selectedGroup = questionGroups.FirstOrDefault()!;
		}
	}

	/// <summary>
	/// Opens the dialog on the group's first unanswered question, or on its first question if all
	/// are answered. An empty group opens nothing.
	/// </summary>
	private async Task OpenGroupDialog(LcModel.LcQuestions group)
	{
		selectedGroup = group;
		var ordered = group.Questions.ToList();
		var question = ordered.FirstOrDefault(q => !q.IsAnswered) ?? ordered.FirstOrDefault();
		if (question != null)
			await OpenAnswerDialog(question);
	}

	/// <summary>
	/// Asks for confirmation first and returns on cancel. It then clears Amount on every answer of
	/// every question in the group, leaving comments and exclusion untouched, and re-renders so the
	/// chip colours and progress bar reset.
	/// </summary>
	private async Task ConfirmDeleteAllAnswers(LcModel.LcQuestions group)
	{
		var options = new DialogParameters<MudMessageBox>
		{
			{ x => x.Title, localizer["DeleteAllAnswers"].Value },
			{ x => x.MarkupMessage, (MarkupString)localizer["ConfirmDeleteAnswers"].Value },
			{ x => x.YesText, localizer["DeleteAllAnswers"].Value },
			{ x => x.CancelText, localizer["Afbryd"].Value },
		};

		var dialog = await DialogService.ShowAsync<MudMessageBox>("", options,
			new DialogOptions { MaxWidth = MaxWidth.ExtraSmall });
		var result = await dialog.Result;
		if (result!.Canceled)
			return;

		foreach (var question in group.Questions)
		{
			foreach (var answer in question.Children.OfType<LcAnswer>())
				answer.Amount = null;
		}
		StateHasChanged();
	}

	/// <summary>
	/// Exactly 1 gives the singular sentence. Any other count is written into the plural sentence,
	/// e.g. "3 spørgsmål er lagt til side…".
	/// </summary>
	private static string SkippedNote(int skipped) => skipped == 1
		? "Ét spørgsmål er lagt til side, fordi det ikke er relevant for bygningen. Det indgår ikke i vurderingen. Svar om på spørgsmålet, der slog det fra, hvis det skal med igen."
		: $"{skipped} spørgsmål er lagt til side, fordi de ikke er relevante for bygningen. De indgår ikke i vurderingen. Svar om på spørgsmålet, der slog dem fra, hvis de skal med igen.";

	/// <summary>
	/// Clears exclusion and comment on the group and exclusion on its direct question children. It
	/// then clears every answer and comment of the group's questions, so a re-included group starts
	/// unanswered. It awaits Task.CompletedTask only to keep the async signature used by the menu
	/// callback.
	/// </summary>
	private async Task ReIncludeGroup(LcModel.LcQuestions group)
	{
		group.Exclude = false;
		group.Comment = null;
		foreach (var q in group.Children.OfType<LcModel.LcQuestion>())
			q.Exclude = false;
		foreach (var q in group.Questions)
		{
			foreach (var answer in q.Children.OfType<LcModel.LcAnswer>())
				answer.Amount = null;
			q.Comment = null;
		}
		StateHasChanged();
		await Task.CompletedTask;
	}

	/// <summary>
	/// On turns the plan on with the first building type; with an empty building-type list the flag
	/// is set but no type is stored. Off passes an empty name, which may open a confirmation. If
	/// the user cancels, the type is still set, and the check afterwards restores the flag because
	/// the called method returned before resyncing it.
	/// </summary>
	private async Task OnVedligeholdsplanToggled(bool value)
	{
		_useVedligeholdsplan = value;
		if (value)
		{
			var first = buildingTypeGroups.FirstOrDefault();
			if (first != null)
				await OnMaintenanceCalculationTypeChanged(first.Name);
		}
		else
		{
			await OnMaintenanceCalculationTypeChanged(string.Empty);
			if (!string.IsNullOrEmpty(projectService.SelectedVersion?.MaintenanceCalculationType))
				_useVedligeholdsplan = true;
		}
	}

	/// <summary>
	/// An empty name asks for confirmation only when some question in the knowledge is answered,
	/// then removes the whole knowledge node, clears the type and empties both collections. A
	/// non-empty name stores the type, clones master knowledge if none exists and rebuilds the
	/// collections from maintenanceplanning. Switching between two building types keeps existing
	/// answers, and the snackbar appears only when coming from no type.
	/// </summary>
	private async Task OnMaintenanceCalculationTypeChanged(string? name)
	{
		if (string.IsNullOrEmpty(name))
		{
			if (projectService.SelectedVersion?.Knowledge?.Flats.OfType<LcModel.LcQuestion>().Any(q => q.IsAnswered) == true)
			{
				var options = new DialogParameters
				{
					{ "Body", localizer["Confirm_DeleteMaintenanceAnswers"].Value as string }
				};
				var parameters = new DialogOptions { CloseOnEscapeKey = true };
				var dialog = await DialogService.ShowAsync<DialogConfirm>(localizer["Warning"].Value as string, options, parameters);
				var result = await dialog.Result;
				if (result!.Canceled) return;
			}
			var knowledge = projectService.SelectedVersion?.Knowledge;
			if (knowledge != null) projectService.SelectedVersion!.DeleteChild(knowledge, true);
			projectService.SelectedVersion!.MaintenanceCalculationType = null;
			Snackbar.Add(localizer["Snackbar_SwitchedToRowBasedMaintenance"], Severity.Info);
			questionGroups = Enumerable.Empty<LcQuestions>();
			maintenanceplanquestions = null!;
		}
		else
		{
			var noPrev = string.IsNullOrEmpty(projectService.SelectedVersion?.MaintenanceCalculationType);
			projectService.SelectedVersion!.MaintenanceCalculationType = name;
			if (projectService.SelectedVersion?.Knowledge == null)
				factoryService.AddCloneToParent(projectService.MasterProject!.Knowledge!, projectService.SelectedVersion!);
			var maintenancePlanningGroup = projectService.SelectedVersion?.Knowledge?.Flats
				.Where(c => c.Name == "maintenanceplanning").FirstOrDefault() as LcGroup;
			maintenanceplanquestions = maintenancePlanningGroup is not null
				? maintenancePlanningGroup.Flats.OfType<LcModel.LcQuestion>().Where(q => !q.Exclude) : null;
			questionGroups = maintenancePlanningGroup is not null
				? maintenancePlanningGroup.Children.OfType<LcModel.LcQuestions>() : Enumerable.Empty<LcModel.LcQuestions>();
			selectedGroup = questionGroups.FirstOrDefault()!;
			if (noPrev)
				Snackbar.Add(localizer["Snackbar_SwitchedToQuestionBasedMaintenance"], Severity.Info);
		}
		// Resyncs the flag from the stored type after either path, then re-renders with the
		// rebuilt collections.
		_useVedligeholdsplan = !string.IsNullOrEmpty(projectService.SelectedVersion?.MaintenanceCalculationType);
		StateHasChanged();
	}

	/// <summary>
	/// Sorts the group's answered questions into the rose-chart buckets by score = 1 -
	/// rank/(count-1)*2, clamped to [-1, 1]. The worst-ranked answer scores 1 and the last scores
	/// -1; with five answers, rank 1 gives 0.5. Questions with one or no answers are skipped, as
	/// are those with a blank label or a score that matches no half-open [Min, Max) bucket. Empty
	/// buckets get a grey dot instead of their colour.
	/// </summary>
	private List<(List<(string Label, string AnswerName, LcQuestion Question)> Items, string Color, string Dot)> BuildHeatmapBuckets(LcQuestions group)
	{
		var defs = MaintenanceRoseChartRenderer.Buckets;
		var byBucket = defs.Select(_ => new List<(string Label, string AnswerName, LcQuestion Question)>()).ToArray();
		foreach (var q in group.AnsweredQuestions)
		{
			var ranked = LcQuestions.RankedWorstFirst(q);
			if (ranked.Count <= 1) continue;
			var answered = ranked.FirstOrDefault(a => a.Amount.HasValue);
			if (answered is null) continue;

			var rank = ranked.IndexOf(answered);
			var score = Math.Clamp(1.0 - (double)rank / (ranked.Count - 1) * 2.0, -1.0, 1.0);
			var bucket = Array.FindIndex(defs, b => score >= b.Min && score < b.Max);
			if (bucket < 0 || string.IsNullOrWhiteSpace(q.Label)) continue;
			byBucket[bucket].Add((q.Label, answered.Label ?? string.Empty, q));
		}
		return defs.Select((b, i) => (byBucket[i], b.Color, byBucket[i].Count > 0 ? b.Color : "var(--mud-palette-background-grey)")).ToList();
	}

	/// <summary>
	/// Prerequisite child whose Name equals the version's calculation type, or null when nothing
	/// matches.
	/// </summary>
	private LcNode? selectedBuildingType =>
		projectService.Project?.MaintenancePrerequisites?.Children
			.FirstOrDefault(c => c.Name == projectService.SelectedVersion?.MaintenanceCalculationType);

	/// <summary>
	/// Overall score across every LcQuestions node in the version's knowledge. No knowledge gives
	/// an empty sequence.
	/// </summary>
	private double GetMaintenanceScore()
	{
		var groups = projectService.SelectedVersion?.Knowledge?.Flats.OfType<LcModel.LcQuestions>() ?? [];
		return LcQuestions.OverallNormalizedScore(groups);
	}

	/// <summary>
	/// Interpolates between three unit prices taken from the first three children of the building
	/// type, with a null price counting as 0. Scores at or below -0.8 give price0 and at or above
	/// 0.8 give price2. With prices 100, 80 and 60, score -0.4 gives t=0.5 and 90, score 0 gives
	/// 80, and score 0.4 gives 70. Fewer than three children, or no building type, gives 0.
	/// </summary>
	private double ComputedPricePerM2
	{
		get
		{
			var bt = selectedBuildingType;
			if (bt is null) return 0;
			var children = bt.Children.ToList();
			if (children.Count < 3) return 0;

			var price0 = (double)(children[0].Unitprice ?? 0);
			var price1 = (double)(children[1].Unitprice ?? 0);
			var price2 = (double)(children[2].Unitprice ?? 0);

			var score = GetMaintenanceScore();

			if (score <= -0.8) return price0;
			if (score >= 0.8) return price2;

			if (score < 0)
			{
				var t = (score + 0.8) / 0.8;
				return price0 + (price1 - price0) * t;
			}
			else
			{
				var t = score / 0.8;
				return price1 + (price2 - price1) * t;
			}
		}
	}

	/// <summary>
	/// Maps a score in [-2, 2] onto a green-to-red ramp with blue fixed at 0; values outside are
	/// clamped. For example, -2 gives rgb(0,175,0), 0 gives rgb(220,175,0) and 2 gives
	/// rgb(220,0,0).
	/// </summary>
	private string GetScoreColor(double score)
	{
		var normalized = (Math.Clamp(score, -2, 2) + 2) / 4;
		int r, g;
		if (normalized < 0.5)
		{
			r = (int)(normalized * 2 * 200);
			g = 175;
		}
		else
		{
			r = 220;
			g = (int)((1 - (normalized - 0.5) * 2) * 175);
		}
		return $"rgb({r},{g},0)";
	}

	/// <summary>
	/// Dot colour for one question: disabled grey when no answer has an Amount, otherwise the
	/// colour of the chosen answer's rank among all ranked answers.
	/// </summary>
	private string GetQuestionDotColor(LcModel.LcQuestion q)
	{
		var ranked = LcQuestions.RankedWorstFirst(q);
		var answer = ranked.FirstOrDefault(a => a.Amount.HasValue);
		if (answer == null) return ColorUnanswered;
		return GetAnswerColor(ranked.IndexOf(answer), ranked.Count);
	}

	/// <summary>
	/// Index 0 of the worst-first ranking maps to normalized 1 (red) and the last index to 0
	/// (green). With total 3, index 1 gives 0.5 and rgb(220,175,0). A total of 1 or less gives
	/// normalized 0, which is green.
	/// </summary>
	private string GetAnswerColor(int index, int total)
	{
		var normalized = total <= 1 ? 0 : 1.0 - (double)index / (total - 1);
		int r, g;
		if (normalized < 0.5)
		{
			r = (int)(normalized * 2 * 200);
			g = 175;
		}
		else
		{
			r = 220;
			g = (int)((1 - (normalized - 0.5) * 2) * 175);
		}
		return $"rgb({r},{g},0)";
	}

	/// <summary>
	/// Passes the question together with its non-excluded siblings under the same parent, so the
	/// dialog can move between them. The page re-renders only when the dialog closes without
	/// cancelling.
	/// </summary>
	private async Task OpenAnswerDialog(LcModel.LcQuestion question)
	{
		var groupQuestions = maintenanceplanquestions
			.Where(q => q.Parent == question.Parent)
			.ToList();
		var dialogParams = new DialogParameters { ["Question"] = question, ["GroupQuestions"] = groupQuestions };
		var options = new DialogOptions { CloseOnEscapeKey = true, MaxWidth = MaxWidth.Large, FullWidth = true, CloseButton = true };
		var dialog = await DialogService.ShowAsync<QuestionAnswerDialog>("", dialogParams, options);
		var result = await dialog.Result;
		if (result!.Canceled) return;
		StateHasChanged();
	}

	/// <summary>
	/// The dialog result is not awaited, so closing the report changes nothing on this page.
	/// </summary>
	private async Task OpenReportDialog()
	{
		var dialogParams = new DialogParameters
		{
			["Project"] = projectService.Project!,
			["Version"] = projectService.SelectedVersion!,
			["Groups"] = questionGroups,
		};
		var options = new DialogOptions { CloseOnEscapeKey = true, MaxWidth = MaxWidth.ExtraExtraLarge, FullWidth = true, CloseButton = true };
		await DialogService.ShowAsync<MaintenanceReportDialog>("", dialogParams, options);
	}

	/// <summary>
	/// Raises each included weight to at least 3, rescales them to whole percentages and hands out
	/// the shortfall from flooring by largest fractional part. For example, 1, 1, 1 become 3, 3, 3,
	/// then 33.33 each, floors 33 with one point left, giving 34, 33, 33. Ties keep list order
	/// because OrderByDescending is stable. Excluded groups are not changed.
	/// </summary>
	private void NormalizeGroupWeights()
	{
		var included = questionGroups.Where(g => !g.Exclude).ToList();
		if (included.Count == 0) return;
		var n = included.Count;
		foreach (var g in included)
		{
			if (g.Value < 3m)
				g.Value = 3m;
		}
		var total = included.Sum(g => g.Value);
		if (total <= 0) total = n;
		var raw = included.Select(g => g.Value / total * 100m).ToList();
		var floors = raw.Select(v => Math.Floor(v)).ToList();
		var remainders = raw.Select((v, i) => (fraction: v - floors[i], i)).OrderByDescending(x => x.fraction).ToList();
		var remainder = 100 - (int)floors.Sum();
		var normalized = floors.ToArray();
		for (int i = 0; i < remainder; i++)
			normalized[remainders[i].i]++;
		for (int i = 0; i < included.Count; i++)
		{
			if (normalized[i] < 3m)
				normalized[i] = 3m;
		}
		for (int i = 0; i < included.Count; i++)
			included[i].Value = normalized[i];
		StateHasChanged();
	}

	/// <summary>
	/// Moves each included weight halfway between its master value and the current average of
	/// included weights. A group missing from the master uses the average itself, so it ends at the
	/// average. For example, with an average of 20 and master values 10 and 40, the results are 15
	/// and 30. Results are rounded to two decimals with the decimal default of rounding halves to
	/// even.
	/// </summary>
	private void RelaxGroupWeights()
	{
		var included = questionGroups.Where(g => !g.Exclude).ToList();
		if (included.Count == 0) return;
		var masterGroup = projectService.MasterProject?.Knowledge?.Flats
			.OfType<LcModel.LcQuestions>()
			.ToDictionary(g => g.Name, g => g.Value)
			?? new();
		var average = included.Sum(g => g.Value) / included.Count;
		foreach (var group in included)
		{
			var masterValue = masterGroup.TryGetValue(group.Name, out var mv) ? mv : average;
			var mean = (masterValue + average) / 2m;
			group.Value = Math.Round(mean, 2);
		}
		StateHasChanged();
	}

	/// <summary>
	/// Same as RelaxGroupWeights but weighted 67% master and 33% average. With master 40 and
	/// average 20, that gives 26.8 + 6.6 = 33.4.
	/// </summary>
	private void RelaxGroupWeightsALittle()
	{
		var included = questionGroups.Where(g => !g.Exclude).ToList();
		if (included.Count == 0) return;
		var masterGroup = projectService.MasterProject?.Knowledge?.Flats
			.OfType<LcModel.LcQuestions>()
			.ToDictionary(g => g.Name, g => g.Value)
			?? new();
		var average = included.Sum(g => g.Value) / included.Count;
		foreach (var group in included)
		{
			var masterValue = masterGroup.TryGetValue(group.Name, out var mv) ? mv : average;
			var weighted = masterValue * 0.67m + average * 0.33m;
			group.Value = Math.Round(weighted, 2);
		}
		StateHasChanged();
	}

	/// <summary>
	/// RandomizeAnswers steps through this sequence one mode per call. _modeStep is the next index,
	/// and _cycleCount counts completed passes of all four modes.
	/// </summary>
	private static readonly RandomMode[] _modeSequence = [RandomMode.Middle, RandomMode.Good, RandomMode.Middle, RandomMode.Bad];
	private int _modeStep = 0;
	private int _cycleCount = 0;
	private enum RandomMode { Middle, Good, Bad }

	/// <summary>
	/// Each call takes the next mode and, for every group, clears exclusion, comments and all
	/// answers, then sets Amount 1 on one answer per question. Good picks near index 0 and Bad near
	/// the last index. With maxIndex 4 and bias 2, Good picks round(U*2) in 0..2, Bad picks
	/// round(4-U*2) in 2..4, and Middle picks uniformly in 0..4.
	/// </summary>
	private void RandomizeAnswers()
	{
		const int amount = 1;
		var rnd = new Random();
		var mode = _modeSequence[_modeStep];
		_modeStep++;
		if (_modeStep >= _modeSequence.Length)
		{
			_modeStep = 0;
			_cycleCount++;
		}
		// Bias strength grows with each full cycle: 1.0 initially, up to 3.0 (answers very likely at extremes)
		var biasStrength = Math.Min(1.0 + _cycleCount * 0.5, 3.0);
		// A null project yields a null disposable, which a using declaration skips. The bulk scope
		// ends when the method returns, after StateHasChanged.
		using var _bulk = projectService.Project?.BulkUpdate();
		LccMementoContainer.PauseMementoSystem();
		foreach (var g in questionGroups) g.SuspendCalculation();
		try
		{
		foreach (var group in questionGroups)
		{
			group.Exclude = false;
			group.Comment = null;
			foreach (var question in group.Questions)
			{
				question.Comment = null;
				var answers = question.Children.OfType<LcModel.LcAnswer>().ToList();
				if (answers.Count == 0) continue;
				foreach (var a in answers) a.Amount = null;
				var maxIndex = answers.Count - 1;
				int selected = mode switch
				{
					RandomMode.Good => (int)Math.Clamp(Math.Round(rnd.NextDouble() * (maxIndex / biasStrength)), 0, maxIndex),
					RandomMode.Bad => (int)Math.Clamp(Math.Round(maxIndex - rnd.NextDouble() * (maxIndex / biasStrength)), 0, maxIndex),
					_ => rnd.Next(answers.Count)
				};
				answers[selected].Amount = amount;
			}
		}
		}
		finally
		{
			// Runs even if an assignment throws, so calculation and the memento system are never
			// left suspended. calculatenow recomputes each group once after all answers changed.
			foreach (var g in questionGroups) g.ResumeCalculation(calculatenow: true);
			LccMementoContainer.ResumeMementoSystem();
		}
		StateHasChanged();
	}

	/// <summary>
	/// Sets every question to its first child answer, which RandomizeAnswers' Good mode also
	/// favours. Unlike RandomizeAnswers, exclusion flags and comments are left as they are.
	/// Questions without answers are skipped.
	/// </summary>
	private void SetAllAnswersBest()
	{
		const int amount = 1;
		using var _bulk = projectService.Project?.BulkUpdate();
		LccMementoContainer.PauseMementoSystem();
		foreach (var g in questionGroups) g.SuspendCalculation();
		try
		{
		foreach (var group in questionGroups)
		{
			foreach (var question in group.Questions)
			{
				var answers = question.Children.OfType<LcModel.LcAnswer>().ToList();
				if (answers.Count == 0) continue;
				foreach (var a in answers) a.Amount = null;
				answers[0].Amount = amount;
			}
		}
		}
		finally
		{
			foreach (var g in questionGroups) g.ResumeCalculation(calculatenow: true);
			LccMementoContainer.ResumeMementoSystem();
		}
		StateHasChanged();
	}

	/// <summary>
	/// Mirror of SetAllAnswersBest that picks each question's last child answer, under the same
	/// suspend-and-resume wrapping.
	/// </summary>
	private void SetAllAnswersWorst()
	{
		const int amount = 1;
		using var _bulk = projectService.Project?.BulkUpdate();
		LccMementoContainer.PauseMementoSystem();
		foreach (var g in questionGroups) g.SuspendCalculation();
		try
		{
		foreach (var group in questionGroups)
		{
			foreach (var question in group.Questions)
			{
				var answers = question.Children.OfType<LcModel.LcAnswer>().ToList();
				if (answers.Count == 0) continue;
				foreach (var a in answers) a.Amount = null;
				answers[answers.Count - 1].Amount = amount;
			}
		}
		}
		finally
		{
			foreach (var g in questionGroups) g.ResumeCalculation(calculatenow: true);
			LccMementoContainer.ResumeMementoSystem();
		}
		StateHasChanged();
	}
}
