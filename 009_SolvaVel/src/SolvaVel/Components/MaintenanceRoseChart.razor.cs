/*
 * Code-behind for a rose chart component: each time parameters are set, it rebuilds the chart
 * result from the question groups, and it turns a wedge click into a question callback.
 */
using SolvaVel.Resources.ResourceFiles;
using SolvaVel.Services;
using LcModel;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using MudBlazor;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

namespace LcComponents
{
	public partial class MaintenanceRoseChart :
		ComponentBase
	{
		[Inject]
		IStringLocalizer<AppResources> localizer { get; set; }

		[Parameter]
		public IEnumerable<LcQuestions> Groups { get; set; }

		[Parameter]
		public EventCallback<LcQuestion> OnQuestionClick { get; set; }

		/// <summary>
		/// Empty result, held until OnParametersSet replaces it with the output of Build.
		/// </summary>
		MaintenanceRoseChartRenderer.RoseChartResult _result =
			new MaintenanceRoseChartRenderer.RoseChartResult(
				new List<MaintenanceRoseChartRenderer.Wedge>(),
				"",
				false);

		protected override void OnParametersSet()
		{
			_result = MaintenanceRoseChartRenderer.Build(
				Groups,
				localizer);
		}

		/// <summary>
		/// Two decimals with invariant culture, so 1.5 gives "1.50" with a dot under any culture.
		/// </summary>
		static string F(double v)
			=> v.ToString("F2", CultureInfo.InvariantCulture);

		async Task OnWedgeClick(LcQuestions group)
		{
			// Picks the group's first unanswered question, or its first question if all are
			// answered; an empty group yields null and no callback is raised.
			var q =
				group.Questions.FirstOrDefault(x => !x.IsAnswered) ??
				group.Questions.FirstOrDefault();

			if (q != null)
			{
				if (OnQuestionClick.HasDelegate)
				{
					await OnQuestionClick.InvokeAsync(q);
				}
			}
		}
	}
}
