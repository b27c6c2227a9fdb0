namespace LcComponents;

/// <summary>A candidate row and its match score, as NodeSearcher ranks them.</summary>
public readonly record struct ScoredRow<TRow, TScore>(TRow Row, TScore Score);
