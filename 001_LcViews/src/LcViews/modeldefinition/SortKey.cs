namespace LcViews;

/// <summary>
/// A single sort key: a column name and a direction.
/// </summary>
public sealed record SortKey(string By, bool Desc = false);
