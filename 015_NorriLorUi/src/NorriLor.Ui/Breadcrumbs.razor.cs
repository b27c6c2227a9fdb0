using Microsoft.AspNetCore.Components;

namespace NorriLor.Ui;

/// <summary>
/// Minimal brødkrumme: rod › dokument (valgfrit) › aktuelt emne.
/// </summary>
public partial class Breadcrumbs : ComponentBase
{
    /// <summary>Mellemleddets tekst (dokumentet), hvis nogen.</summary>
    [Parameter] public string? Doc { get; set; }

    /// <summary>Tekst for roden.</summary>
    [Parameter] public string Home { get; set; } = string.Empty;

    /// <summary>Det aktuelle emnes tekst — ikke klikbart.</summary>
    [Parameter] public string Leaf { get; set; } = string.Empty;

    /// <summary>
    /// Only the root and document crumbs get callbacks; Leaf has none.
    /// </summary>
    [Parameter] public EventCallback OnHome { get; set; }

    /// <summary>
    /// Belongs with Doc, the optional middle crumb.
    /// </summary>
    [Parameter] public EventCallback OnDoc { get; set; }
}
