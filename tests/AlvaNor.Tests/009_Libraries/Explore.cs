using LcModel;
using Xunit.Abstractions;
namespace AlvaNor.Tests.Libraries;
public class Explore(ITestOutputHelper o)
{
    [Fact]
    public async Task Dump()
    {
        await using var f = new LibraryFixture();
        foreach (var lib in f.Project.CostDataBreakdowns.Children)
        {
            o.WriteLine($"LIB {lib.GetType().Name} {lib.Name} '{lib.Label}' type={lib.Type} locked={lib.Locked} rows={lib.FlatRows.Count}");
            foreach (var g in lib.Groups) o.WriteLine($"  G {g.Label}: " + string.Join(" | ", g.FlatRows.Select(r => $"{r.Label} [{r.Type}] {r.Units} code={r.Code} mat={r.Material}")));
        }
        foreach (var v in f.Project.Versions.Children.OfType<LcVersion>())
            o.WriteLine($"V {v.Label} active={!v.Exclude} groups={string.Join(",", v.Groups.Select(g => g.Label))} npv={v.Results.PostingsLcc?.NetPresentValue} maint={v.MaintenanceCalculationType}");
        o.WriteLine("gwp " + f.Projects.GwpLibrary.Label + " crit " + f.Projects.CriteriaLibrary.Label);
        o.WriteLine("systems " + string.Join(",", f.Project.Systems.Children.Select(s => s.Label)));
        void T(string n, Func<object?> g) { try { o.WriteLine(n + " " + g()); } catch (Exception e) { o.WriteLine(n + " EX " + e.Message); } }
        T("devnode", () => f.Project.DevelopmentSets?.Label); T("imp", () => f.Project.ImpactScenarios?.Children.Count); T("shadow", () => f.Projects.ShadowPriceSets?.Children.Count); T("maint", () => string.Join(",", f.Project.MaintenancePrerequisites?.Children.Select(c => c.Name + ":" + c.Children.Count) ?? []));
        T("devsets", () => string.Join(",", f.Project.DevelopmentSets.Children.Select(c => c.Label)));
        T("cdb", () => f.Project.CostDataBreakdowns.Children.Count);
        T("report", () => string.Join(",", f.Project.Report.Children.Select(c => c.Name)));
        o.WriteLine("dev " + string.Join(",", f.Project.DevelopmentSets.Children.Select(s => s.Label)) + " imp " + string.Join(",", f.Project.ImpactScenarios.Children.Select(s => s.Label)) + " shadow " + string.Join(",", f.Projects.ShadowPriceSets.Children.Select(s => s.Label))+ " maint " + string.Join(",", f.Project.MaintenancePrerequisites.Children.Select(s => s.Label)));
    }
}
