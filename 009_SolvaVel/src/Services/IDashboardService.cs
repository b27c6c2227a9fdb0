using LcModel;

namespace AlvaNor.Services
{
    /// <summary>Builds the dashboards (one alternative, the comparison, maintenance) as SVG text.</summary>
    public interface IDashboardService
    {
        Task<string> MakeVersionDashboardSvgAsString(LcVersion version, string? chartPngDataUrl);

        Task<string> MakeMaintenanceDashboardSvgAsString(LcVersion version, string? radarSvg);

        Task<string> MakeCompareDashboardSvgAsString(LcProject project, string? chart1PngDataUrl, string? chart2PngDataUrl);
    }
}
