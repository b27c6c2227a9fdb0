using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace LcComponents;

/// <summary>
/// Compact 5-segment meter showing a score in [-1..1].
/// 
/// The score is displayed as five segments rather than a number: a score of 1 fills one segment,
/// a score of -1 fills all five. Filled segments are marked with a class; the colour follows the
/// segment count. The rendered markup uses native <div>/<span> elements.
/// </summary>
public class ScoreMeter : ComponentBase
{
    /// <summary>
    /// Scores outside [-1..1] clamp to 1 or 5 segments. Math.Round rounds halves to even, so 0.75
    /// maps to 0.5, rounds to 0 and fills one segment, while 0.25 maps to 1.5 and fills three.
    /// </summary>
    [Parameter] public double Score { get; set; }

    /// <summary>Number of filled segments (1..5): 1 for a score of 1, 5 for a score of -1.</summary>
    private int Filled => Math.Clamp((int)Math.Round(((1.0 - Score) / 2.0) * 4) + 1, 1, 5);

    /// <summary>Segment colour, following the filled count.</summary>
    private string Color => Filled switch
    {
        1 => "#f44336",  // red
        2 => "#ff9800",  // orange
        3 => "#fbc02d",  // yellow
        4 => "#8bc34a",  // light green
        _ => "#4caf50"   // green
    };

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        var label = $"{Filled}/5";

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "lcc-score-meter");
        // The colour travels as a CSS custom property for the stylesheet to apply to filled
        // segments.
        builder.AddAttribute(2, "style", "--lcc-meter:" + Color);
        builder.AddAttribute(3, "title", label);
        builder.AddAttribute(4, "aria-label", label);
        for (var segment = 1; segment <= 5; segment++)
        {
            builder.OpenElement(5, "span");
            // A null class makes Blazor omit the attribute, so unfilled segments render as bare
            // spans.
            builder.AddAttribute(6, "class", segment <= Filled ? "lcc-filled" : null);
            builder.CloseElement();
        }
        builder.CloseElement();
    }
}
