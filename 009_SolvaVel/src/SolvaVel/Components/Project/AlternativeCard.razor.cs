/*
 * Renders one alternative (an LcVersion) as a MudBlazor card, built by hand with
 * RenderTreeBuilder, and writes every edit straight back onto the Version object. BuildRenderTree
 * nests fragments in this order: help bubble, card, then header, content, actions and results
 * ticker, with prerequisites and native selects inside the content. IsPopup and Mode choose
 * between a full card and a reduced, inline-editable one. Changes to the development set, the
 * scenarios or the maintenance type also ask the cascaded main layout to refresh. The maintenance
 * switch and the Knowledge child of the Version are kept in step through
 * OnMaintenanceCalculationTypeChanged.
 */
using BaseDocumentsBundle;
using SolvaVel;
using AlvaNor.Services;
using LcModel;
using LcServices;
using SolvaVel.Resources.ResourceFiles;
using SolvaVel.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using MudBlazor;
using MudBlazor.Utilities;
using SimpleExpressionEvaluator;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace LcComponents;

/// <summary>
/// Has no markup file, so every element comes from the builder calls below. Sequence numbers are
/// literal and increasing within each fragment, so Blazor's diff can match the same call site
/// across renders. Keep them fixed when editing.
/// </summary>
public class AlternativeCard : ComponentBase

{
    /// <summary>
    /// Inline style for the native select elements placed inside MudField. It removes the browser
    /// border and background and stretches the select to the field's width, so the outlined
    /// MudField frame shows instead.
    /// </summary>
    private const string nativeSelectStyle = "width:100%;background:transparent;border:0;outline:0;font-size:0.875rem;padding:6px 8px;color:inherit;cursor:pointer;";

    /// <summary>
    /// SVG inner markup strings, passed as the Icon or ToggledIcon parameter of MudBlazor
    /// components below.
    /// </summary>
    private const string EditIcon = "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M14.06 9.02l.92.92L5.92 19H5v-.92l9.06-9.06M17.66 3c-.25 0-.51.1-.7.29l-1.83 1.83 3.75 3.75 1.83-1.83c.39-.39.39-1.02 0-1.41l-2.34-2.34c-.2-.2-.45-.29-.71-.29zm-3.6 3.19L3 17.25V21h3.75L17.81 9.94l-3.75-3.75z\"/>";
    private const string ChevronIcon = "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M10 6L8.59 7.41 13.17 12l-4.58 4.59L10 18l6-6-6-6z\"/>";
    private const string CopyIcon = "<rect fill=\"none\" height=\"24\" width=\"24\"/><path d=\"M18,2H9C7.9,2,7,2.9,7,4v12c0,1.1,0.9,2,2,2h9c1.1,0,2-0.9,2-2V4C20,2.9,19.1,2,18,2z M18,16H9V4h9V16z M3,15v-2h2v2H3z M3,9.5h2v2H3V9.5z M10,20h2v2h-2V20z M3,18.5v-2h2v2H3z M5,22c-1.1,0-2-0.9-2-2h2V22z M8.5,22h-2v-2h2V22z M13.5,22L13.5,22l0-2h2 v0C15.5,21.1,14.6,22,13.5,22z M5,6L5,6l0,2H3v0C3,6.9,3.9,6,5,6z\"/>";
    private const string DeleteIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M6 19c0 1.1.9 2 2 2h8c1.1 0 2-.9 2-2V7H6v12zM19 4h-3.5l-1-1h-5l-1 1H5v2h14V4z\"/>";
    private const string ImageIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M21 19V5c0-1.1-.9-2-2-2H5c-1.1 0-2 .9-2 2v14c0 1.1.9 2 2 2h14c1.1 0 2-.9 2-2zM8.5 13.5l2.5 3.01L14.5 12l4.5 6H5l3.5-4.5z\"/>";
    private const string HideImageIcon = "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><g><path d=\"M21,5c0-1.1-0.9-2-2-2H5.83L21,18.17V5z\"/><path d=\"M2.81,2.81L1.39,4.22L3,5.83V19c0,1.1,0.9,2,2,2h13.17l1.61,1.61l1.41-1.41L2.81,2.81z M6,17l3-4l2.25,3l0.82-1.1l2.1,2.1 H6z\"/></g></g>";

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // With no open project the component renders nothing. Every later builder reads
        // projectService.Project or Version, so this guard comes first.
        if (!projectService.HasProject)
        {
            return;
        }

