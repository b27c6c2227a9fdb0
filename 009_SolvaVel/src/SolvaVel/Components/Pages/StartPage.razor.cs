/*
 * Builds the start page by hand as a render tree. It shows a panel for the loaded project with a
 * close button, a switch between card and list views, and the template groups from the template
 * catalogue, plus a bottom row that is sent into the shell's bottom section. Templates come as
 * XML: top-level groups hold `group` subgroups, which hold `node` elements whose name, label and
 * description attributes drive each card or tree leaf. Clicking a card only toggles which
 * description is shown, while the open button or a tree leaf goes through OpenTemplate: confirm
 * unload via ProjectOpenFlow, show the busy overlay, load through the catalogue, report the
 * result. After the first render, any command-line template, file or start route held in AppState
 * is consumed once. The component follows the online-user count through an event that it
 * subscribes to on initialisation and drops on disposal.
 */
using AlvaNor.Services;
using SolvaVel.Services;
using LcModel;
using LcServices;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Sections;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using MudBlazor;
using System.Xml.Linq;
using SolvaVel.Resources.ResourceFiles;

namespace LcComponents;

/// <summary>
/// Startsiden: det indlæste projekt, skabelonerne opbygget af gruppefilerne
/// og links til Kontakt og Download.
/// </summary>
public class StartPage : ComponentBase, IDisposable
{
   /// <summary>
   /// Every path that replaces or drops the current project first awaits ConfirmUnloadAsync on this
   /// flow and stops if it returns false; AfterOpen is called only after a successful load.
   /// </summary>
   [Inject] private ProjectOpenFlow opener { get; set; }
   [Inject] private IStringLocalizer<TooltipResources> tooltipLocalizer { get; set; }
   [Inject] private IStringLocalizer<AppResources> localizer { get; set; }
   [Inject] private NavigationManager navigation { get; set; }
   [Inject] private AppState appState { get; set; }
   [Inject] private TemplateCatalogService templates { get; set; }
   [Inject] private IProjectSnapshotStore snapshotStore { get; set; }
   [Inject] private ProjectStateService projectState { get; set; }
   [Inject] private IOnlineUsersService onlineUsers { get; set; }
   [Inject] private ILcFileHandlingService fileHandling { get; set; }
   [Inject] private ILcDocumentService documentService { get; set; }
   [Inject] private LcProjectService projectService { get; set; }

   /// <summary>
   /// May be absent, so every use goes through a null-conditional call; without a layout the busy
   /// overlay and layout refresh are simply skipped.
   /// </summary>
   [CascadingParameter(Name = "MainLayout")] protected IShellControl mainLayout { get; set; }

   /// <summary>Hvilken skabelon (name-attributten) der er åbnet til beskrivelse i kort-visningen.</summary>
   private string expandedTemplate;

   /// <summary>
   /// An expanded XName string, "{namespace}local", converts implicitly to XName, so GroupIcon only
   /// finds svg elements in the SVG namespace, not an svg element without that namespace.
   /// </summary>
   private const string SvgNamespaceName = "{http://www.w3.org/2000/svg}svg";

   /// <summary>
   /// Inner SVG markup handed to MudFab as EndIcon; MudBlazor icon parameters take such markup
   /// strings rather than names.
   /// </summary>
   private const string CloseIcon =
      "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 6.41L17.59 5 12 10.59 6.41 5 5 6.41 10.59 12 5 17.59 6.41 19 12 13.41 17.59 19 19 17.59 13.41 12z\"/>";

   /// <summary>
   /// Inner SVG markup used as the StartIcon of each card's open button.
   /// </summary>
   private const string FolderIcon =
      "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M20 6h-8l-2-2H4c-1.1 0-1.99.9-1.99 2L2 18c0 1.1.9 2 2 2h16c1.1 0 2-.9 2-2V8c0-1.1-.9-2-2-2zm0 12H4V8h16v10z\"/>";

