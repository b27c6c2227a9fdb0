/*
 * Renders one report section as a hand-built Blazor render tree: an optional header row with the
 * title, a delete button and an on/off switch, then, when the section is on, a body chosen by its
 * type. OnParametersSetAsync clears the cached view and dashboard state and rebuilds it for the
 * current section, and BuildRenderTree only reads those fields. Dashboards can take two passes:
 * chart requests go to a hidden harvester, and its callback turns the returned pictures into
 * dashboard SVG strings through the dashboard service, then re-renders. Edits to text fields,
 * image captions and image scale are written straight into the project's nodes. Choosing an image
 * writes a data URL into the image children.
 */
using AlvaNor.Services;
using SolvaVel.Resources.ResourceFiles;
using SolvaVel.Services;
using LcModel;
using LcServices;
using LcViews;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.CompilerServices;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using MudBlazor;
using SkiaSharp;

namespace LcComponents;
/// <summary>
/// The parent owns IsOn: the switch and the delete button only raise OnToggle and OnDelete and
/// never change this component's own state.
/// </summary>
public class HtmlReportSection : ComponentBase
{
	/// <summary>
	/// Inline SVG path markup, used as the Icon of the delete button in the header row.
	/// </summary>
	private const string DeleteIcon =
		"<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M16 9v10H8V9h8m-1.5-6h-5l-1 1H5v2h14V4h-3.5l-1-1zM18 7H6v12c0 1.1.9 2 2 2h8c1.1 0 2-.9 2-2V7z\"/>";

	/// <summary>
	/// Inline SVG path markup, used as the StartIcon of the select-image button.
	/// </summary>
	private const string ImageIcon =
		"<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M21 19V5c0-1.1-.9-2-2-2H5c-1.1 0-2 .9-2 2v14c0 1.1.9 2 2 2h14c1.1 0 2-.9 2-2zM8.5 13.5l2.5 3.01L14.5 12l4.5 6H5l3.5-4.5z\"/>";

	[Parameter]
	public LcNode Section { get; set; } = default!;

	/// <summary>
	/// When false, the header row is dimmed, no body is rendered, and OnParametersSetAsync drops
	/// any dashboard state.
	/// </summary>
	[Parameter]
	public bool IsOn { get; set; }

	/// <summary>
	/// Raised with the switch's new value. The switch keeps showing IsOn until the parent passes a
	/// new value back.
	/// </summary>
	[Parameter]
	public EventCallback<bool> OnToggle { get; set; }

	/// <summary>
	/// Shows the header row with the toggle.
	/// </summary>
	[Parameter]
	public bool HeaderRow { get; set; } = true;

	/// <summary>
	/// Takes effect only when HeaderRow is also true, because the delete button sits inside the
	/// header row.
	/// </summary>
	[Parameter]
	public bool Deletable { get; set; }

	[Parameter]
	public EventCallback OnDelete { get; set; }

	[Inject]
	private IDashboardService dashboardService { get; set; } = default!;

	[Inject]
	private IStringLocalizer<AppResources> localizer { get; set; } = default!;

	[Inject]
	private ILcFileHandlingService fileHandling { get; set; } = default!;

	[Inject]
	private ViewCatalogService catalog { get; set; } = default!;

	[Inject]
	private LcProjectService projectService { get; set; } = default!;

	private LcProject Project => projectService.Project;

	/// <summary>
	/// Sub-sections resolve through the "based on" node where there is one.
	/// </summary>
	private LcNode Resolved => Section.BasedOnOrSelf ?? Section;

	/// <summary>
	/// Sub-sections may hide in a ghost - their "based on" copies - which
	/// carries the name of what it stands for.
	/// </summary>
	private string SectionType => Section is LcGhostNode ghost ? ghost.Name : Section.Type;

	/// <summary>
	/// These seven types are sent to RenderView and resolved through the view catalog, so the list
	/// must stay in step with the matching cases in BuildRenderTree.
	/// </summary>
	private static bool IsViewType(string type) =>
		type is "table" or "lines" or "charts" or "stacked" or "columns" or "bubbles" or "rows";

