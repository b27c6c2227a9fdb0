/*
 * Global usings make these namespaces visible across the whole project.
 */
global using NorriLor.Ui;
global using MudBlazor;
global using Toolbelt.Blazor.HotKeys2;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace SolvaVel;

public class _Imports
{

}
