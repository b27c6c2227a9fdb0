/*
 * Renders the children of a parameter node as a MudBlazor grid of cards, one card per child, each
 * holding a table of that child's own children. Each row shows its node's label and the value of
 * its first child, and in edit mode that value is written straight back into the model node. Card
 * buttons clone or delete the child through its parent node. The factory service does the copying,
 * and the cloned node's label is made unique among its siblings before it is appended. Because the
 * button callbacks are bound to this component, it re-renders after each change.
 */
using LcModel;
using LcServices;
using LcViews;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

using System.Collections.Generic;
using System.Threading.Tasks;

namespace LcComponents {

   public class DevsetCollectionComponent : ComponentBase {

      /// <summary>
      /// Raw SVG path markup passed as the icon content of the clone button.
      /// </summary>
      private const string svgCopy = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M16 1H4c-1.1 0-2 .9-2 2v14h2V3h12V1zm3 4H8c-1.1 0-2 .9-2 2v14c0 1.1.9 2 2 2h11c1.1 0 2-.9 2-2V7c0-1.1-.9-2-2-2zm0 16H8V7h11v14z\"/>";
      /// <summary>
      /// Raw SVG path markup passed as the icon content of the delete button.
      /// </summary>
      private const string svgDelete = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M6 19c0 1.1.9 2 2 2h8c1.1 0 2-.9 2-2V7H6v12zM19 4h-3.5l-1-1h-5l-1 1H5v2h14V4z\"/>";

