/*
 * Holds SVG markup passed in as a parameter and offers two exports: the raw markup saved as UTF-8
 * bytes, or a PNG rendered through the injected svgService after its baseline adjustment. When
 * ShowAsImage is set, assigning Svg also builds a base64 data URI for showing the markup as an
 * image. Both exports show a busy overlay on the cascaded mainLayout, hide it on success and on
 * failure, and report the outcome through a snackbar.
 */
using AlvaNor.Services;
using LcModel;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using MudBlazor;
using System;
using System.Text;
using System.Threading.Tasks;

namespace LcComponents;

public partial class SvgWithToolbar
{
    private string _svg;
    /// <summary>
    /// Data URI built by the Svg setter. It is only refreshed while ShowAsImage is true, so
    /// otherwise it keeps its earlier value.
    /// </summary>
    private string base64Svg;

    /// <summary>
    /// Styring af alternativvalg-knap
    /// </summary>
    [Parameter]
    public bool ShowAlternativesSelector { get; set; }

    /// <summary>
    /// Styring af ventevisning.
    /// </summary>
    [CascadingParameter(Name = "MainLayout")]
    protected IShellControl mainLayout { get; set; }


    [Inject]
    private iSvgService svgService { get; set; }

    /// <summary>
    /// Viser som billede
    /// </summary>
    [Parameter]
    public bool ShowAsImage { get; set; }


    /// <summary>
    /// Navn for svg filen hvis den først skal downloades.
    /// </summary>
    [Parameter]
    public string SuggestedName { get; set; }



    /// <summary>
    /// svg
    /// </summary>
    [Parameter] 
    public string Svg
    {
        get { return _svg; }
        set
        {
            _svg = value;
            // Encoding happens when Svg is assigned, so if ShowAsImage only becomes true later, no
            // URI is built until Svg is set again.
            if (ShowAsImage && _svg != null)
            {
                var byteArray = Encoding.UTF8.GetBytes(_svg);
                base64Svg = "data:image/svg+xml;base64," + Convert.ToBase64String(byteArray);
            }
        }
    }

    private async Task SaveAsSvg()
    {
        mainLayout.ShowBuzyOverlay(localizer["ExportingToSvg"]);
        try
        {
            var byteArray = Encoding.UTF8.GetBytes(_svg);
            await fileHandling.SaveBytesAsAsync(byteArray, SuggestedName, "image/svg+xml");
        }
        catch (Exception)
        {
            mainLayout?.HideBuzyOverlay();
            Snackbar.Add(localizer["NothingSaved"], Severity.Error);
            return;
        }
        mainLayout?.HideBuzyOverlay();
        Snackbar.Add(localizer["FileWasSaved"], Severity.Info);
    }


    private async Task SaveAsPng()
    {
        if (string.IsNullOrEmpty(_svg))
        {
            Snackbar.Add(localizer["NoSvgToSave"], Severity.Error);
            return;
        }
        mainLayout?.ShowBuzyOverlay(localizer["ExportingToPng"]);

        bool saved;

        try
        {
            var svg_content_fixed = svgService.FixSkiaBaselineProblem(_svg);
            // The 3f argument is passed to SvgToPng unchanged. The resulting bytes are written
            // under SuggestedName with a .png suffix added.
            var bytesPng = svgService.SvgToPng(svg_content_fixed, 3f);
            saved = await fileHandling.SaveBytesAsAsync(bytesPng, SuggestedName + ".png", "image/png");
        }
        catch (Exception ex)
        {
            // The overlay is hidden here as well as after success, so a failed export does not
            // leave it showing.
            mainLayout?.HideBuzyOverlay();
            Snackbar.Add($"{localizer["ImageWasNotSaved"]} -  {ex.Message}", Severity.Error);
            return;
        }
        mainLayout?.HideBuzyOverlay();
        // Bemærk: Sigende eller intet ved afbrydelse
        if (saved)
        {
            Snackbar.Add($"{localizer["WasSaved"]}", Severity.Info);
        }
        
    }
}