	/// <summary>
	/// The h3 heading is shown for view types and the three input-like types, but not for project
	/// information, dashboards, output, text areas or images.
	/// </summary>
	private bool ShowHeading => IsViewType(SectionType)
		|| SectionType is "clientinformationghost" or "projectcontactinformationghost" or "input";

	/// <summary>
	/// The sub-section node named in the project tree, whichever way it arrives
	/// wearing its "based on" - in the report template, inside report order, or
	/// both for the defaults. Dashboards are plain sections without a child.
	/// </summary>
	private string SubsectionName =>
		Resolved.FirstChild?.Name
		?? Project.ReportSections?.Flats.FirstOrDefault(s => s.Name == Section.Name)?.FirstChild?.Name;

	/// <summary>
	/// Finished SVG markup strings, one div each in RenderDashboard. The list is empty while a
	/// harvest is still pending.
	/// </summary>
	private List<string> _dashboardSvgs = [];
	/// <summary>
	/// Charts the hidden harvester still has to draw. It is set to null after a harvest, so the
	/// harvester gets no requests on later renders.
	/// </summary>
	private IReadOnlyList<ChartHarvestRequest>? _dashboardRequests;
	/// <summary>
	/// The active versions in order. Index i matches the request key "stacked_{i}", so each
	/// harvested picture finds its way back to its version.
	/// </summary>
	private List<LcVersion> _stackedVersions = [];

	/// <summary>
	/// Reset on every parameter set and filled only for view types.
	/// </summary>
	private ReportViewMap.Entry? _entry;
	/// <summary>
	/// When null, RenderView shows the "no data yet" info alert.
	/// </summary>
	private ViewDefinition? _view;
	private ViewResult? _result;

	/// <summary>
	/// Sequence numbers are fixed per call site, so loops reuse them for every item. Blazor's diff
	/// relies on these numbers staying the same between renders.
	/// </summary>
	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		builder.OpenElement(0, "div");
		builder.AddAttribute(1, "class", "mb-2");

		if (HeaderRow)
		{
			builder.OpenElement(2, "div");
			builder.AddAttribute(3, "class", "d-flex align-center justify-end");
			builder.AddAttribute(4, "style", IsOn ? "" : "opacity:0.45");
			// The help attribute carries the same localized title as the header text.
			builder.AddAttribute(5, "data-help-field", Title());

			builder.OpenComponent<MudText>(6);
			builder.AddComponentParameter(7, "Typo", Typo.subtitle2);
			builder.AddComponentParameter(8, "Class", "mud-text-secondary");
			builder.AddAttribute(9, "ChildContent", (RenderFragment)(content => content.AddContent(10, Title())));
			builder.CloseComponent();

			if (Deletable)
			{
				builder.OpenComponent<MudIconButton>(11);
				builder.AddComponentParameter(12, "Icon", DeleteIcon);
				builder.AddComponentParameter(13, "Size", Size.Small);
				builder.AddComponentParameter(14, "OnClick",
					EventCallback.Factory.Create<MouseEventArgs>(this, (Func<Task>)(() => OnDelete.InvokeAsync())));
				builder.CloseComponent();
			}

			builder.OpenComponent<MudSwitch<bool>>(15);
			builder.AddComponentParameter(16, "Value", IsOn);
			// Only the parent's callback is invoked here. Value stays bound to IsOn.
			builder.AddComponentParameter(17, "ValueChanged",
				EventCallback.Factory.Create<bool>(this, (Func<bool, Task>)(v => OnToggle.InvokeAsync(v))));
			builder.AddComponentParameter(18, "Color", Color.Primary);
			builder.AddComponentParameter(19, "Size", Size.Small);
			builder.AddComponentParameter(20, "Class", "ml-2 mr-n2");
			builder.CloseComponent();

			builder.CloseElement();
		}