      /// <summary>
      /// Sequence numbers are constants fixed to each call site so the renderer can match frames
      /// when it compares renders. Call sites inside the loop reuse the same numbers on every pass.
      /// </summary>
      protected override void BuildRenderTree(RenderTreeBuilder __builder) {

         // Nothing is rendered until the parent supplies a node.
         if (DevSets != null) {
            __builder.OpenComponent<MudGrid>(0);
            __builder.AddAttribute(1, "ChildContent", (RenderFragment)(grid => {
               // Each child becomes one grid item, so n children give n cards.
               foreach (LcNode devset in DevSets?.Children) {
                  grid.OpenComponent<MudItem>(2);
                  // Sets a column span of 2 at the md breakpoint.
                  grid.AddAttribute(3, "md", 2);
                  grid.AddAttribute(4, "ChildContent", (RenderFragment)(item => {
                     item.OpenComponent<MudCard>(5);
                     item.AddAttribute(6, "ChildContent", (RenderFragment)(card => {
                        card.OpenComponent<MudCardHeader>(7);
                        card.AddAttribute(8, "ChildContent", (RenderFragment)(header => {
                           header.OpenComponent<MudText>(9);
                           header.AddAttribute(10, "ChildContent", (RenderFragment)(text => text.AddContent(11, devset.Label)));
                           header.CloseComponent();
                        }));
                        card.CloseComponent();

                        card.OpenComponent<MudCardContent>(13);
                        card.AddAttribute(14, "ChildContent", (RenderFragment)(content => {
                           content.OpenComponent<MudTable<LcNode>>(15);
                           content.AddAttribute(16, "Items", (IEnumerable<LcNode>)devset.Children);
                           content.AddAttribute(17, "Dense", true);
                           // A Locked value of null counts as unlocked, so only an explicit true
                           // makes the table read-only.
                           content.AddAttribute(18, "ReadOnly", devset.Locked.HasValue && devset.Locked.Value);
                           content.AddAttribute(19, "CanCancelEdit", true);
                           content.AddAttribute(20, "HeaderContent", (RenderFragment)(head => {
                              head.OpenComponent<MudTh>(21);
                              head.AddAttribute(22, "ChildContent", (RenderFragment)(th => th.AddContent(23, "Name")));
                              head.CloseComponent();
                              head.OpenComponent<MudTh>(25);
                              head.AddAttribute(26, "ChildContent", (RenderFragment)(th => th.AddContent(27, "Precent")));
                              head.CloseComponent();
                           }));
                           // Each row node must have at least one child, because the value shown
                           // is the first child's Value and an empty list throws here.
                           content.AddAttribute(28, "RowTemplate", (RenderFragment<LcNode>)(context => row => {
                              row.OpenComponent<MudTd>(29);
                              row.AddAttribute(30, "DataLabel", "Name");
                              row.AddAttribute(31, "ChildContent", (RenderFragment)(cell => cell.AddContent(32, context.Label)));
                              row.CloseComponent();
                              row.OpenComponent<MudTd>(34);
                              // Both cells pass "Name" as their data label.
                              row.AddAttribute(35, "DataLabel", "Name");
                              row.AddAttribute(36, "ChildContent", (RenderFragment)(cell => {
                                 cell.OpenComponent<MudText>(37);
                                 cell.AddAttribute(38, "Align", Align.Center);
                                 cell.AddAttribute(39, "Typo", Typo.body2);
                                 cell.AddAttribute(40, "ChildContent", (RenderFragment)(text => text.AddContent(41, context.Children[0].Value)));
                                 cell.CloseComponent();
                              }));
                              row.CloseComponent();
                           }));
                           // The editing row keeps the label read-only and puts the first child's
                           // value in a numeric field with a minimum of zero.
                           content.AddAttribute(42, "RowEditingTemplate", (RenderFragment<LcNode>)(context => row => {
                              row.OpenComponent<MudTd>(43);
                              row.AddAttribute(44, "DataLabel", "Name");
                              row.AddAttribute(45, "ChildContent", (RenderFragment)(cell => cell.AddContent(46, context.Label)));
                              row.CloseComponent();
                              row.OpenComponent<MudTd>(48);
                              row.AddAttribute(49, "DataLabel", "Sign");
                              row.AddAttribute(50, "ChildContent", (RenderFragment)(cell => {
                                 cell.OpenComponent<LccNumericField<decimal>>(51);
                                 cell.AddAttribute(52, "Min", decimal.Zero);
                                 cell.AddAttribute(53, "Typo", Typo.body2);
                                 cell.AddAttribute(54, "Class", "alignright");
                                 // Immediate pushes each change as it is typed rather than on
                                 // blur.
                                 cell.AddAttribute(55, "Immediate", true);
                                 cell.AddAttribute(56, "Value", context.Children[0].Value);
                                 // The callback assigns straight into the model node, not a copy.
                                 // Binding it to this component triggers a re-render after each
                                 // edit.
                                 cell.AddAttribute(57, "ValueChanged", EventCallback.Factory.Create<decimal>(this, value => context.Children[0].Value = value));
                                 cell.CloseComponent();
                              }));
                              row.CloseComponent();
                           }));
                           content.CloseComponent();
                        }));
                        card.CloseComponent();

                        card.OpenComponent<MudCardActions>(59);
                        card.AddAttribute(60, "ChildContent", (RenderFragment)(actions => {
                           actions.OpenComponent<MudIconButton>(61);
                           actions.AddAttribute(62, "Icon", svgCopy);
                           actions.AddAttribute(63, "Color", Color.Default);
                           // Binding to this component re-renders the grid after the clone is
                           // appended.
                           actions.AddAttribute(64, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => CloneDevset(devset)));
                           actions.CloseComponent();
                           actions.OpenComponent<MudIconButton>(66);
                           actions.AddAttribute(67, "Icon", svgDelete);
                           actions.AddAttribute(68, "Color", Color.Default);
                           actions.AddAttribute(69, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DeleteDevset(devset)));
                           actions.CloseComponent();
                        }));
                        card.CloseComponent();
                     }));
                     item.CloseComponent();
                  }));
                  grid.CloseComponent();
               }
            }));
            __builder.CloseComponent();
         }
      }
      protected override Task OnAfterRenderAsync(bool firstRender) {
         return base.OnAfterRenderAsync(firstRender);
      }
      /// <summary>
      /// The node whose children become cards, with each card's table built from that child's own
      /// children.
      /// </summary>
      [Parameter]
      public LcNode DevSets { get; set; }

      /// <summary>
      /// The clone is relabelled against the original's parent before it is added, so its label
      /// does not collide with an existing sibling's. It is then added with -1 as the position
      /// argument.
      /// </summary>
      private void CloneDevset(LcNode devset) {
         LcNode newdevset = factoryService.Clone(devset);
         newdevset.Label = LcNode.MakeLabelUnique(devset.Parent, newdevset, newdevset.Label);
         devset.Parent.AddChild(newdevset, -1);

      }
      private void DeleteDevset(LcNode devset) {
         // Deletion goes through the parent node, passing true as the second argument.
         devset.Parent.DeleteChild(devset, true);
      }

      /// <summary>
      /// Supplies the Clone call used to copy a card's node.
      /// </summary>
      [Inject] private ILcFactoryService factoryService { get; set; }
      [Inject] private LcProjectService projectService { get; set; }
   }
}
