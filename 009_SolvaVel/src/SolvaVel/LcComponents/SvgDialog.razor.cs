/*
 * Dialog that shows an SVG string passed in as TheSvg, with an optional HelpTopic. The chart size
 * defaults to 1920 by 1040. Submit and Cancel close or cancel the dialog instance that MudBlazor
 * cascades in.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;
using SkiaSharp;
using Svg.Skia;
using NorriLor.Ui;


namespace LcComponents
{
    public partial class SvgDialog : ComponentBase
    {
        [Parameter]
        public double ChartWidth { get; set; } = 1920;

        /// <summary>
        /// ChartHeight has no [Parameter] attribute, so a parent cannot set it as a component
        /// parameter the way it can set ChartWidth.
        /// </summary>
        public double ChartHeight { get; set; } = 1040;

        [Inject]
        private HelpState norriLor { get; set; } = default!;

        [Parameter]
        public string? HelpTopic { get; set; }

        [Parameter]
        public string? TheSvg { get; set; }



        /// <summary>
        /// Mudblazor creates this when it creates the element. You may not create it.
        /// </summary>
        [CascadingParameter] MudBlazor.IMudDialogInstance? MudDialog { get; set; }

        /// <summary>
        /// Closes with Ok(true), so the caller can tell this apart from a cancel.
        /// </summary>
        void Submit() => MudDialog!.Close(DialogResult.Ok(true));
        void Cancel() => MudDialog!.Cancel();
    }
}
