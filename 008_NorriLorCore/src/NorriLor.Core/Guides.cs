/*
 * Defines the options a guide uses for waiting, actions, placement and project requirements, plus
 * a store that reads a guide by context, saves one and lists the stored ones.
 */
namespace NorriLor.Core;

public enum GuideWait { None, Click, Value, Page }
public enum GuideAction { None, Click, Type, Select }
public enum GuidePlacement { Auto, TopLeft, Top, TopRight, Left, Center, Right, BottomLeft, Bottom, BottomRight }
public enum GuideRequirement { None, Project, NewProject }

public interface IGuideStore
{
    Task<string?> ReadAsync(string context, CancellationToken ct = default);
    Task SaveAsync(GuideDocument guide, CancellationToken ct = default);
    Task<IReadOnlyList<string>> ListAsync(CancellationToken ct = default);
}
