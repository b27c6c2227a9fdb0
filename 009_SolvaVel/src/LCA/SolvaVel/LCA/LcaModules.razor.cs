/*
 * Renders a MudBlazor data grid of LcNode rows taken from Modules. It has an optional name column,
 * a fixed code column, a GWP column headed by a localized label plus Units, and a frequency column
 * labelled per year or per occurrence. The grid edits in form mode, so each template column
 * supplies both a display template and an edit template. A GWP edit writes the new value onto the
 * row's LcNode and then notifies the cascaded RowCards, if any. The TypeInference helpers open
 * each generic column or text field with its concrete type and set its parameters.
 */
using SolvaVel.Resources.ResourceFiles;
using LcModel;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using MudBlazor;
using System.Collections.Generic;

namespace LcComponents
{
    /// <summary>
    /// Has no state of its own: every render reads the current parameter values, so changes to
    /// Modules, ReadOnly, ShowNames or Units appear on the next render.
    /// </summary>
    public class LcaModules : ComponentBase
    {
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            // The integer arguments here and below are Blazor sequence numbers, which match nodes
            // between renders, so each position must keep its number.
            __builder.OpenComponent<MudBlazor.MudDataGrid<LcNode>>(0);
            // Columns resize individually, and sorting is switched off so rows stay in the order
            // Modules yields them.
            __builder.AddComponentParameter(1, "ColumnResizeMode", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<ResizeMode>(ResizeMode.Column));
            __builder.AddComponentParameter(2, "SortMode", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<SortMode>(SortMode.None));
            // Rows are the LcNode objects from Modules, and edits below change those objects
            // directly.
            __builder.AddComponentParameter(3, "Items", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Collections.Generic.IEnumerable<LcNode>>(Modules));
            // Form mode makes the grid use each column's EditTemplate when a row is edited.
            __builder.AddComponentParameter(4, "EditMode", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Nullable<DataGridEditMode>>(new System.Nullable<DataGridEditMode>(DataGridEditMode.Form)));
            __builder.AddComponentParameter(5, "Style", (object)"float:right;");
            __builder.AddComponentParameter(6, "Bordered", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>((System.Boolean)true));
            __builder.AddComponentParameter(7, "Dense", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>((System.Boolean)true));
            __builder.AddComponentParameter(8, "Striped", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>((System.Boolean)true));
            // Passes this component's ReadOnly flag through, so the parent decides whether rows
            // can enter edit mode at all.
            __builder.AddComponentParameter(9, "ReadOnly", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>((System.Boolean)ReadOnly));
            // The column set is rebuilt on every render, so toggling ShowNames adds or drops the
            // name column on the next render.
            __builder.AddAttribute(10, "Columns", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
                // ShowNames defaults to true; when false the whole name column is skipped and the
                // fixed sequence numbers keep the remaining columns matched.
                if (ShowNames)
                {
                    // Shows each row's Code looked up as a resource key in a disabled text field,
                    // e.g. Code "A1" shows the localized "A1" entry, or "A1" itself when the
                    // resources have none.
                    global::__Blazor.LcComponents.LcaModules.TypeInference.CreateTemplateColumn_0<LcNode>(__builder2, 11, null, 12, (string)(localizer["Name"])
                    , 13, (Microsoft.AspNetCore.Components.RenderFragment<MudBlazor.CellContext<LcNode>>)((context) => (__builder3) => {
                        global::__Blazor.LcComponents.LcaModules.TypeInference.CreateMudTextField_1(__builder3, 14, 15, (string)(
                                                                                                                                          localizer[context.Item.Code]
                        )
                        , 16, 
                                                                                                                                                           true
                        );
                    }
                    )
                    , 17, (Microsoft.AspNetCore.Components.RenderFragment<MudBlazor.CellContext<LcNode>>)((context) => (__builder3) => {
                        // The edit template repeats the disabled name field, so a row's name
                        // cannot be changed even inside the edit form.
                        global::__Blazor.LcComponents.LcaModules.TypeInference.CreateMudTextField_2(__builder3, 18, 19, (string)(
                                                                                                                                          localizer[context.Item.Code]
                        )
                        , 20, 
                                                                                                                                                           true
                        );
                    }
                    ));
                }

                // The Module column shows Code directly, and Editable false keeps the code fixed
                // in the edit form.
                global::__Blazor.LcComponents.LcaModules.TypeInference.CreatePropertyColumn_3<LcNode, string>(__builder2, 21, null, 22, (System.Linq.Expressions.Expression<System.Func<LcNode, string>>)(x => x.Code), 23, (string)(localizer["Module"]), 24, false);
                __builder2.AddMarkupContent(25, "\n\n\n\n        ");
                // Header joins the localized kgCO2 text, " / " and Units, e.g. Units "m2" gives
                // the kgCO2 text followed by " / m2"; with Units null the header ends at the
                // slash.
                global::__Blazor.LcComponents.LcaModules.TypeInference.CreateTemplateColumn_4<LcNode>(__builder2, 26, null, 27, (string)(
     $"{localizer["kgCO2"]} / {Units}"
                )
                , 28, (Microsoft.AspNetCore.Components.RenderFragment<MudBlazor.CellContext<LcNode>>)((context) => (__builder3) => {
                    // The display cell shows GWP in a numeric field that is always read-only,
                    // whatever the grid's ReadOnly flag.
                    __builder3.OpenComponent<LccNumericField<System.Nullable<decimal>>>(29);
                    Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder4 = __builder3;
                    int __seq0 = 30;
                    string __seq1 = "Step";
                    global::System.Decimal __seq2 = 
                                                                                                                                                   0
                    ;
                    // Step is handed over as a nullable decimal holding zero.
                    __builder4.AddComponentParameter(__seq0, __seq1, (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.Nullable<decimal>>(new global::System.Nullable<decimal>(__seq2)));
                    __builder3.AddComponentParameter(31, "Class", (object)"align-right");
                    __builder3.AddComponentParameter(32, "Value", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Nullable<decimal>>(
                                                                                                       context.Item.GWP
                    ));
                    __builder3.AddComponentParameter(33, "HideSpinButtons", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>((System.Boolean)true));
                    __builder3.AddComponentParameter(34, "ReadOnly", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>((System.Boolean)true));
                    __builder3.CloseComponent();
                }
                )
                , 35, (Microsoft.AspNetCore.Components.RenderFragment<MudBlazor.CellContext<LcNode>>)((context) => delegate(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder3) {
                    // The edit cell reuses the same numeric field, but makes it writable and wires
                    // a change callback.
                    __builder3.OpenComponent<LccNumericField<System.Nullable<decimal>>>(36);
                    Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder4 = __builder3;
                    int __seq3 = 37;
                    string __seq4 = "Step";
                    global::System.Decimal __seq5 = 
                                                                                                                                                   0
                    ;
                    __builder4.AddComponentParameter(__seq3, __seq4, (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.Nullable<decimal>>(new global::System.Nullable<decimal>(__seq5)));
                    // N4 is the standard .NET format string for four decimals with group
                    // separators, e.g. 1234.5 as "1,234.5000" under an en-US culture.
                    __builder3.AddComponentParameter(38, "Format", (object)"N4");
                    __builder3.AddComponentParameter(39, "HideSpinButtons", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>((System.Boolean)true));
                    // Not required, so the field may be cleared, which stores null in GWP.
                    __builder3.AddComponentParameter(40, "Required", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>((System.Boolean)false));
                    __builder3.AddComponentParameter(41, "Value", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Nullable<decimal>>(
                                                                                                       context.Item.GWP
                    ));
                    // Sets GWP on the row first and only then calls ChildCardValueChanged, so the
                    // card sees the new value; when no RowCards is cascaded, only the row changes.
                    __builder3.AddComponentParameter(42, "ValueChanged", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<System.Nullable<decimal>>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<System.Nullable<decimal>>(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback<System.Nullable<decimal>>(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredBindSetter<System.Nullable<decimal>>(__value => {context.Item.GWP = __value;
                                             return Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.InvokeAsynchronousDelegate(() => rowCards?.ChildCardValueChanged());
}, context.Item.GWP), context.Item.GWP))));
                    __builder3.CloseComponent();
                }
                )    );
                __builder2.AddMarkupContent(43, "\n\n    \n        ");
                // Frequency is not editable: both templates show the same text, so the form never
                // offers a way to change Units.
                global::__Blazor.LcComponents.LcaModules.TypeInference.CreateTemplateColumn_5<LcNode>(__builder2, 44, null, 45, (string)(
        (localizer["Frequency"])
                )
                , 46, false, 47, (Microsoft.AspNetCore.Components.RenderFragment<MudBlazor.CellContext<LcNode>>)((context) => (__builder3) => {
                // Only an exact, case-sensitive "peryear" maps to the per-year label; any other
                // value, including null or "PerYear", shows the per-occurrence label.
                var displayUnits = context.Item.Units == "peryear" ? ((IStringLocalizer)localizer)["peryear"].ToString() : ((IStringLocalizer)localizer)["peroccurrence"].ToString();

                    // The chosen label is shown as plain MudText rather than an input.
                    __builder3.OpenComponent<MudBlazor.MudText>(48);
                    __builder3.AddAttribute(49, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
                    __builder4.AddContent(50, 
                  displayUnits
                    );
                    }
                    ));
                    __builder3.CloseComponent();
                    }
                    )
                    , 51, (Microsoft.AspNetCore.Components.RenderFragment<MudBlazor.CellContext<LcNode>>)((context) => (__builder3) => {
                // Same label logic as the display cell, so entering edit mode does not change what
                // the frequency column shows.
                var displayUnits = context.Item.Units == "peryear" ? ((IStringLocalizer)localizer)["peryear"].ToString() : ((IStringLocalizer)localizer)["peroccurrence"].ToString();

                    __builder3.OpenComponent<MudBlazor.MudText>(52);
                    __builder3.AddAttribute(53, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
                    __builder4.AddContent(54, 
                  displayUnits
                    );
                    }
                    ));
                    __builder3.CloseComponent();
                    }
                    ));
            }
            ));
            // Closes the grid opened at the start; every Open call must be matched before the
            // render ends.
            __builder.CloseComponent();
        }

    /// <summary>
    /// Supplied by an ancestor under the name "RowCards"; it stays null when none exists and is
    /// only used after a GWP edit.
    /// </summary>
    [CascadingParameter(Name = "RowCards")]
    RowCards? rowCards { get; set; }    
    /// <summary>
    /// Used only in the GWP column header, as the part after the slash.
    /// </summary>
    [Parameter] public string? Units { get; set; }=null;
    /// <summary>
    /// May be null; the grid then receives no items.
    /// </summary>
    [Parameter] public IEnumerable<LcNode>? Modules { get; set; }
            /// <summary>
            /// Forwarded to the grid, whose ReadOnly setting governs whether rows can be edited.
            /// </summary>
            [Parameter]
            public bool ReadOnly { get; set; }
            /// <summary>
            /// Filled by dependency injection before the first render; null! only silences the
            /// nullable warning.
            /// </summary>
            [Inject] IStringLocalizer<AppResources> localizer { get; set; } = null!;
            /// <summary>
            /// True by default, so the name column appears unless a parent sets this to false.
            /// </summary>
            [Parameter] public bool ShowNames { get; set; } = true;

    }
}
namespace __Blazor.LcComponents.LcaModules {
    /// <summary>
    /// Generic helpers that take the component's type argument from the values passed in; each
    /// opens a component, adds its parameters under the given sequence numbers and closes it.
    /// </summary>
    internal static class TypeInference
    {
        /// <summary>
        /// Builds the name column: Title, then the display and edit templates.
        /// </summary>
        public static void CreateTemplateColumn_0<T>(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder, int seq, object __arg0, int __seq0, global::System.String __arg1, int __seq1, global::Microsoft.AspNetCore.Components.RenderFragment<global::MudBlazor.CellContext<T>> __arg2, int __seq2, global::Microsoft.AspNetCore.Components.RenderFragment<global::MudBlazor.CellContext<T>> __arg3)
        {
        __builder.OpenComponent<global::MudBlazor.TemplateColumn<T>>(seq);
        __builder.AddComponentParameter(__seq0, "Title", __arg1);
        __builder.AddComponentParameter(__seq1, "CellTemplate", __arg2);
        __builder.AddComponentParameter(__seq2, "EditTemplate", __arg3);
        __builder.CloseComponent();
        }
        /// <summary>
        /// T comes from the text argument, so the field is typed to the localized string; Disabled
        /// blocks input.
        /// </summary>
        public static void CreateMudTextField_1<T>(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder, int seq, int __seq0, T __arg0, int __seq1, global::System.Boolean __arg1)
        {
        __builder.OpenComponent<global::MudBlazor.MudTextField<T>>(seq);
        __builder.AddComponentParameter(__seq0, "Text", __arg0);
        __builder.AddComponentParameter(__seq1, "Disabled", __arg1);
        __builder.CloseComponent();
        }
        /// <summary>
        /// Same build as the display field, used for the name column's edit template.
        /// </summary>
        public static void CreateMudTextField_2<T>(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder, int seq, int __seq0, T __arg0, int __seq1, global::System.Boolean __arg1)
        {
        __builder.OpenComponent<global::MudBlazor.MudTextField<T>>(seq);
        __builder.AddComponentParameter(__seq0, "Text", __arg0);
        __builder.AddComponentParameter(__seq1, "Disabled", __arg1);
        __builder.CloseComponent();
        }
        /// <summary>
        /// The Property expression selects the shown value from each row, here Code, and Editable
        /// controls whether the edit form allows changes.
        /// </summary>
        public static void CreatePropertyColumn_3<T, TProperty>(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder, int seq, object __arg0, int __seq0, global::System.Linq.Expressions.Expression<global::System.Func<T, TProperty>> __arg1, int __seq1, global::System.String __arg2, int __seq2, global::System.Boolean __arg3)
        {
        __builder.OpenComponent<global::MudBlazor.PropertyColumn<T, TProperty>>(seq);
        __builder.AddComponentParameter(__seq0, "Property", __arg1);
        __builder.AddComponentParameter(__seq1, "Title", __arg2);
        __builder.AddComponentParameter(__seq2, "Editable", __arg3);
        __builder.CloseComponent();
        }
        /// <summary>
        /// Builds the GWP column with its computed title and its display and edit templates.
        /// </summary>
        public static void CreateTemplateColumn_4<T>(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder, int seq, object __arg0, int __seq0, global::System.String __arg1, int __seq1, global::Microsoft.AspNetCore.Components.RenderFragment<global::MudBlazor.CellContext<T>> __arg2, int __seq2, global::Microsoft.AspNetCore.Components.RenderFragment<global::MudBlazor.CellContext<T>> __arg3)
        {
        __builder.OpenComponent<global::MudBlazor.TemplateColumn<T>>(seq);
        __builder.AddComponentParameter(__seq0, "Title", __arg1);
        __builder.AddComponentParameter(__seq1, "CellTemplate", __arg2);
        __builder.AddComponentParameter(__seq2, "EditTemplate", __arg3);
        __builder.CloseComponent();
        }
        /// <summary>
        /// Like the other template builders, but sets Editable before the two templates.
        /// </summary>
        public static void CreateTemplateColumn_5<T>(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder, int seq, object __arg0, int __seq0, global::System.String __arg1, int __seq1, global::System.Boolean __arg2, int __seq2, global::Microsoft.AspNetCore.Components.RenderFragment<global::MudBlazor.CellContext<T>> __arg3, int __seq3, global::Microsoft.AspNetCore.Components.RenderFragment<global::MudBlazor.CellContext<T>> __arg4)
        {
        __builder.OpenComponent<global::MudBlazor.TemplateColumn<T>>(seq);
        __builder.AddComponentParameter(__seq0, "Title", __arg1);
        __builder.AddComponentParameter(__seq1, "Editable", __arg2);
        __builder.AddComponentParameter(__seq2, "CellTemplate", __arg3);
        __builder.AddComponentParameter(__seq3, "EditTemplate", __arg4);
        __builder.CloseComponent();
        }
    }
}