		if (IsOn)
		{
			builder.OpenElement(21, "div");
			builder.AddAttribute(22, "class", "mb-6");

			if (ShowHeading)
			{
				builder.OpenComponent<MudText>(23);
				builder.AddComponentParameter(24, "Typo", Typo.h3);
				builder.AddComponentParameter(25, "Class", "mb-2");
				builder.AddAttribute(26, "ChildContent", (RenderFragment)(content => content.AddContent(27, Title())));
				builder.CloseComponent();
			}

			// Ghost nodes are matched by their Name, which is why names ending in "ghost" appear
			// among the cases.
			switch (SectionType)
			{
				case "projectinformationghost":
				case "title":
					RenderProjectInformation(builder);
					break;

				case "dashboard":
					RenderDashboard(builder);
					break;

				case "input":
				case "clientinformationghost":
				case "projectcontactinformationghost":
					RenderInputTable(builder);
					break;

				case "output":
					// Each output child's HTML comes from CreateMyInformation; children that yield
					// no HtmlString are skipped.
					foreach (var output in Resolved.Children.OfType<LcReportOutputSubSection>())
					{
						var html = output.CreateMyInformation()?.HtmlString;
						if (html is null)
							continue;

						builder.OpenElement(60, "div");
						builder.AddAttribute(61, "class", "report-output");
						// A MarkupString is inserted as HTML without encoding.
						builder.AddContent(62, (MarkupString)html);
						builder.CloseElement();
					}
					break;

				case "textarea":
					RenderTextAreas(builder);
					break;

				case "image":
					RenderImages(builder);
					break;

				case "table":
				case "lines":
				case "charts":
				case "stacked":
				case "columns":
				case "bubbles":
				case "rows":
					RenderView(builder);
					break;

				// Any unrecognised type falls back to showing the section's description.
				default:
					builder.OpenComponent<MudText>(141);
					builder.AddComponentParameter(142, "Typo", Typo.body2);
					builder.AddComponentParameter(143, "Class", "mud-text-secondary");
					builder.AddAttribute(144, "ChildContent", (RenderFragment)(content => content.AddContent(145, Section.Description)));
					builder.CloseComponent();
					break;
			}

			builder.CloseElement();
		}

