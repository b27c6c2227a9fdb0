/*
 * Holds the help display modes, the phases a running guide moves through from idle to done, and a
 * store of completed guide contexts.
 */
namespace NorriLor.Core;

public enum HelpDisplayMode { DockedDrawer, FloatingWindow }

public enum GuidePhase
{
    Idle,
    WaitingForPage,
    WaitingForAnchor,
    ShowingStep,
    Done
}

public interface IGuideProgressStore
{
    IReadOnlySet<string> Completed { get; }
    Task MarkCompletedAsync(string guideContext, CancellationToken ct = default);
    Task ResetAsync(string guideContext, CancellationToken ct = default);
}
