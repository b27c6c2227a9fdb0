using System.Text.Json;
using System.Text.Json.Nodes;

namespace LcViews;

/// <summary>
/// The chart options of the built-in views (<see cref="ViewDefinition.Option"/>).
///
/// The format, agreed here and read by the chart module (<c>_content/SolvaVel/vis/custom.bundle.js</c>,
/// <c>chart(el, option, data, …)</c>): a JSON object that is an Apache ECharts option template, plus one
/// member <c>"lcc"</c> that says how the view's table becomes series:
/// <list type="bullet">
/// <item><c>lcc.chart</c>: "stackedBar", "groupedBar", "line" or "divergingBar".</item>
/// <item><c>lcc.category</c>: the name of the column whose values go on the category axis.</item>
/// <item><c>lcc.tableOnly</c>: columns kept out of the chart and shown only in the table. A column is left out
///   when its name, or the part of it after "__" (a pivoted column "value__measure"), equals an entry (case ignored);
///   a row whose category value equals an entry (a total such as "Sum") is left out of the chart too.</item>
/// <item><c>lcc.series</c>: the ECharts series type ("bar" or "line"); <c>lcc.stack</c>: the stack name, or null for side by side;
///   <c>lcc.horizontal</c>: true when the category axis is the vertical one.</item>
/// </list>
/// Every other number column of the table is one series, labelled by the column's label, in column order.
/// The rest of the object (tooltip, legend, grid, axes) is handed to ECharts as it stands.
/// </summary>
public static class Options
{
    /// <summary>Bars stacked on one another, one stack per category value.</summary>
    public static string StackedBar(string categoryDim, string[] tableOnly) =>
        Build("stackedBar", categoryDim, tableOnly, "bar", stack: "total", horizontal: false);

    /// <summary>Bars side by side, one group per category value.</summary>
    public static string GroupedBar(string categoryDim, string[] tableOnly) =>
        Build("groupedBar", categoryDim, tableOnly, "bar", stack: null, horizontal: false);

    /// <summary>One line per number column over the category values (years).</summary>
    public static string Line(string categoryDim, string[] tableOnly) =>
        Build("line", categoryDim, tableOnly, "line", stack: null, horizontal: false);

    /// <summary>Horizontal bars either side of zero, one group per category value.</summary>
    public static string DivergingBar(string categoryDim, string[] tableOnly) =>
        Build("divergingBar", categoryDim, tableOnly, "bar", stack: null, horizontal: true);

    private static string Build(string chart, string categoryDim, string[] tableOnly, string series, string? stack, bool horizontal)
    {
        var category = new JsonObject { ["type"] = "category" };
        var value = new JsonObject { ["type"] = "value" };
        var option = new JsonObject
        {
            ["lcc"] = new JsonObject
            {
                ["chart"] = chart,
                ["category"] = categoryDim,
                ["tableOnly"] = new JsonArray([.. tableOnly.Select(t => (JsonNode?)JsonValue.Create(t))]),
                ["series"] = series,
                ["stack"] = stack,
                ["horizontal"] = horizontal,
            },
            ["tooltip"] = new JsonObject { ["trigger"] = "axis" },
            ["legend"] = new JsonObject { ["type"] = "scroll", ["bottom"] = 0 },
            ["grid"] = new JsonObject { ["containLabel"] = true, ["bottom"] = 40 },
            ["xAxis"] = horizontal ? value : category,
            ["yAxis"] = horizontal ? category : value,
        };
        return option.ToJsonString(new JsonSerializerOptions { WriteIndented = false });
    }
}