		builder.CloseElement();
	}

	/// <summary>
	/// Shows the project label as h1, the owner as h3 only if it is non-empty, and the description
	/// as markdown only if it is non-empty.
	/// </summary>
	private void RenderProjectInformation(RenderTreeBuilder builder)
	{
		builder.OpenComponent<MudText>(28);
		builder.AddComponentParameter(29, "Typo", Typo.h1);
		builder.AddAttribute(30, "ChildContent", (RenderFragment)(content => content.AddContent(31, Project.Label)));
		builder.CloseComponent();

		if (!string.IsNullOrEmpty(Project.Owner))
		{
			builder.OpenComponent<MudText>(32);
			builder.AddComponentParameter(33, "Typo", Typo.h3);
			builder.AddAttribute(34, "ChildContent", (RenderFragment)(content => content.AddContent(35, Project.Owner)));
			builder.CloseComponent();
		}

		if (string.IsNullOrEmpty(Project.Description))
			return;

		builder.OpenElement(36, "div");
		builder.AddAttribute(37, "class", "mt-2");
		builder.OpenComponent<MudMarkdown>(38);
		builder.AddComponentParameter(39, "Value", Project.Description);
		builder.CloseComponent();
		builder.CloseElement();
	}

	private void RenderDashboard(RenderTreeBuilder builder)
	{
		// The harvester draws each request and reports back a dictionary keyed by request key,
		// which OnDashboardHarvested consumes.
		builder.OpenComponent<HiddenChartHarvester>(40);
		builder.AddComponentParameter(41, "Requests", _dashboardRequests);
		builder.AddComponentParameter(42, "Harvested",
			EventCallback.Factory.Create<IReadOnlyDictionary<string, string>>(this, OnDashboardHarvested));
		builder.CloseComponent();

		// While requests are pending this list is empty, so nothing is shown until the harvest
		// returns.
		foreach (var svg in _dashboardSvgs)
		{
			builder.OpenElement(43, "div");
			builder.AddAttribute(44, "class", "mb-4");
			builder.AddAttribute(45, "style", "width:100%");
			builder.AddContent(46, (MarkupString)svg);
			builder.CloseElement();
		}
	}

	private void RenderInputTable(RenderTreeBuilder builder)
	{
		builder.OpenComponent<MudSimpleTable>(47);
		builder.AddComponentParameter(48, "Dense", true);
		builder.AddComponentParameter(49, "Bordered", true);
		builder.AddComponentParameter(50, "Elevation", 0);
		builder.AddAttribute(51, "ChildContent", (RenderFragment)(table =>
		{
			table.OpenElement(52, "tbody");
			// Fields with empty Text get no row, so a section whose fields are all empty renders
			// an empty table body.
			foreach (var field in Resolved.Children.OfType<LcReportInputSubSection>().Where(f => !string.IsNullOrEmpty(f.Text)))
			{
				table.OpenElement(53, "tr");
				table.OpenElement(54, "td");
				table.AddAttribute(55, "style", "width:50%");
				table.AddContent(56, field.Label);
				table.CloseElement();
				table.OpenElement(58, "td");
				table.AddContent(59, field.Text);
				table.CloseElement();
				table.CloseElement();
			}
			table.CloseElement();
		}));
		builder.CloseComponent();
	}

	/// <summary>
	/// Reads Section.Children, not the based-on node. An LcReportInputAreaSubSection gets a 14-line
	/// body field, and every other child gets a single-line heading field.
	/// </summary>
	private void RenderTextAreas(RenderTreeBuilder builder)
	{
		foreach (var child in Section.Children)
		{
			if (child is LcReportInputAreaSubSection)
			{
				builder.OpenComponent<MudTextField<string>>(63);
				builder.AddComponentParameter(64, "Label", child.Label);
				builder.AddComponentParameter(65, "Placeholder", localizer["Body"].Value);
				builder.AddComponentParameter(66, "Lines", 14);
				builder.AddComponentParameter(67, "Value", child.Text);
				builder.AddComponentParameter(68, "ValueChanged",
					EventCallback.Factory.Create<string>(this, (Action<string>)(value => child.Text = value)));
				builder.CloseComponent();
			}
			else
			{
				builder.OpenComponent<MudTextField<string>>(69);
				builder.AddComponentParameter(70, "Label", child.Label);
				builder.AddComponentParameter(71, "Placeholder", localizer["Heading"].Value);
				builder.AddComponentParameter(72, "Value", child.Text);
				builder.AddComponentParameter(73, "ValueChanged",
					EventCallback.Factory.Create<string>(this, (Action<string>)(value => child.Text = value)));
				builder.CloseComponent();
			}
		}
	}

	/// <summary>
	/// For each image child it shows a preview when ReportImages.Src returns one, then a caption
	/// field and a width toggle. A single select-image button follows the loop.
	/// </summary>
	private void RenderImages(RenderTreeBuilder builder)
	{
		foreach (var node in Section.Children)
		{
			if (node is not LcReportImageSubSection image)
				continue;

			var src = ReportImages.Src(image);
			if (src is not null)
			{
				builder.OpenElement(74, "img");
				builder.AddAttribute(75, "src", src);
				// The width comes from ImageScalePercent, and max-width keeps the image inside the
				// page; for example, 75 gives width:75%.
				builder.AddAttribute(76, "style", $"display:block;margin:0 auto;width:{image.ImageScalePercent}%;max-width:100%");
				builder.CloseElement();
			}

			builder.OpenElement(77, "div");
			builder.AddAttribute(78, "class", "d-flex align-end gap-4");

			builder.OpenComponent<MudTextField<string>>(79);
			builder.AddComponentParameter(80, "Label", localizer["Caption"].Value);
			builder.AddComponentParameter(81, "Class", "flex-grow-1");
			builder.AddComponentParameter(82, "Value", image.Text);
			builder.AddComponentParameter(83, "ValueChanged",
				EventCallback.Factory.Create<string>(this, (Action<string>)(value => image.Text = value)));
			builder.CloseComponent();

			builder.OpenComponent<MudTooltip>(85);
			builder.AddComponentParameter(86, "Text", localizer["ImageWidth"].Value);
			builder.AddAttribute(87, "ChildContent", (RenderFragment)(tooltip =>
			{
				tooltip.OpenComponent<MudToggleGroup<int>>(88);
				tooltip.AddComponentParameter(89, "Value", image.ImageScalePercent);
				tooltip.AddComponentParameter(90, "ValueChanged",
					EventCallback.Factory.Create<int>(this, (Action<int>)(v => image.ImageScalePercent = v)));
				tooltip.AddComponentParameter(91, "Size", Size.Small);
				tooltip.AddComponentParameter(92, "SelectionMode", SelectionMode.SingleSelection);
				tooltip.AddComponentParameter(93, "CheckMark", false);
				tooltip.AddAttribute(94, "ChildContent", (RenderFragment)(group =>
				{
					// Each scale item uses sequence through sequence+3, so starts of 95, 100 and
					// 105 take 95–98, 100–103 and 105–108, which stays clear of the 109 used after
					// the loop.
					AddScaleItem(group, 95, 50);
					AddScaleItem(group, 100, 75);
					AddScaleItem(group, 105, 100);
				}));
				tooltip.CloseComponent();
			}));
			builder.CloseComponent();

			builder.CloseElement();
		}

		builder.OpenElement(109, "div");
		builder.AddAttribute(110, "class", "d-flex justify-end");
		builder.OpenComponent<MudButton>(111);
		builder.AddComponentParameter(112, "StartIcon", ImageIcon);
		builder.AddComponentParameter(113, "Size", Size.Small);
		builder.AddComponentParameter(114, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ChooseImage));
		builder.AddAttribute(115, "ChildContent", (RenderFragment)(content => content.AddContent(116, localizer["SelectImage"].Value)));
		builder.CloseComponent();
		builder.CloseElement();
	}

	/// <summary>
	/// Adds one toggle item whose value is the percentage and whose label reads, for example, "50
	/// %".
	/// </summary>
	private static void AddScaleItem(RenderTreeBuilder builder, int sequence, int percent)
	{
		builder.OpenComponent<MudToggleItem<int>>(sequence);
		builder.AddComponentParameter(sequence + 1, "Value", percent);
		builder.AddComponentParameter(sequence + 2, "ChildContent",
			(RenderFragment<bool>)(_ => text => text.AddContent(sequence + 3, $"{percent} %")));
		builder.CloseComponent();
	}

	/// <summary>
	/// Has three outcomes: an info alert when no view is found, a warning carrying the result's
	/// rejection text, or, for each panel, an optional title followed by a chart or a grid.
	/// </summary>
	private void RenderView(RenderTreeBuilder builder)
	{
		if (_view is null)
		{
			builder.OpenComponent<MudAlert>(117);
			builder.AddComponentParameter(118, "Severity", Severity.Info);
			builder.AddAttribute(119, "ChildContent", (RenderFragment)(content => content.AddContent(120, localizer["NoDataInTableYet"].Value)));
			builder.CloseComponent();
			return;
		}

		var rejection = _result?.Rejection;
		if (rejection is not null)
		{
			builder.OpenComponent<MudAlert>(121);
			builder.AddComponentParameter(122, "Severity", Severity.Warning);
			builder.AddAttribute(123, "ChildContent", (RenderFragment)(content => content.AddContent(124, rejection)));
			builder.CloseComponent();
			return;
		}

		// With no result there are no panels, so nothing is drawn.
		foreach (var panel in _result?.Panels ?? Array.Empty<ViewPanel>())
		{
			var panelTitle = panel.Title;
			if (panelTitle is not null)
			{
				builder.OpenComponent<MudText>(125);
				builder.AddComponentParameter(126, "Typo", Typo.subtitle1);
				builder.AddComponentParameter(127, "Class", "mt-2");
				builder.AddAttribute(128, "ChildContent", (RenderFragment)(content => content.AddContent(129, panelTitle)));
				builder.CloseComponent();
			}

			// Only the "table" type uses ResultGrid. Every other view type is drawn as an EChart
			// from the view's Option, with colours taken from the panel's table.
			if (SectionType != "table")
			{
				builder.OpenComponent<EChart>(130);
				builder.AddComponentParameter(131, "Option", _view.Option);
				builder.AddComponentParameter(132, "Result", panel.Table);
				builder.AddComponentParameter(133, "Colors", catalog.ColorsFor(panel.Table));
				builder.AddComponentParameter(134, "Locale", catalog.Locale);
				builder.AddComponentParameter(135, "MoneyUnit", catalog.MoneyUnit);
				builder.AddComponentParameter(136, "Height", "45vh");
				builder.CloseComponent();
			}
			else
			{
				builder.OpenComponent<ResultGrid>(137);
				builder.AddComponentParameter(138, "Result", panel.Table);
				builder.AddComponentParameter(139, "Locale", catalog.Locale);
				builder.AddComponentParameter(140, "EmptyText", localizer["NoDataInTableYet"].Value);
				builder.CloseComponent();
			}
		}
	}

	/// <summary>
	/// Runs each time the parent passes parameters. Clearing the view state first keeps a result
	/// from an earlier section or state from being shown.
	/// </summary>
	protected override async Task OnParametersSetAsync()
	{
		_entry = null;
		_view = null;
		_result = null;
		// _stackedVersions is not cleared here; BuildDashboardAsync resets it on the next build.
		if (!IsOn)
		{
			_dashboardSvgs = [];
			_dashboardRequests = null;
			return;
		}

		if (SectionType == "dashboard")
		{
			await BuildDashboardAsync();
			return;
		}

		if (!IsViewType(SectionType))
			return;

		// The view is looked up from the sub-section's name, which may come from the based-on node
		// or from the project's report sections.
		_entry = ReportViewMap.Find(SubsectionName);
		_view = catalog.ById(_entry?.ViewId);
		if (_view is null)
			return;

		// The parameter is picked from the map entry, the project, and the options the catalog
		// offers for this view.
		var parameter = ReportViewMap.ResolveParameter(_entry, Project, catalog.ParameterOptions(_view!));
		_result = catalog.Run(_view, parameter);

		// Transposing applies only to entries marked for it and only to results that ran Ok. The
		// with expressions build a new result whose panels each carry a transposed table.
		if (_entry!.Transpose && _result.Ok)
		{
			// The rows-per-version tables (agreement terms, life cycle, ...) run
			// tall to the left and wide to the right - turned over, the report
			// matches the app and the page fits the width.
			_result = _result with { Panels = new List<ViewPanel>(_result.Panels
				.Select(p => p with { Table = ReportViewMap.Transpose(p.Table) })) };

		}
	}

	/// <summary>
	/// Dashboards use their own title key. Otherwise the first child's name is used, or the
	/// section's name when that is empty, with "ghost" removed when the name ends in it (for
	/// example, "clientinformationghost" becomes "clientinformation"), and the result is localized.
	/// </summary>
	private string Title()
	{
		if (DashboardSections.IsDashboard(Section.Name))
			return localizer[DashboardSections.TitleKey(Section.Name)];

		var name = string.IsNullOrEmpty(Section.FirstChild?.Name) ? Section.Name : Section.FirstChild!.Name;
		if (name.EndsWith("ghost"))
			name = name.Replace("ghost", "");

		return localizer[name];
	}

	/// <summary>
	/// Starts from empty state and branches on the section name. A name that matches no case leaves
	/// the dashboard empty.
	/// </summary>
	private async Task BuildDashboardAsync()
	{
		_dashboardSvgs = [];
		_dashboardRequests = null;
		_stackedVersions = [];

		switch (Section.Name)
		{
			// No harvest is needed here: each maintenance version's rose chart is built from its
			// LcQuestions and wrapped into a dashboard SVG straight away.
			case "dashboard_maintenance":
				// A rose chart per alternative.
				foreach (var version in Dashboards.MaintenanceVersions(Project))
				{
					var chartSvg = MaintenanceRoseChartRenderer.BuildStandaloneSvg(
						version.Knowledge?.Flats.OfType<LcQuestions>() ?? Enumerable.Empty<LcQuestions>(), localizer);

					_dashboardSvgs.Add(await dashboardService.MakeMaintenanceDashboardSvgAsString(version, chartSvg));
				}
				break;

			case "dashboard_compares":
				var requests = new List<ChartHarvestRequest>();
				// The keys "npv" and "gwp" are the ones OnDashboardHarvested reads back.
				AddCompareRequest(requests, "npv", "summednetpresentvalues");
				AddCompareRequest(requests, "gwp", "gwpsummed");

				// When neither view has data, the dashboard is built at once with both pictures
				// null. Otherwise it waits for the harvest.
				if (requests.Count == 0)
					_dashboardSvgs = [await dashboardService.MakeCompareDashboardSvgAsString(Project, null, null)];
				else
					_dashboardRequests = requests;
				break;

			case "dashboard_alternatives":
				var stacked = catalog.ById("npvversionstacked");
				var stackedResult = stacked is null ? null : catalog.Run(stacked);
				_stackedVersions = Project.ActiveVersions.OfType<LcVersion>().ToList();

				var versionRequests = new List<ChartHarvestRequest>();
				for (var i = 0; i < _stackedVersions.Count; i++)
				{
					// One panel per alternative, matched by the label above it.
					var version = _stackedVersions[i];
					// A panel belongs to a version when its title equals the version's label, or
					// its name if there is no label.
					var panel = stackedResult?.Panels.FirstOrDefault(p =>
						p.Title == (version.Label ?? version.Name));

					// Versions with no panel or an empty table get no request. Their key is then
					// missing, and GetValueOrDefault later yields null for them.
					if (panel is not null && panel.Table.Rows.Count > 0)
						versionRequests.Add(new ChartHarvestRequest(
							$"stacked_{i}", stacked!.Option ?? "", panel.Table,
							catalog.ColorsFor(panel.Table), catalog.Locale, 1220, 512));
				}

				// With nothing to harvest, every version's dashboard is built at once without a
				// picture.
				if (versionRequests.Count == 0)
				{
					foreach (var version in _stackedVersions)
						_dashboardSvgs.Add(await dashboardService.MakeVersionDashboardSvgAsString(version, null));
				}
				else
					_dashboardRequests = versionRequests;
				break;
		}
	}

	/// <summary>
	/// The view as drawn on the dashboard - the app's locale and colours.
	/// </summary>
	private void AddCompareRequest(List<ChartHarvestRequest> requests, string key, string viewId)
	{
		// Runs the view over the first five active versions. A missing view or an empty first
		// table adds no request.
		var view = catalog.ById(viewId);
		if (view is null)
			return;

		var table = catalog.Run(view, Project.ActiveVersions.OfType<LcVersion>().Take(5)).Panels.FirstOrDefault()?.Table;
		if (table is null || table.Rows.Count == 0)
			return;

		requests.Add(new ChartHarvestRequest(key, view.Option ?? "", table, catalog.ColorsFor(table), catalog.Locale, 1120, 256));
	}

	/// <summary>
	/// The harvested pictures go on the dashboard SVGs through the dashboard service.
	/// </summary>
	private async Task OnDashboardHarvested(IReadOnlyDictionary<string, string> pictures)
	{
		// Rebuilds the SVGs for the dashboard that asked. Missing keys give a null picture to the
		// dashboard service.
		switch (Section.Name)
		{
			case "dashboard_compares":
				_dashboardSvgs =
				[
					await dashboardService.MakeCompareDashboardSvgAsString(
						Project, pictures.GetValueOrDefault("npv"),
						pictures.GetValueOrDefault("gwp"))
				];
				break;

			case "dashboard_alternatives":
				_dashboardSvgs = [];
				for (var i = 0; i < _stackedVersions.Count; i++)
					_dashboardSvgs.Add(
						await dashboardService.MakeVersionDashboardSvgAsString(
							_stackedVersions[i], pictures.GetValueOrDefault($"stacked_{i}")));
				break;
		}

		// Clearing the requests stops the harvester from drawing again. The re-render then shows
		// the new SVGs.
		_dashboardRequests = null;
		StateHasChanged();
	}
	/// <summary>
	/// Opens a picker limited to these extensions and returns when no file is chosen. The same data
	/// URL is written into every image child of the section.
	/// </summary>
	private async Task ChooseImage()
	{
		var file = await fileHandling.OpenBytesAsync([".png", ".jpg", ".jfif", ".gif", ".svg"]);
		if (file is null)
			return;

		foreach (var image in Section.Children.OfType<LcReportImageSubSection>())
			image.ImageData = ReportImages.DataUrl(file.Name, file.Data);
	}
}