   /// <summary>
   /// Emitted as raw markup on every render. All selectors are scoped under lcc-templates, the
   /// class RenderTemplateGroups puts on its paper, so they reach nothing outside the template
   /// area. The subgroup tint reads --lcc-group-color, set by GroupColorVar, and falls back to the
   /// primary palette colour when the group has none.
   /// </summary>
   private const string TemplateStyles = @"<style>
            .lcc-templates .mud-treeview-item-content { align-items: flex-start; padding-top: 4px; padding-bottom: 4px; }
            .lcc-templates .lcc-template-icon svg { width: 28px; height: 28px; border-radius: 6px; flex: 0 0 auto; }
            .lcc-templates .lcc-template-leaf { cursor: pointer; }
            /* Kortene har fast hoejde og viser kun overskriften; det aabne kort
               vokser nedad med beskrivelse og Aabn-knap, naboerne roerer sig ikke. */
            .lcc-templates .lcc-template-card { cursor: pointer; min-height: 56px; display: flex; flex-direction: column; justify-content: center; transition: background-color .15s ease, border-color .15s ease; }
            .lcc-templates .lcc-template-card:hover { background-color: var(--mud-palette-action-default-hover); border-color: var(--mud-palette-primary); }
            .lcc-templates .lcc-template-card-open { border-color: var(--mud-palette-primary); justify-content: flex-start; }
            .lcc-templates .lcc-template-card .lcc-template-title { display: -webkit-box; -webkit-line-clamp: 2; -webkit-box-orient: vertical; overflow: hidden; }
            .lcc-templates .lcc-template-card-open .lcc-template-title { display: block; }
            .lcc-templates .lcc-template-group + .lcc-template-group { margin-top: 20px; }
            /* Hver undergruppe (""Tomme skabeloner"" ...) i sin egen ramme med en let
               tone af gruppens farve, blandet i fladens farve saa den ogsaa passer i moerk tilstand. */
            .lcc-templates .lcc-template-subgroup {
                border: 1px solid var(--mud-palette-lines-default);
                border-radius: 8px;
                padding: 8px 12px 4px 12px;
                margin: 0 4px 12px 4px;
                background-color: color-mix(in srgb, var(--lcc-group-color, var(--mud-palette-primary)) 10%, var(--mud-palette-surface));
            }
        </style>";

   /// <summary>
   /// Read anew on each render, so a changed delay in AppState reaches the tooltips at the next
   /// rerender.
   /// </summary>
   private double TooltipDelay => appState.TootltipDelay;

   /// <summary>
   /// Sequence numbers are literal constants per call site so the diff can match frames between
   /// renders. Code sharing one builder keeps its ranges disjoint and ascending in call order,
   /// while each ChildContent lambda starts a fresh scope and can reuse low numbers.
   /// </summary>
   protected override void BuildRenderTree(RenderTreeBuilder builder)
   {
      builder.OpenComponent<MudGrid>(0);
      builder.AddAttribute(1, "ChildContent", (RenderFragment)(grid =>
      {
         grid.OpenComponent<MudItem>(2);
         grid.AddComponentParameter(3, "xs", 12);
         grid.AddAttribute(4, "ChildContent", (RenderFragment)(item =>
         {
            // The loaded-project panel (10–46), style markup (50), view switch (60–74) and
            // template groups (80+) all write into the same MudItem builder, which is why their
            // number ranges do not overlap.
            if (projectService.HasProject)
            {
               RenderLoadedProject(item);
            }
            item.AddMarkupContent(50, TemplateStyles);
            RenderViewSwitch(item);
            RenderTemplateGroups(item);
         }));
         grid.CloseComponent();
      }));
      builder.CloseComponent();

      // SectionContent hands the bottom row to the outlet named LcShell.BottomRow in the shell, so
      // it appears there rather than inside the grid; 300 keeps this frame clear of the grid's
      // numbers.
      builder.OpenComponent<SectionContent>(300);
      builder.AddComponentParameter(301, "SectionId", LcShell.BottomRow);
      builder.AddAttribute(302, "ChildContent", (RenderFragment)RenderBottomRow);
      builder.CloseComponent();
   }

