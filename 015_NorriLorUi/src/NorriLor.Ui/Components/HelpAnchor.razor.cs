/*
 * Keeps this component's anchor id and title registered in the shared registry while it is
 * mounted. The registration is replaced only when the normalized id changes, and it is released on
 * dispose.
 */
using System;
using Microsoft.AspNetCore.Components;

namespace NorriLor.Ui;

public partial class HelpAnchor : IDisposable
{
    [Inject] private HelpAnchorRegistry Registry { get; set; } = default!;

    [Parameter, EditorRequired]
    public string Id { get; set; } = string.Empty;

    [Parameter]
    public string? Title { get; set; }

    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    private string _id = string.Empty;
    private IDisposable? _registration;

    protected override void OnParametersSet()
    {
        // Ids are trimmed and lower-cased, so " Save " and "save" count as the same id, and an
        // unchanged id skips re-registering.
        var id = (Id ?? string.Empty).Trim().ToLowerInvariant();
        if (id == _id)
        {
            return;
        }

        _registration?.Dispose();
        _id = id;
        // A blank id holds no registration.
        _registration = _id.Length > 0 ? Registry.Register(_id, Title) : null;
    }

    public void Dispose()
    {
        _registration?.Dispose();
    }
}
