/*
 * Serves as the app's routing root. A Router looks for routable components in this assembly and in
 * the one holding IShellControl, so pages from either assembly can be reached. A matched route is
 * shown through RouteView with MainLayout as the default layout. An unmatched address gets a "Not
 * found" page title and an alert paragraph wrapped in MainLayout.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.CompilerServices;

namespace LcComponents;

public class Main : Microsoft.AspNetCore.Components.ComponentBase
{
    [Microsoft.AspNetCore.Components.Inject]
    private Microsoft.AspNetCore.Components.NavigationManager NavigationManager
    {
        get;
        set;
    } = null!;


    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<Microsoft.AspNetCore.Components.Routing.Router>(0);
        __builder.AddComponentParameter(1, "AppAssembly", RuntimeHelpers.TypeCheck<Assembly?>(typeof(Main).Assembly));
        // Without this extra assembly, routes declared only in the assembly containing
        // IShellControl would fall through to NotFound.
        __builder.AddComponentParameter(2, "AdditionalAssemblies", RuntimeHelpers.TypeCheck<IEnumerable<Assembly>>(new Assembly[1]
        {
            typeof(IShellControl).Assembly
        }));
        // Found receives the RouteData the Router resolved, which carries the page type and its
        // route parameters, and passes it unchanged to RouteView.
        __builder.AddAttribute(3, "Found", (RenderFragment<Microsoft.AspNetCore.Components.RouteData>)delegate (Microsoft.AspNetCore.Components.RouteData routeData)
        {
            return delegate (Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder2)
            {
                __builder2.OpenComponent<Microsoft.AspNetCore.Components.RouteView>(4);
                __builder2.AddComponentParameter(5, "RouteData", RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.RouteData>(routeData));
                // DefaultLayout applies only to pages that declare no layout of their own.
                __builder2.AddComponentParameter(6, "DefaultLayout", RuntimeHelpers.TypeCheck<Type>(typeof(MainLayout)));
                __builder2.CloseComponent();
            };
        });
        __builder.AddAttribute(7, "NotFound", (RenderFragment)delegate (Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder2)
        {
            __builder2.OpenComponent<Microsoft.AspNetCore.Components.Web.PageTitle>(8);
            __builder2.AddAttribute(9, "ChildContent", (RenderFragment)delegate (Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder3)
            {
                __builder3.AddContent(10, "Not found");
            });
            __builder2.CloseComponent();
            __builder2.AddMarkupContent(11, "\r\n        ");
            // LayoutView is needed here because NotFound content does not go through RouteView, so
            // it would otherwise render without MainLayout.
            __builder2.OpenComponent<Microsoft.AspNetCore.Components.LayoutView>(12);
            __builder2.AddComponentParameter(13, "Layout", RuntimeHelpers.TypeCheck<Type>(typeof(MainLayout)));
            __builder2.AddAttribute(14, "ChildContent", (RenderFragment)delegate (Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder3)
            {
                __builder3.AddMarkupContent(15, "<p role=\"alert\">Sorry, there's nothing at this address.</p>");
            });
            __builder2.CloseComponent();
        });
        __builder.CloseComponent();
    }
}