   /// <summary>Det indlæste projekt med navn, filnavn og en knap til at lukke det.</summary>
   private void RenderLoadedProject(RenderTreeBuilder builder)
   {
      builder.OpenComponent<MudItem>(10);
      builder.AddComponentParameter(11, "md", 12);
      builder.AddAttribute(12, "ChildContent", (RenderFragment)(item =>
      {
         item.OpenComponent<HelpBubble>(13);
         item.AddComponentParameter(14, "Id", "indlaest-projekt");
         item.AddComponentParameter(15, "Title", "Indlæst projekt");
         item.AddAttribute(16, "ChildContent", (RenderFragment)(bubble =>
         {
            bubble.OpenComponent<MudPaper>(17);
            bubble.AddComponentParameter(18, "Elevation", 0);
            bubble.AddComponentParameter(19, "Class", "mb-4 pa-2");
            bubble.AddAttribute(20, "ChildContent", (RenderFragment)(paper =>
            {
               paper.OpenComponent<MudField>(21);
               paper.AddComponentParameter(22, "Class", "mt-4");
               paper.AddComponentParameter(23, "Label", localizer["LoadedProject"].Value);
               paper.AddComponentParameter(24, "Variant", Variant.Outlined);
               paper.AddAttribute(25, "ChildContent", (RenderFragment)(field =>
               {
                  field.OpenComponent<MudStack>(26);
                  field.AddComponentParameter(27, "Row", true);
                  field.AddComponentParameter(28, "Justify", (Justify?)Justify.SpaceBetween);
                  field.AddAttribute(29, "ChildContent", (RenderFragment)(row =>
                  {
                     row.OpenComponent<MudText>(30);
                     row.AddComponentParameter(31, "Class", "mr-4");
                     row.AddComponentParameter(32, "Typo", Typo.h3);
                     // The project label is read at render time, so it follows the project the
                     // service holds at each rerender.
                     row.AddAttribute(33, "ChildContent", (RenderFragment)(text => text.AddContent(34, projectService.Project.Label)));
                     row.CloseComponent();

                     row.OpenComponent<MudTooltip>(35);
                     row.AddComponentParameter(36, "Text", tooltipLocalizer["CloseProject"].Value);
                     row.AddComponentParameter(37, "Delay", TooltipDelay);
                     row.AddAttribute(38, "ChildContent", (RenderFragment)(tooltip =>
                     {
                        tooltip.OpenComponent<MudFab>(39);
                        tooltip.AddComponentParameter(40, "EndIcon", CloseIcon);
                        // Created with this as receiver, so the page rerenders after CloseProject
                        // finishes.
                        tooltip.AddComponentParameter(41, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseProject));
                        tooltip.AddComponentParameter(42, "Color", Color.Secondary);
                        tooltip.CloseComponent();
                     }));
                     row.CloseComponent();
                  }));
                  field.CloseComponent();

                  field.OpenComponent<MudText>(43);
                  field.AddComponentParameter(44, "Typo", Typo.body1);
                  field.AddAttribute(45, "ChildContent", (RenderFragment)(text =>
                     text.AddContent(46, string.IsNullOrEmpty(projectService.Project.FileName) ? "" : projectService.Project.FileName)));
                  field.CloseComponent();
               }));
               paper.CloseComponent();
            }));
            bubble.CloseComponent();
         }));
         item.CloseComponent();
      }));
      builder.CloseComponent();
   }

   /// <summary>Kontakten der skifter mellem kort- og listevisning af skabelonerne.</summary>
   private void RenderViewSwitch(RenderTreeBuilder builder)
   {
      builder.OpenComponent<MudStack>(60);
      builder.AddComponentParameter(61, "Row", true);
      builder.AddComponentParameter(62, "Justify", (Justify?)Justify.FlexEnd);
      builder.AddComponentParameter(63, "AlignItems", (AlignItems?)AlignItems.Center);
      builder.AddComponentParameter(64, "Class", "mb-1");
      builder.AddAttribute(65, "ChildContent", (RenderFragment)(stack =>
      {
         stack.OpenComponent<HelpBubble>(66);
         stack.AddComponentParameter(67, "Id", "skabelon-visning");
         stack.AddComponentParameter(68, "Title", "Kort eller liste");
         stack.AddAttribute(69, "ChildContent", (RenderFragment)(bubble =>
         {
            bubble.OpenComponent<MudSwitch<bool>>(70);
            // One-way value from AppState; the switch only changes when the new value written
            // through ValueChanged is read back at the next render.
            bubble.AddComponentParameter(71, "Value", appState.ShowTemplatesAsList);
            // The async setter stores the choice, and because the callback is bound to this
            // component, the page rerenders once it finishes and RenderTemplateGroups picks the
            // other view.
            bubble.AddComponentParameter(72, "ValueChanged", EventCallback.Factory.Create<bool>(this, (bool v) => appState.SetShowTemplatesAsListAsync(v)));
            bubble.AddComponentParameter(73, "Label", localizer["ShowAsList"].Value);
            bubble.AddComponentParameter(74, "LabelPlacement", Placement.Start);
            bubble.CloseComponent();
         }));
         stack.CloseComponent();
      }));
      builder.CloseComponent();
   }

   /// <summary>Skabelongrupperne, enten som kort eller som træ.</summary>
   private void RenderTemplateGroups(RenderTreeBuilder builder)
   {
      builder.OpenComponent<HelpBubble>(80);
      builder.AddComponentParameter(81, "Id", "projektgrupper");
      builder.AddComponentParameter(82, "Title", "Projektgrupper");
      builder.AddAttribute(83, "ChildContent", (RenderFragment)(bubble =>
      {
         bubble.OpenComponent<MudPaper>(84);
         bubble.AddComponentParameter(85, "Elevation", 0);
         bubble.AddComponentParameter(86, "Class", "pa-2 lcc-templates");
         bubble.AddAttribute(87, "ChildContent", (RenderFragment)(paper =>
         {
            // The same catalogue data is drawn in both branches; only the layout differs, and card
            // expansion state is not used by the tree.
            if (!appState.ShowTemplatesAsList)
            {
               RenderTemplateCards(paper);
            }
            else
            {
               RenderTemplateTree(paper);
            }
         }));
         bubble.CloseComponent();
      }));
      builder.CloseComponent();
   }

   /// <summary>
   /// Serialises the first svg found anywhere under the group and injects it as raw markup; a group
   /// without one gets an empty MarkupString, so the icon span stays empty.
   /// </summary>
   private static MarkupString GroupIcon(XElement group)
   {
      return new MarkupString(group.Descendants(SvgNamespaceName).FirstOrDefault()?.ToString() ?? "");
   }

   /// <summary>
   /// Shared by the card header and the tree's group row, so both views show the same icon and
   /// coloured label.
   /// </summary>
   private void RenderGroupHeader(RenderTreeBuilder builder, XElement group)
   {
      builder.OpenElement(0, "span");
      builder.AddAttribute(1, "class", "lcc-template-icon");
      builder.AddContent(2, GroupIcon(group));
      builder.CloseElement();
      builder.OpenComponent<MudText>(3);
      builder.AddComponentParameter(4, "Typo", Typo.h3);
      // Inline colour from the group's color attribute, or an empty style when the attribute is
      // missing or empty.
      builder.AddComponentParameter(5, "Style", GroupLabelStyle(group));
      builder.AddAttribute(6, "ChildContent", (RenderFragment)(text => text.AddContent(7, group.Attribute("label")?.Value)));
      builder.CloseComponent();
   }

   private void RenderTemplateCards(RenderTreeBuilder builder)
   {
      // The catalogue's groups are enumerated on every render, so anything the catalogue exposes
      // at that moment is drawn.
      foreach (XElement group in templates.Groups)
      {
         builder.OpenElement(90, "div");
         builder.AddAttribute(91, "class", "lcc-template-group");
         builder.AddAttribute(92, "data-help-field", group.Attribute("label")?.Value);

         builder.OpenComponent<MudStack>(93);
         builder.AddComponentParameter(94, "Row", true);
         builder.AddComponentParameter(95, "AlignItems", (AlignItems?)AlignItems.Center);
         builder.AddComponentParameter(96, "Spacing", 2);
         builder.AddComponentParameter(97, "Class", "mb-2");
         builder.AddAttribute(98, "ChildContent", (RenderFragment)(header => RenderGroupHeader(header, group)));
         builder.CloseComponent();

         // Only direct `group` children become subgroups; the loop skips other child elements of
         // the top-level group.
         foreach (XElement subgroup in group.Elements("group"))
         {
            builder.OpenElement(99, "div");
            builder.AddAttribute(100, "class", "lcc-template-subgroup");
            // The tint variable comes from the top-level group, not the subgroup, so every
            // subgroup frame within one group shares its colour.
            builder.AddAttribute(101, "style", GroupColorVar(group));
            builder.AddAttribute(102, "data-help-field", subgroup.Attribute("label")?.Value);

            builder.OpenComponent<MudText>(103);
            builder.AddComponentParameter(104, "Typo", Typo.h6);
            builder.AddComponentParameter(105, "Class", "mb-1");
            builder.AddAttribute(106, "ChildContent", (RenderFragment)(text => text.AddContent(107, subgroup.Attribute("label")?.Value)));
            builder.CloseComponent();

            builder.OpenComponent<MudGrid>(108);
            builder.AddComponentParameter(109, "Spacing", 2);
            builder.AddComponentParameter(110, "Class", "mb-2");
            builder.AddAttribute(111, "ChildContent", (RenderFragment)(grid =>
            {
               // Only `node` children of a subgroup become cards; each card is drawn with the same
               // sequence numbers, as usual inside a loop.
               foreach (XElement node in subgroup.Elements("node"))
               {
                  RenderTemplateCard(grid, node);
               }
            }));
            builder.CloseComponent();

            builder.CloseElement();
         }

         builder.CloseElement();
      }
   }

   /// <summary>Ét skabelonkort: klik åbner/lukker beskrivelsen, knappen åbner skabelonen.</summary>
   private void RenderTemplateCard(RenderTreeBuilder builder, XElement node)
   {
      // The template name is captured once here and used both for the open/closed check and by the
      // click lambdas below.
      string name = node.Attribute("name")?.Value;
      // Only one card can be open because expandedTemplate holds a single name; this is evaluated
      // at render time, so a toggle shows after the rerender the click triggers.
      bool isOpen = expandedTemplate == name;

      builder.OpenComponent<MudItem>(0);
      builder.AddComponentParameter(1, "xs", 12);
      builder.AddComponentParameter(2, "sm", 6);
      builder.AddComponentParameter(3, "md", 4);
      builder.AddComponentParameter(4, "lg", 3);
      builder.AddAttribute(5, "ChildContent", (RenderFragment)(item =>
      {
         item.OpenComponent<MudPaper>(6);
         item.AddComponentParameter(7, "Outlined", true);
         // The open card gets the extra class that the styles use to highlight its border and let
         // its title wrap without the two-line clamp.
         item.AddComponentParameter(8, "Class", "px-3 py-2 lcc-template-card" + (isOpen ? " lcc-template-card-open" : ""));
         item.AddComponentParameter(9, "data-help-field", node.Attribute("label")?.Value);
         // A click anywhere on the card calls ToggleTemplate; the callback is bound to this
         // component, so the page rerenders and the collapse opens or closes.
         item.AddComponentParameter(10, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ToggleTemplate(name)));
         item.AddAttribute(11, "ChildContent", (RenderFragment)(card =>
         {
            card.OpenComponent<MudText>(12);
            card.AddComponentParameter(13, "Typo", Typo.subtitle1);
            card.AddComponentParameter(14, "Class", "lcc-template-title");
            card.AddComponentParameter(15, "Style", "font-weight:600;line-height:1.3");
            card.AddAttribute(16, "ChildContent", (RenderFragment)(text => text.AddContent(17, node.Attribute("label")?.Value)));
            card.CloseComponent();

            card.OpenComponent<MudCollapse>(18);
            // Driven by isOpen alone, so the collapse follows expandedTemplate on each render.
            card.AddComponentParameter(19, "Expanded", isOpen);
            card.AddAttribute(20, "ChildContent", (RenderFragment)(collapse =>
            {
               collapse.OpenComponent<MudText>(21);
               collapse.AddComponentParameter(22, "Typo", Typo.body2);
               collapse.AddComponentParameter(23, "Class", "mud-text-secondary mt-1");
               collapse.AddAttribute(24, "ChildContent", (RenderFragment)(text => text.AddContent(25, node.Attribute("description")?.Value)));
               collapse.CloseComponent();

               collapse.OpenElement(26, "div");
               collapse.AddAttribute(27, "class", "d-flex justify-end mt-2");
               // Stops the click on the open button from bubbling to the card's onclick, which
               // would otherwise also toggle the card closed while the template opens.
               collapse.AddEventStopPropagationAttribute(28, "onclick", true);
               collapse.OpenComponent<MudButton>(29);
               collapse.AddComponentParameter(30, "Variant", Variant.Filled);
               collapse.AddComponentParameter(31, "Color", Color.Primary);
               collapse.AddComponentParameter(32, "Size", Size.Small);
               collapse.AddComponentParameter(33, "StartIcon", FolderIcon);
               // The card path to OpenTemplate: a first click opens the description and only this
               // button loads the template.
               collapse.AddComponentParameter(34, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenTemplate(name)));
               collapse.AddAttribute(35, "ChildContent", (RenderFragment)(button => button.AddContent(36, localizer["Menu_File_OpenFile"].Value)));
               collapse.CloseComponent();
               collapse.CloseElement();
            }));
            card.CloseComponent();
         }));
         item.CloseComponent();
      }));
      builder.CloseComponent();
   }

   private void RenderTemplateTree(RenderTreeBuilder builder)
   {
      // Tree items carry string values: GroupKey strings for group and subgroup rows and template
      // names for leaves.
      builder.OpenComponent<MudTreeView<string>>(140);
      builder.AddComponentParameter(141, "Hover", true);
      builder.AddComponentParameter(142, "Dense", true);
      builder.AddComponentParameter(143, "ExpandOnClick", true);
      builder.AddAttribute(144, "ChildContent", (RenderFragment)(tree =>
      {
         foreach (XElement group in templates.Groups)
         {
            tree.OpenComponent<MudTreeViewItem<string>>(145);
            // GroupKey makes the value unique even when two groups share a label, as the tree
            // needs distinct values.
            tree.AddComponentParameter(146, "Value", GroupKey(group));
            // Groups start expanded, so the full template list shows without extra clicks.
            tree.AddComponentParameter(147, "Expanded", true);
            tree.AddComponentParameter(148, "data-help-field", group.Attribute("label")?.Value);
            // BodyContent replaces the item's default text with the same icon and coloured label
            // header the card view uses.
            tree.AddAttribute(149, "BodyContent", (RenderFragment<MudTreeViewItem<string>>)(context => body =>
            {
               body.OpenComponent<MudStack>(150);
               body.AddComponentParameter(151, "Row", true);
               body.AddComponentParameter(152, "AlignItems", (AlignItems?)AlignItems.Center);
               body.AddComponentParameter(153, "Spacing", 2);
               body.AddAttribute(154, "ChildContent", (RenderFragment)(header => RenderGroupHeader(header, group)));
               body.CloseComponent();
            }));
            tree.AddAttribute(155, "ChildContent", (RenderFragment)(groupItems =>
            {
               // As in the card view, only direct `group` children of a group are drawn, each
               // through RenderTreeSubgroup.
               foreach (XElement subgroup in group.Elements("group"))
               {
                  RenderTreeSubgroup(groupItems, subgroup);
               }
            }));
            tree.CloseComponent();
         }
      }));
      builder.CloseComponent();
   }

   private void RenderTreeSubgroup(RenderTreeBuilder builder, XElement subgroup)
   {
      builder.OpenComponent<MudTreeViewItem<string>>(0);
      // Keyed by label and sibling position, same as top-level groups.
      builder.AddComponentParameter(1, "Value", GroupKey(subgroup));
      builder.AddComponentParameter(2, "Expanded", true);
      builder.AddComponentParameter(3, "data-help-field", subgroup.Attribute("label")?.Value);
      builder.AddAttribute(4, "BodyContent", (RenderFragment<MudTreeViewItem<string>>)(context => body =>
      {
         body.OpenComponent<MudText>(5);
         body.AddComponentParameter(6, "Typo", Typo.h6);
         body.AddAttribute(7, "ChildContent", (RenderFragment)(text => text.AddContent(8, subgroup.Attribute("label")?.Value)));
         body.CloseComponent();
      }));
      // Only `node` children become leaves under the subgroup.
      builder.AddAttribute(9, "ChildContent", (RenderFragment)(leaves =>
      {
         foreach (XElement node in subgroup.Elements("node"))
         {
            RenderTreeLeaf(leaves, node);
         }
      }));
      builder.CloseComponent();
   }

   private void RenderTreeLeaf(RenderTreeBuilder builder, XElement node)
   {
      // Null when the node has no name attribute; OpenTemplate then returns at once, so clicking
      // such a leaf does nothing.
      string name = node.Attribute("name")?.Value;
      builder.OpenComponent<MudTreeViewItem<string>>(0);
      builder.AddComponentParameter(1, "Value", name);
      builder.AddComponentParameter(2, "Class", "lcc-template-leaf");
      // Unlike a card, a single click on a leaf opens the template at once; the tooltip with label
      // and description takes the place of the card's expand step.
      builder.AddComponentParameter(3, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenTemplate(name)));
      builder.AddComponentParameter(4, "data-help-field", node.Attribute("label")?.Value);
      builder.AddAttribute(5, "BodyContent", (RenderFragment<MudTreeViewItem<string>>)(context => body =>
      {
         body.OpenComponent<MudTooltip>(6);
         body.AddComponentParameter(7, "Arrow", true);
         body.AddComponentParameter(8, "Text", tooltipLocalizer["ClickToOpenProject"].Value);
         body.AddComponentParameter(9, "Delay", TooltipDelay);
         body.AddAttribute(10, "ChildContent", (RenderFragment)(tooltip =>
         {
            tooltip.OpenElement(11, "div");
            tooltip.OpenComponent<MudText>(12);
            tooltip.AddComponentParameter(13, "Typo", Typo.body1);
            tooltip.AddAttribute(14, "ChildContent", (RenderFragment)(text => text.AddContent(15, node.Attribute("label")?.Value)));
            tooltip.CloseComponent();
            tooltip.OpenComponent<MudText>(16);
            tooltip.AddComponentParameter(17, "Typo", Typo.body2);
            tooltip.AddComponentParameter(18, "Class", "mud-text-secondary");
            tooltip.AddAttribute(19, "ChildContent", (RenderFragment)(text => text.AddContent(20, node.Attribute("description")?.Value)));
            tooltip.CloseComponent();
            tooltip.CloseElement();
         }));
         body.CloseComponent();
      }));
      builder.CloseComponent();
   }

   /// <summary>Bundlinjen: Kontakt, Download, version og antal brugere online.</summary>
   private void RenderBottomRow(RenderTreeBuilder builder)
   {
      builder.OpenComponent<MudStack>(0);
      builder.AddComponentParameter(1, "Row", true);
      builder.AddComponentParameter(2, "AlignItems", (AlignItems?)AlignItems.Center);
      builder.AddComponentParameter(3, "Spacing", 6);
      builder.AddComponentParameter(4, "Class", "px-4");
      builder.AddComponentParameter(5, "Style", "height:100%");
      builder.AddAttribute(6, "ChildContent", (RenderFragment)(row =>
      {
         row.OpenComponent<MudLink>(7);
         row.AddComponentParameter(8, "Href", "https://calc-tool.example/kontakt");
         // Opens in a new browser tab so the app stays on the start page.
         row.AddComponentParameter(9, "Target", "_blank");
         row.AddComponentParameter(10, "Typo", Typo.body2);
         row.AddAttribute(11, "ChildContent", (RenderFragment)(link => link.AddContent(12, localizer["Contact"].Value)));
         row.CloseComponent();

         row.OpenComponent<MudLink>(13);
         row.AddComponentParameter(14, "Href", "https://calc-tool-en.example/download");
         row.AddComponentParameter(15, "Target", "_blank");
         row.AddComponentParameter(16, "Typo", Typo.body2);
         row.AddAttribute(17, "ChildContent", (RenderFragment)(link => link.AddContent(18, localizer["DownloadLatest"].Value)));
         row.CloseComponent();

         // The spacer takes the free width so the version text and online count sit at the right
         // end of the row.
         row.OpenComponent<MudSpacer>(19);
         row.CloseComponent();

         row.OpenComponent<MudText>(20);
         row.AddComponentParameter(21, "Typo", Typo.body2);
         row.AddComponentParameter(22, "Class", "mud-text-secondary");
         row.AddAttribute(23, "ChildContent", (RenderFragment)(text => text.AddContent(24, LcConstants.AppNameAndVersion)));
         row.CloseComponent();

         // The online count is only shown when the service reports it is available; otherwise the
         // row ends with the version.
         if (onlineUsers.IsAvailable)
         {
            row.OpenComponent<MudText>(25);
            row.AddComponentParameter(26, "Typo", Typo.body2);
            row.AddComponentParameter(27, "Class", "mud-text-secondary");
            // The count is passed as the format argument of the localized text.
            row.AddAttribute(28, "ChildContent", (RenderFragment)(text => text.AddContent(29, localizer["UsersOnlineCount", onlineUsers.Count].Value)));
            row.CloseComponent();
         }
      }));
      builder.CloseComponent();
   }

   /// <summary>
   /// A click on the open card's name clears it; a click on another name replaces it. With
   /// expandedTemplate "A", clicking "B" gives "B", and clicking "B" again gives null.
   /// </summary>
   private void ToggleTemplate(string name)
   {
      expandedTemplate = expandedTemplate == name ? null : name;
   }

   protected override void OnInitialized()
   {
      // Paired with the unsubscribe in Dispose; without it the page would not refresh when the
      // count changes.
      onlineUsers.CountChanged += OnOnlineUsersChanged;
   }

   private void OnOnlineUsersChanged()
   {
      // The event may be raised outside the renderer's context, so the rerender is queued through
      // InvokeAsync instead of calling StateHasChanged directly.
      InvokeAsync(StateHasChanged);
   }

   public void Dispose()
   {
      // Removes the handler so the service no longer refers to this component or tries to rerender
      // it after disposal.
      onlineUsers.CountChanged -= OnOnlineUsersChanged;
   }

   protected override async Task OnAfterRenderAsync(bool firstRender)
   {
      // Command-line arguments are handled only once per component instance, after the page is
      // first on screen.
      if (firstRender)
      {
         await HandleStartupArgumentsAsync();
      }
   }

   /// <summary>Kommandolinjens argumenter: åbn skabelonen eller filen, og er
   /// ingen af dem angivet, hop til startruten.</summary>
   private async Task HandleStartupArgumentsAsync()
   {
      // Template and file are read into locals and cleared in AppState before anything is awaited,
      // so a later start page will not open them again.
      string template = appState.CmdTemplateName;
      string file = appState.CmdFileName;
      appState.CmdTemplateName = null;
      appState.CmdFileName = null;
      // A template wins over a file, and a file wins over the start route; only the first one
      // present is acted on.
      if (!string.IsNullOrEmpty(template))
      {
         await OpenTemplate(template);
         return;
      }
      if (!string.IsNullOrEmpty(file))
      {
         await OpenFileFromCommandLine(file);
         return;
      }
      // The start route is used only when neither a template nor a file was given, and it is
      // cleared before navigating so it is consumed once.
      if (!string.IsNullOrEmpty(appState.CmdInitialRoute))
      {
         string route = appState.CmdInitialRoute;
         appState.CmdInitialRoute = null;
         navigation.NavigateTo(route);
      }
   }

   private string GroupLabelStyle(XElement group)
   {
      string color = group.Attribute("color")?.Value;
      // Example: color="#c00" gives "color:#c00;", and a missing attribute gives an empty style.
      return string.IsNullOrEmpty(color) ? "" : $"color:{color};";
   }

   /// <summary>Gruppens egen farve som CSS-variabel ("--lcc-group-color") —
   /// underrammerne henter farven derfra.
   /// Tom streng når gruppen ikke har farve.</summary>
   private static string GroupColorVar(XElement group)
   {
      string color = group.Attribute("color")?.Value;
      return string.IsNullOrEmpty(color) ? "" : $"--lcc-group-color:{color};";
   }

   /// <summary>Unik nøgle for en gruppe (MudTreeViewItem skal have unikke
   /// Value): label + position blandt søskende.</summary>
   private static string GroupKey(XElement group)
   {
      // ElementsBeforeSelf counts every preceding sibling element, not only `group` ones. Example:
      // the third child labelled "Steel" gives "Steel#2"; without a label it gives "#2".
      return $"{group.Attribute("label")?.Value}#{group.ElementsBeforeSelf().Count()}";
   }

   /// <summary>Åbner en skabelon under navn: bekræft først at det åbne projekt må
   /// lægges væk, vis operationspanelet mens projektet indlæses, og meld
   /// resultatet.</summary>
   private async Task OpenTemplate(string name)
   {
      // Without a name there is nothing to open, so no confirmation dialog or overlay is shown.
      if (string.IsNullOrEmpty(name)) return;
      // Dialogløftet først — ellers skulle operationspanelet åbnes og straks lukkes igen.
      if (!await opener.ConfirmUnloadAsync())
      {
         return;
      }
      // The overlay goes up only after the user has agreed to drop the current project.
      mainLayout?.ShowBuzyOverlay(localizer["TemplateSelected"]);
      // Awaits briefly before the load starts.
      await Task.Delay(30);
      // The finally block takes the overlay down whether the load returns a project, returns null
      // or throws.
      try
      {
         LcProject loaded = await templates.OpenAsync(name);
         if (loaded != null)
         {
            // Success is reported with the loaded project's label, then AfterOpen lets the open
            // flow finish with the layout.
            appState.Message(AppMessageType.Success, $"{loaded.Label}  {localizer["TemplateLoaded"]}");
            opener.AfterOpen(mainLayout);
         }
         else
         {
            // A null result is reported with the requested name and the project service's last
            // error text.
            appState.Message(AppMessageType.Error, $"{name} {localizer["NothingLoaded"]} {projectService.LastError}");
         }
      }
      finally
      {
         mainLayout?.HideBuzyOverlay();
      }
   }

   /// <summary>Kommandolinjen peger på en fil: åbn den og aktivér projektet,
   /// ellers meld at intet blev indlæst.</summary>
   private async Task OpenFileFromCommandLine(string path)
   {
      // Same confirm-first gate as OpenTemplate, but no busy overlay is shown while the file
      // loads.
      if (!await opener.ConfirmUnloadAsync())
      {
         return;
      }
      // The command-line path goes through the recent-file route of the file service, and a null
      // result means nothing was loaded.
      var found = await fileHandling.OpenRecentAsync(path);
      if (found != null)
      {
         opener.AfterOpen(mainLayout);
      }
      else
      {
         // The error names the file through RecentDisplayName and adds the project service's last
         // error.
         appState.Message(AppMessageType.Error, $"{AlvaNor.Services.ProjectOpenFlow.RecentDisplayName(path)} {localizer["NothingLoaded"]} {projectService.LastError}");
      }
   }

   /// <summary>
   /// Closing runs in order: confirm unload, clear stored snapshots, unload the project, clear the
   /// project state, update the window title, refresh the layout, then rerender this page.
   /// </summary>
   private async Task CloseProject()
   {
      if (!await opener.ConfirmUnloadAsync())
      {
         return;
      }
      // Efter et eventuelt dialogløft — de ændringer brugeren valgte at bevare,
      // skal ikke smides væk af lukningen.
      await snapshotStore.ClearAsync();
      projectService.UnloadProject();
      // Both values set to null so the project state no longer refers to the unloaded project.
      projectState.SetProject(null, null);
      appState.UpdateWindowTitle(projectService);
      mainLayout?.UpdateState();
      // Rerenders so the page is rebuilt against the unloaded project.
      StateHasChanged();
   }
}
