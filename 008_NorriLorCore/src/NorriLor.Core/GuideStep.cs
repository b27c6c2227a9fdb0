namespace NorriLor.Core;

/// <summary>
/// One step of a guide — a <c>##</c> section of the guide document with its codes.
/// </summary>
/// <param name="Index">0-based position in the guide.</param>
/// <param name="Anchor">The help anchor the step points at; null for a plain text step.</param>
/// <param name="Page">The page the step names itself (<c>page:</c>), as a context.</param>
/// <param name="EffectivePage">The page the step lives on: its own page, else the page the guide is on by then.</param>
/// <param name="WaitPage">The page a <c>wait: page=</c> step waits for, as a context.</param>
/// <param name="Markdown">The step's text below its codes.</param>
/// <param name="Mask">Dim the rest of the page (<c>mask: dim</c>, the default).</param>
public sealed record GuideStep(
    int Index,
    string Title,
    string? Anchor,
    string? Page,
    string? EffectivePage,
    GuidePlacement Placement,
    GuideAction Action,
    string? Field,
    string? Value,
    GuideWait Wait,
    string? WaitPage,
    string Markdown,
    bool Mask)
{
    /// <summary>1-based step number, as shown and as problems name it.</summary>
    public int Number => Index + 1;

    /// <summary>A text-only step: no anchor to point at.</summary>
    public bool IsPlain => Anchor is null;

    /// <summary>The user must click the target to go on (Next is not offered).</summary>
    public bool MustClick => Wait == GuideWait.Click;

    /// <summary>The runner moves on by itself once the awaited click, value or page happens.</summary>
    public bool AutoAdvances => Wait != GuideWait.None;

    /// <summary>The step's code lines as written at the top of its section; default values are left out.</summary>
    public IEnumerable<string> CodeLines()
    {
        if (Page is not null)
            yield return $"{GuideKeys.Page}: {Page}";
        if (Placement != GuidePlacement.Auto)
            yield return $"{GuideKeys.Placement}: {GuideDocument.PlacementName(Placement)}";
        if (Action != GuideAction.None)
            yield return $"{GuideKeys.Action}: {GuideDocument.ActionName(Action)}";
        if (Field is not null)
            yield return $"{GuideKeys.Field}: {Field}";
        if (Value is not null)
            yield return $"{GuideKeys.Value}: {Value}";
        if (Wait == GuideWait.Page)
            yield return $"{GuideKeys.Wait}: {GuideKeys.Values.WaitPage}={WaitPage}";
        else if (Wait != GuideWait.None)
            yield return $"{GuideKeys.Wait}: {GuideDocument.WaitName(Wait)}";
        if (!Mask)
            yield return $"{GuideKeys.Mask}: {GuideKeys.Values.MaskNone}";
    }
}

/// <summary>Something wrong with a guide. <paramref name="Step"/> is the 1-based step number, null for the guide as a whole.</summary>
public sealed record GuideProblem(string Context, int? Step, string Code, string Message)
{
    public override string ToString() =>
        Step is null ? $"{Context}: {Message} ({Code})" : $"{Context}, trin {Step}: {Message} ({Code})";
}
