global using NorriLor.Ui;
global using LccComponents;
global using LccComponents.Components;
global using MudBlazor;
global using Toolbelt.Blazor.HotKeys2;
global using static AlvaNor.Services.LcLocalizationHelpers;
global using static LcCalculation.iLcCalculationService;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace SolvaVel;

public class _Imports
{

}
