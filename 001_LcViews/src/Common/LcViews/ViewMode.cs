namespace LcViews;

/// <summary>How a view is shown: as a table, as a chart, or (for reports) both, a comparison of the alternatives, or a timeline.</summary>
public enum ViewMode
{
    Table,
    Chart,
    Both,
    Comparison,
    Timeline,
}
