/*
 * Binds a slider to a list of variant nodes: each tick is one variant labelled by its Task, and
 * moving the slider makes that variant the GroupNode's selected node. Tick labels and range are
 * built once at initialization.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using LcModel;
using MudBlazor;

namespace LcComponents;

public class VariantSelector : ComponentBase
{
    [Parameter] public LcNode GroupNode { get; set; }
    [Parameter] public List<LcNode> Variants { get; set; }

    /// <summary>
    /// Finds the variant that is reference-identical to GroupNode.SelectedNodeOrSelf, falling back
    /// to 0 when none matches; setting writes Variants[value] back.
    /// </summary>
    private int SelectedIndex
    {
        get
        {
            for (int i = 0; i < Variants.Count(); i++)
                if (ReferenceEquals(Variants[i], GroupNode.SelectedNodeOrSelf))
                    return i;

            return 0;
        }
        set => GroupNode.SelectedNodeOrSelf = Variants[value];
    }
    private int TickCount;
    private string[] TickLabels;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudSlider<int>>(0);
        builder.AddComponentParameter(1, "TickMarkLabels", TickLabels);
        builder.AddComponentParameter(2, "Max", TickCount);
        builder.AddComponentParameter(3, "Step", 1);
        builder.AddComponentParameter(4, "TickMarks", true);
        builder.AddComponentParameter(5, "Value", SelectedIndex);
        builder.AddComponentParameter(6, "ValueChanged", EventCallback.Factory.Create<int>(this, v => SelectedIndex = v));
        builder.CloseComponent();
    }

    protected override Task OnInitializedAsync()
    {
        TickLabels = Variants.Select(v => v.Task).ToArray();
        // The highest slider value is the last index, so 3 variants give ticks 0 to 2.
        TickCount = Variants.Count() - 1;
        return base.OnInitializedAsync();
    }
}
