/*
 * Backs the /htmlreport page, which renders an alternative card for the project's first version
 * inside a container. A button click reads that container's HTML through JavaScript interop and
 * shows it both as escaped text and as raw markup.
 */
using System.Threading.Tasks;
using LcComponents;
using LcModel;
using LcServices;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

namespace LcComponents
{
    [Route("/htmlreport")]
    public partial class HtmlReport
	{
        [Inject] private LcProjectService projectService { get; set; } = null!;
        [Inject] private IJSRuntime JSRuntime { get; set; } = null!;
        /// <summary>
        /// Stays null until the click handler fills it, so the extracted section renders only
        /// afterwards.
        /// </summary>
        private string componentHtml = null!;

        private async Task GetComponentHtml()
        {
            await InvokeAsync(async () =>
            {
                await Task.Delay(5000);
                // Call JavaScript to get component HTML
                var html = await JSRuntime.InvokeAsync<string>("getComponentHtml", "component-container");
                componentHtml = html;
                // Rerenders so the newly extracted HTML appears.
                StateHasChanged();
            });
        }

        protected override void OnInitialized()
		{
			base.OnInitialized();
		}
	}
}