        builder.OpenComponent<HelpBubble>(0);
        // An empty Id is passed in popup mode, so the popup copy does not reuse the "alternative"
        // help anchor of the main card.
        builder.AddComponentParameter(1, "Id", IsPopup ? "" : "alternative");
        builder.AddComponentParameter(2, "Title", "Alternativkortet");
        builder.AddAttribute(3, "ChildContent", (RenderFragment)BuildCard);
        builder.CloseComponent();
    }

    /// <summary>
    /// The card background comes from versionStyle, so it follows Version.Color on each render.
    /// </summary>
    private void BuildCard(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudCard>(4);
        builder.AddComponentParameter(5, "Class", "ma-0 rounded-lg");
        builder.AddComponentParameter(6, "Style", versionStyle);
        builder.AddComponentParameter(7, "Elevation", Elevation);
        builder.AddAttribute(8, "ChildContent", (RenderFragment)BuildCardBody);
        builder.CloseComponent();
    }

    private void BuildCardBody(RenderTreeBuilder builder)
    {
        // An empty Mode gives the normal card with a header. Any non-empty Mode drops the header
        // and, through MaxFields, lets the ticker show up to 100 fields instead of 3.
        if (string.IsNullOrEmpty(Mode))
        {
            builder.OpenComponent<MudCardHeader>(9);
            builder.AddAttribute(10, "CardHeaderAvatar", (RenderFragment)BuildHeaderAvatar);
            // Sequence numbers jump here (10, 36, 42) because the nested avatar fragment uses 11
            // to 35 and the content fragment uses 43 to 69.
            builder.AddAttribute(36, "CardHeaderActions", (RenderFragment)BuildHeaderActions);
            builder.AddAttribute(42, "CardHeaderContent", (RenderFragment)BuildHeaderContent);
            builder.CloseComponent();
        }

        builder.OpenComponent<MudCardContent>(70);
        builder.AddAttribute(71, "ChildContent", (RenderFragment)BuildCardContent);
        builder.CloseComponent();

        // Actions are always opened. In popup mode BuildCardActions returns at once, so the
        // MudCardActions stays empty.
        builder.OpenComponent<MudCardActions>(187);
        builder.AddAttribute(188, "ChildContent", (RenderFragment)BuildCardActions);
        builder.CloseComponent();

        builder.OpenComponent<HelpBubble>(233);
        builder.AddComponentParameter(234, "Id", "resultat-ticker");
        builder.AddComponentParameter(235, "Title", "Resultater for alternativet");
        builder.AddAttribute(236, "ChildContent", (RenderFragment)(results =>
        {
            results.OpenElement(237, "div");
            results.AddAttribute(238, "class", "d-flex flex-grow-1 gap-4 px-4 pb-2");
            results.OpenComponent<ResultsTicker>(239);
            // The ticker is given the Version's own Results collection and the field limit from
            // MaxFields.
            results.AddComponentParameter(240, "FocusResults", Version.Results);
            results.AddComponentParameter(241, "MaxFields", MaxFields);
            results.CloseComponent();
            results.CloseElement();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Popup mode shows a plain numbered avatar. Otherwise the avatar sits in a clickable span with
    /// an edit badge that opens the rename dialog. Both show Version.Index + 1, so index 0 is shown
    /// as "1".
    /// </summary>
    private void BuildHeaderAvatar(RenderTreeBuilder builder)
    {
        if (IsPopup)
        {
            builder.OpenComponent<MudAvatar>(11);
            builder.AddComponentParameter(12, "Square", true);
            builder.AddComponentParameter(13, "Variant", Variant.Outlined);
            builder.AddComponentParameter(14, "Style", versionAvatarStyle);
            builder.AddAttribute(15, "ChildContent", (RenderFragment)(avatar => avatar.AddContent(16, Version.Index + 1)));
            builder.CloseComponent();
            return;
        }

        builder.OpenComponent<MudTooltip>(17);
        builder.AddComponentParameter(18, "Text", (string)tooltipLocalizer["RenameAlternative"]);
        builder.AddComponentParameter(19, "Delay", appState.TootltipDelay);
        builder.AddAttribute(20, "ChildContent", (RenderFragment)(tooltip =>
        {
            tooltip.OpenElement(21, "span");
            tooltip.AddAttribute(22, "style", "cursor:pointer;");
            // The click handler is on the wrapping span rather than on the avatar, so clicks on
            // the badge also open RenameVersion.
            tooltip.AddAttribute(23, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RenameVersion(Version)));
            tooltip.OpenComponent<MudBadge>(24);
            tooltip.AddComponentParameter(25, "Icon", EditIcon);
            tooltip.AddComponentParameter(26, "Origin", Origin.BottomRight);
            tooltip.AddComponentParameter(27, "Overlap", true);
            tooltip.AddComponentParameter(28, "Color", Color.Default);
            tooltip.AddAttribute(29, "ChildContent", (RenderFragment)(badge =>
            {
                badge.OpenComponent<MudAvatar>(30);
                badge.AddComponentParameter(31, "Square", true);
                badge.AddComponentParameter(32, "Variant", Variant.Outlined);
                badge.AddComponentParameter(33, "Style", versionAvatarStyle);
                badge.AddAttribute(34, "ChildContent", (RenderFragment)(avatar => avatar.AddContent(35, Version.Index + 1)));
                badge.CloseComponent();
            }));
            tooltip.CloseComponent();
            tooltip.CloseElement();
        }));
        builder.CloseComponent();
    }

    private void BuildHeaderActions(RenderTreeBuilder builder)
    {
        if (IsPopup)
        {
            return;
        }

        // Builds the group count label. A count of exactly 1 uses the singular resource. Every
        // other count, 0 included, uses the plural, giving for example "3 " plus the Groups text.
        var groupCount = Version.Groups.Count();
        string groupText = groupCount == 1 ? $"1 {localizer["Group"]}" : $"{groupCount} {localizer["Groups"]}";

        builder.OpenComponent<MudText>(37);
        builder.AddComponentParameter(38, "Typo", Typo.body2);
        builder.AddComponentParameter(39, "Class", "mud-text-secondary mr-2");
        builder.AddAttribute(40, "ChildContent", (RenderFragment)(text => text.AddContent(41, groupText)));
        builder.CloseComponent();
    }

    /// <summary>
    /// Outside a popup the name is a link that navigates to the alternative's own page. In a popup
    /// it becomes a text field that writes each change straight into Version.Name.
    /// </summary>
    private void BuildHeaderContent(RenderTreeBuilder builder)
    {
        if (!IsPopup)
        {
            builder.OpenComponent<HelpBubble>(43);
            builder.AddComponentParameter(44, "Id", "grupper-knap");
            builder.AddComponentParameter(45, "Title", "Alternativets navn");
            builder.AddAttribute(46, "ChildContent", (RenderFragment)(bubble =>
            {
                bubble.OpenComponent<MudTooltip>(47);
                bubble.AddComponentParameter(48, "Text", (string)tooltipLocalizer["EditAlternative"]);
                bubble.AddComponentParameter(49, "Delay", appState.TootltipDelay);
                bubble.AddAttribute(50, "ChildContent", (RenderFragment)(tooltip =>
                {
                    tooltip.OpenComponent<MudLink>(51);
                    tooltip.AddComponentParameter(52, "Color", Color.Secondary);
                    tooltip.AddComponentParameter(53, "Underline", Underline.Hover);
                    tooltip.AddComponentParameter(54, "Typo", Typo.h6);
                    tooltip.AddComponentParameter(55, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => EditVersion(Version)));
                    tooltip.AddAttribute(56, "ChildContent", (RenderFragment)(link =>
                    {
                        link.AddContent(57, Version.Name);
                        link.OpenComponent<MudIcon>(58);
                        link.AddComponentParameter(59, "Icon", ChevronIcon);
                        link.AddComponentParameter(60, "Size", Size.Small);
                        link.AddComponentParameter(61, "Class", "ml-1");
                        link.AddComponentParameter(62, "Style", "vertical-align:middle;");
                        link.CloseComponent();
                    }));
                    tooltip.CloseComponent();
                }));
                bubble.CloseComponent();
            }));
            builder.CloseComponent();
            return;
        }

        builder.OpenComponent<MudTextField<string>>(63);
        builder.AddComponentParameter(64, "HelperText", (string)localizer["Name"]);
        builder.AddComponentParameter(65, "Variant", Variant.Text);
        builder.AddComponentParameter(66, "HelperTextOnFocus", true);
        builder.AddComponentParameter(67, "AutoGrow", true);
        builder.AddComponentParameter(68, "Text", Version.Name);
        // TextChanged assigns Version.Name directly. The popup therefore renames the model as the
        // user types, with no confirm step.
        builder.AddComponentParameter(69, "TextChanged", EventCallback.Factory.Create<string>(this, value => Version.Name = value));
        builder.CloseComponent();
    }

    /// <summary>
    /// Lays out the prerequisites, a description box, and the illustration whose reference is
    /// captured for the image toggle.
    /// </summary>
    private void BuildCardContent(RenderTreeBuilder builder)
    {
        builder.OpenComponent<HelpBubble>(72);
        builder.AddComponentParameter(73, "Id", "beregningsforudsaetninger");
        builder.AddComponentParameter(74, "Title", "Alternativets forudsætninger");
        builder.AddAttribute(75, "ChildContent", (RenderFragment)BuildPrerequisites);
        builder.CloseComponent();

        builder.OpenComponent<MudTextField<string>>(173);
        builder.AddComponentParameter(174, "Variant", Variant.Outlined);
        builder.AddComponentParameter(175, "Lines", 3);
        builder.AddComponentParameter(176, "AutoGrow", true);
        builder.AddComponentParameter(177, "Label", (string)localizer["Description"]);
        builder.AddComponentParameter(178, "MaxLines", 10);
        // With Immediate false, MudBlazor raises ValueChanged when the field loses focus, not on
        // every keystroke. Version.Description is therefore updated on blur.
        builder.AddComponentParameter(179, "Immediate", false);
        builder.AddComponentParameter(180, "Value", Version.Description);
        builder.AddComponentParameter(181, "ValueChanged", EventCallback.Factory.Create<string>(this, value => Version.Description = value));
        builder.CloseComponent();

        builder.OpenComponent<NodeIllustration>(183);
        builder.AddComponentParameter(184, "Node", (LcNode)Version);
        // The reference is only assigned once this component has rendered. OnToggledChanged relies
        // on it, and the toggle button only exists after that render.
        builder.AddComponentReferenceCapture(185, value => illustration = (NodeIllustration)value);
        builder.CloseComponent();
    }

    /// <summary>
    /// Prerequisite inputs. The first is a calculation period limited by Min and Max to 1 through
    /// 120, bound to Version.End. Next come gross floor area and three native selects for
    /// development set, impact scenario and shadow price scenario, then the maintenance type select
    /// paired with its switch.
    /// </summary>
    private void BuildPrerequisites(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudStack>(76);
        builder.AddComponentParameter(77, "Row", true);
        builder.AddComponentParameter(78, "Class", "mb-6");
        builder.AddAttribute(79, "ChildContent", (RenderFragment)(stack =>
        {
            stack.OpenComponent<LccNumericField<int?>>(80);
            stack.AddComponentParameter(81, "Step", (int?)0);
            stack.AddComponentParameter(82, "Class", "alignright");
            stack.AddComponentParameter(83, "Label", (string)localizer["Label_CalculationPeriod"]);
            stack.AddComponentParameter(84, "Format", "N0");
            stack.AddComponentParameter(85, "Min", (int?)1);
            stack.AddComponentParameter(86, "Max", (int?)120);
            stack.AddComponentParameter(87, "HideSpinButtons", true);
            stack.AddComponentParameter(88, "Value", Version.End);
            stack.AddComponentParameter(89, "ValueChanged", EventCallback.Factory.Create<int?>(this, value => Version.End = value));
            stack.CloseComponent();

            stack.OpenComponent<LccNumericField<decimal?>>(91);
            stack.AddComponentParameter(92, "Step", (decimal?)0m);
            stack.AddComponentParameter(93, "Format", "N0");
            stack.AddComponentParameter(94, "AdornmentColor", Color.Transparent);
            stack.AddComponentParameter(95, "Class", "alignright");
            stack.AddComponentParameter(96, "Label", (string)localizer["GrossFloorArea"]);
            stack.AddComponentParameter(97, "HideSpinButtons", true);
            stack.AddComponentParameter(98, "Value", Version.GrossFloorArea);
            stack.AddComponentParameter(99, "ValueChanged", EventCallback.Factory.Create<decimal?>(this, value => Version.GrossFloorArea = value));
            stack.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<MudField>(101);
        builder.AddComponentParameter(102, "Label", (string)localizer["Developmentset"]);
        builder.AddComponentParameter(103, "Variant", Variant.Outlined);
        builder.AddComponentParameter(104, "Margin", Margin.Dense);
        builder.AddComponentParameter(105, "InnerPadding", false);
        // The development set options come from devSets, which is filled once in
        // OnInitializedAsync. The two scenario selects below read the project's children again on
        // every render.
        builder.AddAttribute(106, "ChildContent", NodeSelect(
            devSets.Select(d => d.Node),
            Version.DevelopmentSet,
            EventCallback.Factory.Create<ChangeEventArgs>(this, e => OnDevsetChanged(e.Value?.ToString()))));
        builder.CloseComponent();

        builder.OpenComponent<MudField>(115);
        builder.AddComponentParameter(116, "Label", (string)localizer["ImpactScenario"]);
        builder.AddComponentParameter(117, "Variant", Variant.Outlined);
        builder.AddComponentParameter(118, "Margin", Margin.Dense);
        builder.AddComponentParameter(119, "InnerPadding", false);
        builder.AddAttribute(120, "ChildContent", NodeSelect(
            projectService.Project.ImpactScenarios.Children,
            Version.ImpactScenario,
            EventCallback.Factory.Create<ChangeEventArgs>(this, e => OnImpactScenarioChanged(e.Value?.ToString()))));
        builder.CloseComponent();

        builder.OpenComponent<MudField>(129);
        builder.AddComponentParameter(130, "Label", (string)localizer["ShadowpriceScenario"]);
        builder.AddComponentParameter(131, "Variant", Variant.Outlined);
        builder.AddComponentParameter(132, "Margin", Margin.Dense);
        builder.AddComponentParameter(133, "InnerPadding", false);
        builder.AddAttribute(134, "ChildContent", NodeSelect(
            projectService.Project.ShadowpriceScenarios.Children,
            Version.ShadowpriceScenario,
            EventCallback.Factory.Create<ChangeEventArgs>(this, e => OnShadowpriceScenarioChanged(e.Value?.ToString()))));
        builder.CloseComponent();

        builder.OpenComponent<HelpBubble>(143);
        builder.AddComponentParameter(144, "Id", "vedligeholdsvalg");
        builder.AddComponentParameter(145, "Title", "Vedligeholdsberegning");
        builder.AddAttribute(146, "ChildContent", (RenderFragment)(bubble =>
        {
            bubble.OpenComponent<MudStack>(147);
            bubble.AddComponentParameter(148, "Row", true);
            bubble.AddComponentParameter(149, "AlignItems", (AlignItems?)AlignItems.Center);
            bubble.AddAttribute(150, "ChildContent", (RenderFragment)(stack =>
            {
                stack.OpenComponent<MudField>(151);
                stack.AddComponentParameter(152, "Label", (string)localizer["Label_MaintenanceCalculationType"]);
                stack.AddComponentParameter(153, "Variant", Variant.Outlined);
                stack.AddComponentParameter(154, "Margin", Margin.Dense);
                stack.AddComponentParameter(155, "InnerPadding", false);
                stack.AddComponentParameter(156, "Style", "flex:1");
                // The maintenance select is disabled while the "Brug vedligeholdsplan" switch is
                // off. It can only be changed after the switch has turned plan mode on.
                stack.AddAttribute(157, "ChildContent", NodeSelect(
                    buildingTypeGroups,
                    Version.MaintenanceCalculationType,
                    EventCallback.Factory.Create<ChangeEventArgs>(this, e => OnMaintenanceCalculationTypeChanged(e.Value?.ToString())),
                    !_useVedligeholdsplan));
                stack.CloseComponent();

                // OnVedligeholdsplanToggled may set _useVedligeholdsplan back to true, for example
                // after a cancelled confirmation. The switch value therefore comes from the field
                // on the next render, not from what the user clicked.
                stack.OpenComponent<MudSwitch<bool>>(167);
                stack.AddComponentParameter(168, "Value", _useVedligeholdsplan);
                stack.AddComponentParameter(169, "ValueChanged", EventCallback.Factory.Create<bool>(this, OnVedligeholdsplanToggled));
                stack.AddComponentParameter(170, "Label", "Brug vedligeholdsplan");
                stack.AddComponentParameter(171, "Color", Color.Primary);
                stack.CloseComponent();
            }));
            bubble.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Builds a native select with one option per node. The option value is node.Name and the
    /// visible text is node.Label. The handlers receive e.Value?.ToString() from the change event,
    /// so they always get the Name, never the Label.
    /// </summary>
    private RenderFragment NodeSelect(IEnumerable<LcNode> nodes, string selectedName, EventCallback<ChangeEventArgs> onChange, bool disabled = false) => builder =>
    {
        builder.OpenElement(0, "select");
        builder.AddAttribute(1, "onchange", onChange);
        builder.AddAttribute(2, "style", nativeSelectStyle);
        // Blazor leaves out a boolean attribute whose value is false. With disabled = false the
        // select is therefore fully enabled rather than getting disabled="False".
        builder.AddAttribute(3, "disabled", disabled);
        // Sequence numbers 4 to 7 repeat for every node in the loop. The options carry no @key, so
        // rows are diffed by position. If selectedName matches no node, no option is marked
        // selected and the browser shows the first one. No change event fires for that, so the
        // model keeps its value.
        foreach (var node in nodes)
        {
            builder.OpenElement(4, "option");
            builder.AddAttribute(5, "value", node.Name);
            builder.AddAttribute(6, "selected", node.Name == selectedName);
            builder.AddContent(7, node.Label);
            builder.CloseElement();
        }
        builder.CloseElement();
    };

    /// <summary>
    /// The clone and delete buttons go through the cascaded alternatives host, so the list that
    /// owns this Version performs the change. In popup mode none of these actions are rendered.
    /// </summary>
    private void BuildCardActions(RenderTreeBuilder builder)
    {
        if (IsPopup)
        {
            return;
        }

        builder.OpenComponent<HelpBubble>(189);
        builder.AddComponentParameter(190, "Id", "alternativ-handlinger");
        builder.AddComponentParameter(191, "Title", "Handlinger for alternativet");
        builder.AddAttribute(192, "ChildContent", (RenderFragment)(bubble =>
        {
            bubble.OpenComponent<MudTooltip>(193);
            bubble.AddComponentParameter(194, "Text", (string)tooltipLocalizer["CloneAlternative"]);
            bubble.AddComponentParameter(195, "Delay", appState.TootltipDelay);
            bubble.AddAttribute(196, "ChildContent", (RenderFragment)(tooltip =>
            {
                tooltip.OpenComponent<MudIconButton>(197);
                tooltip.AddComponentParameter(198, "Icon", CopyIcon);
                tooltip.AddComponentParameter(199, "Color", Color.Default);
                tooltip.AddComponentParameter(200, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => alternatives.CloneVersion(Version)));
                tooltip.AddComponentParameter(201, "data-help-field", "Kopiér");
                tooltip.CloseComponent();
            }));
            bubble.CloseComponent();

            bubble.OpenComponent<MudTooltip>(203);
            bubble.AddComponentParameter(204, "Text", (string)tooltipLocalizer["DeleteAlternative"]);
            bubble.AddComponentParameter(205, "Delay", appState.TootltipDelay);
            bubble.AddAttribute(206, "ChildContent", (RenderFragment)(tooltip =>
            {
                tooltip.OpenComponent<MudIconButton>(207);
                tooltip.AddComponentParameter(208, "Icon", DeleteIcon);
                tooltip.AddComponentParameter(209, "Color", Color.Default);
                tooltip.AddComponentParameter(210, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => alternatives.DeleteVersion(Version)));
                tooltip.CloseComponent();
            }));
            bubble.CloseComponent();

            bubble.OpenComponent<MudTooltip>(212);
            bubble.AddComponentParameter(213, "Text", (string)tooltipLocalizer["SetOrDeleteAlternativeImage"]);
            bubble.AddComponentParameter(214, "Delay", appState.TootltipDelay);
            bubble.AddAttribute(215, "ChildContent", (RenderFragment)(tooltip =>
            {
                tooltip.OpenComponent<MudToggleIconButton>(216);
                // The image toggle starts from HasImage, which OnInitializedAsync seeds from
                // Version.HasLocalImage. OnToggledChanged then picks the action by the Version's
                // current image state.
                tooltip.AddComponentParameter(217, "Toggled", HasImage);
                tooltip.AddComponentParameter(218, "ToggledChanged", EventCallback.Factory.Create<bool>(this, OnToggledChanged));
                tooltip.AddComponentParameter(219, "Icon", ImageIcon);
                tooltip.AddComponentParameter(220, "Title", "Choose Image");
                tooltip.AddComponentParameter(221, "ToggledIcon", HideImageIcon);
                tooltip.AddComponentParameter(222, "ToggledTitle", "Remove Image");
                tooltip.CloseComponent();
            }));
            bubble.CloseComponent();

            bubble.OpenComponent<MudTooltip>(224);
            bubble.AddComponentParameter(225, "Text", (string)tooltipLocalizer["IncludeAlternative"]);
            bubble.AddComponentParameter(226, "Delay", appState.TootltipDelay);
            bubble.AddAttribute(227, "ChildContent", (RenderFragment)(tooltip =>
            {
                tooltip.OpenComponent<MudCheckBox<bool>>(228);
                tooltip.AddComponentParameter(229, "Label", (string)localizer["IncludeInReportAndCharts"]);
                tooltip.AddComponentParameter(230, "Value", Version.Include);
                // Include is written straight onto the Version. Per the label, this controls
                // whether the alternative appears in the report and charts.
                tooltip.AddComponentParameter(231, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => Version.Include = value));
                tooltip.CloseComponent();
            }));
            bubble.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Field limit passed to ResultsTicker: 100 when Mode is non-empty, 3 otherwise. For example,
    /// Mode = "compare" gives 100.
    /// </summary>
    private int MaxFields

        {
        get
        {
            if (!string.IsNullOrEmpty(Mode))
            {
                return 100;
            }
            else
            {
                return 3;
            }

        }
    }

    [Parameter]
    public string Mode { get; set; }




    /// <summary>
    /// Elevation of the MudCard, 10 unless the parent sets it.
    /// </summary>
    [Parameter] public int Elevation { get; set; } = 10;


    private string ColorPickerText
    {
        get
        {
             
            return "";
        }

    }

    /// <summary>
    /// A Version whose colour is inherited shows white in a picker. Setting the property stores the
    /// picked colour on Version.Color as a hex string.
    /// </summary>
    private MudColor PickerColor

    {
        get
        {
            return Version.ColorIsInherited ? "#ffffff" : (MudColor)Version.Color;
        }
        set
        {
            Version.Color = value.ToString(MudColorOutputFormats.Hex);
        }
    }

    /// <summary>
    /// Inline card style that puts Version.Color straight into background-color, with height:100%
    /// so cards in a row match in height.
    /// </summary>
    private string versionStyle
    {
        get
        {
            return "height:100%;background-color:" + Version.Color + ";";
        }
    }
    /// <summary>
    /// The avatar text colour is taken from the Neon tone for this Version's index, so each
    /// alternative gets a distinct colour.
    /// </summary>
    private string versionAvatarStyle
    {
        get
        {
            return "color:" + appColorService.GetHexColor(AppColorService.ColorTone.Neon, Version.Index) + ";";
        }
    }

 


    private void PopCalc()
    {
    }

    /// <summary>
    /// Evaluates an arithmetic expression using LccCulture.Culture. It returns null for null input,
    /// for a result of exactly zero, and for any exception thrown while parsing or evaluating. For
    /// example, an input that evaluates to 0 gives null rather than 0.
    /// </summary>
    static private decimal? StringToDecimal(string value)
    {
        decimal? retVal = null;



        try
        {
            ExpressionEvaluator eval = new ExpressionEvaluator(LccCulture.Culture);

            if(value == null)
            {
                return null;
            }

            retVal = eval.Evaluate(value);
            if (retVal == 0.0M)
            {
                return null;
            }
        }
        catch (Exception e)
        {
        }

        return retVal;
    }

    /// <summary>
    /// For a null value, Nullable ToString returns an empty string.
    /// </summary>
    static private string DecimalToString(decimal? value)
    {
        return value.ToString();
    }


    [Inject] IDialogService DialogService { get; set; }
    [Inject] ISnackbar Snackbar { get; set; }

    /// <summary>
    /// Drives the Toggled state of the image button. It is set from the Version at initialisation
    /// and from the toggle afterwards.
    /// </summary>
    bool HasImage { get; set; } = false;

    [Inject] AppState appState{ get; set; }
    [Inject] IAppColorService appColorService{ get; set; }
    [Inject] IStringLocalizer<TooltipResources> tooltipLocalizer { get; set; }
    [Inject] IStringLocalizer<AppResources> localizer { get; set; }

    /// <summary>
    /// Declared async void so it can be the toggle callback. The choice between deleting and
    /// picking an image follows Version.HasLocalImage, not the toggled argument. HasImage is set
    /// first, so the button updates even though the illustration call decides what actually
    /// happens.
    /// </summary>
    public async void OnToggledChanged(bool toggled)
    {
        HasImage = toggled;

        if (Version.HasLocalImage)
        {

            await illustration.DeleteImage();
        }
        else
        {
            await illustration.ChooseImage();

        }

        // Re-renders through the dispatcher, because the awaited illustration calls may finish
        // after the event callback's own render.
        await InvokeAsync(StateHasChanged);
    }
    private NodeIllustration illustration;

    /// <summary>
    /// Cascaded by name from the enclosing alternatives view. It handles cloning and deleting this
    /// Version.
    /// </summary>
    [CascadingParameter(Name="AlternativesComponent")]
    protected IAlternativesHost alternatives {get;set;}

    /// <summary>
    /// Optional cascaded shell. Every handler checks it for null before asking it to update, so the
    /// card still works where no main layout cascades it.
    /// </summary>
    [CascadingParameter(Name = "MainLayout")]
    protected IShellControl mainLayout { get; set; }

    [Parameter]
    public LcVersion Version { get; set; }

    [Parameter]
    public bool IsPopup { get; set; }

    /// <summary>
    /// Stores the chosen development set Name on the Version. It then queues a layout refresh on
    /// the renderer's dispatcher without waiting for it. The same pattern is used for both scenario
    /// handlers below.
    /// </summary>
    private void OnDevsetChanged(string name)
    {
        Version.DevelopmentSet = name;
        if(mainLayout != null)
        {
            InvokeAsync(() => mainLayout.UpdateState());
        }

    }

    private void OnImpactScenarioChanged(string name)
    {
        Version.ImpactScenario = name;
        if (mainLayout != null)
        {
            InvokeAsync(() => mainLayout.UpdateState());
        }
    }

    private void OnShadowpriceScenarioChanged(string name)
    {
        Version.ShadowpriceScenario = name;
        if (mainLayout != null)
        {
            InvokeAsync(() => mainLayout.UpdateState());
        }
    }

    /// <summary>
    /// UI state of the maintenance-plan switch. It starts as true when the Version already has a
    /// MaintenanceCalculationType, and is kept in step by OnVedligeholdsplanToggled.
    /// </summary>
    private bool _useVedligeholdsplan;

    /// <summary>
    /// Turning the switch on selects the first building type group, if any exist. With none, the
    /// switch shows on but no type is set. Turning it off clears the type. If the user cancels the
    /// confirmation, the type stays set and the switch is forced back on, so the UI matches the
    /// model.
    /// </summary>
    private async Task OnVedligeholdsplanToggled(bool value)
    {
        _useVedligeholdsplan = value;
        if (value)
        {
            if (buildingTypeGroups.Any())
            {
                await OnMaintenanceCalculationTypeChanged(buildingTypeGroups.First().Name);
            }
        }
        else
        {
            await OnMaintenanceCalculationTypeChanged(string.Empty);
            if (!string.IsNullOrEmpty(Version.MaintenanceCalculationType))
            {
                _useVedligeholdsplan = true;
            }
        }
    }

    /// <summary>
    /// An empty name switches to row-based maintenance: it removes the Version's Knowledge child
    /// and clears the type. A non-empty name sets the type and, if missing, adds a clone of the
    /// master project's Knowledge under the Version. A cancelled confirmation returns early, so
    /// neither the layout refresh nor StateHasChanged runs.
    /// </summary>
    async Task OnMaintenanceCalculationTypeChanged(string name)
    {
        if (string.IsNullOrEmpty(name))
        {
            // Switching TO row-based — warn if knowledge has answered questions
            var hasAnswers = Version.Knowledge is not null
                && Version.Knowledge.Flats.OfType<LcQuestion>().Any(q => q.IsAnswered);
            if (hasAnswers)
            {
                var parameters = new DialogParameters { ["Body"] = (string)localizer["Confirm_DeleteMaintenanceAnswers"] };
                var options = new DialogOptions { CloseOnEscapeKey = true };
                // Asks before deleting only when some LcQuestion in the Knowledge already has an
                // answer. Unanswered knowledge is removed without a prompt.
                var dialog = await DialogService.ShowAsync<DialogConfirm>(localizer["Warning"], parameters, options);
                var result = await dialog.Result;
                if (result.Canceled) return;
            }
            var knowledge = Version.Knowledge;
            // The Knowledge node is removed before the type is cleared. Afterwards the Version has
            // neither a type nor knowledge, the state that OnVedligeholdsplanToggled checks.
            if (knowledge is not null) Version.DeleteChild(knowledge, true);
            Version.MaintenanceCalculationType = null;
            Snackbar.Add(localizer["Snackbar_SwitchedToRowBasedMaintenance"], Severity.Info);
        }
        else
        {
            // Records the old mode before overwriting it. The "switched to question-based"
            // snackbar then shows only on a change from row-based, not when moving between two
            // groups.
            var wasRowBased = string.IsNullOrEmpty(Version.MaintenanceCalculationType);
            Version.MaintenanceCalculationType = name;
            if (Version.Knowledge is null)
            {
                // The Knowledge node comes from projectService.MasterProject, not from the current
                // project. The -1 argument is passed through to AddCloneToParent unchanged.
                factoryService.AddCloneToParent(
                    projectService.MasterProject.Knowledge,
                    Version,
                    -1);
            }
            if (wasRowBased) Snackbar.Add(localizer["Snackbar_SwitchedToQuestionBasedMaintenance"], Severity.Info);
        }

        if (mainLayout != null)
        {
            InvokeAsync(() => mainLayout.UpdateState());
        }
        // Awaits a re-render so the disabled state of the select and the switch reflect the new
        // MaintenanceCalculationType.
        await InvokeAsync(StateHasChanged);
    }


    private string headerStyle = "color:red;";

    /// <summary>
    /// Runs once per component instance. It snapshots the development sets and maintenance building
    /// type groups into local lists, so later changes to the project's children are not seen until
    /// the card is recreated. It also seeds the switch and image state from the Version.
    /// </summary>
    protected override Task OnInitializedAsync()
    {
        foreach (var devset in projectService.Project.DevelopmentSets.Children)
        {
            devSets.Add(new() { Node = devset});
        }
        if (projectService.Project?.MaintenancePrerequisites is not null)
        {
            buildingTypeGroups.AddRange(projectService.Project.MaintenancePrerequisites.Children);
            
        }

        _useVedligeholdsplan = !string.IsNullOrEmpty(Version.MaintenanceCalculationType);

        HasImage = Version.HasLocalImage;

        // Computes a Pastel-tone background for this Version's index and stores it in headerStyle.
        headerStyle = "background-color:" + appColorService.GetHexColor(AppColorService.ColorTone.Pastel, Version.Index) + ";";

        return Task.CompletedTask;
    }



    /// <summary>
    /// Opens EditTextDialog seeded with the node's Label and waits for it to close. On confirm, the
    /// returned data is written to node.Name. Data that is not a string becomes null through the as
    /// cast. Cancelling leaves the node untouched.
    /// </summary>
    private async Task RenameVersion(LcNode node)
    {
        var param = new DialogParameters
            {
                { "CurrentText", node.Label }

            };
        var options = new DialogOptions { CloseOnEscapeKey = true, MaxWidth = MaxWidth.ExtraExtraLarge , CloseButton = true};



        var dialog = await DialogService.ShowAsync<EditTextDialog>(localizer["Name"], param, options);


        var result = await dialog.Result;
        if (result.Canceled)
        {
            return;
        }


        node.Name = (result.Data as string);


    }



    /// <summary>
    /// Navigates within the app (forceLoad false) and adds a history entry (replace false), so the
    /// browser back button returns to this list.
    /// </summary>
    private void EditVersion(LcVersion version)
    {
        NavigationManager.NavigateTo(ProjectRoutes.Alternative(version), false, false);
    }

    [Parameter] public bool FullList { get; set; }

    [Inject] private NavigationManager NavigationManager { get; set; }
    [Inject] ILcFactoryService factoryService { get; set; }
    [Inject] LcProjectService projectService { get; set; }

    /// <summary>
    /// Wrappers around the project's development set nodes, filled once in OnInitializedAsync and
    /// read by the development set select.
    /// </summary>
    List<ListedDevelopmentSet> devSets = new();

    /// <summary>
    /// Maintenance building type groups from the project's MaintenancePrerequisites. They feed the
    /// maintenance select, and the first entry is the default when the plan switch is turned on.
    /// The list stays empty when the project has no prerequisites node.
    /// </summary>
    List<LcNode> buildingTypeGroups = new();
    /// <summary>
    /// Wraps a development set node. Equality and hashing both use Node.Name, so two wrappers
    /// around different node objects with the same Name count as the same entry.
    /// </summary>
    public class ListedDevelopmentSet
    {
        public LcNode Node { get; set; }

        public override bool Equals(object o)
        {
            return ((o as ListedDevelopmentSet)?.Node.Name == Node.Name);
        }

        public override int GetHashCode()
        {
            return Node.Name.GetHashCode();
        }
    }

    /// <summary>
    /// Calls UpdateState on the main layout directly and synchronously, without the null check and
    /// InvokeAsync used by the change handlers.
    /// </summary>
    void UpdateMainLayoutState()
    {
        mainLayout.UpdateState();
    }
}
