namespace NorriLor.Ui;

/// <summary>Geometry of one help anchor in viewport pixel space — the JS side of <c>norriLor.measure</c>.</summary>
public sealed record AnchorRect(string Id, double X, double Y, double Width, double Height);
