using System.Collections.Generic;
using LcViews;

namespace LcComponents
{
    /// <summary>
    /// Content key + Option JSON + table values + palette + locale + exact snapshot dims of a chart to harvest.
    /// </summary>
    public sealed record ChartHarvestRequest(
        string Key,
        string Option,
        TableResult Table,
        IReadOnlyDictionary<string, string> Colors,
        string Locale,
        int WidthPx,
        int HeightPx);
}
