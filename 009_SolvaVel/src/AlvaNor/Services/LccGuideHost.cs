using NorriLor.Core;
using SolvaVel.Services;
using LcModel;
using LcServices;
using AlvaNor.Services;
using System.Linq;
using System.Xml.Linq;

namespace SolvaVel.Services;

/// <summary>
///     Guidens værtsobjekt i AlvaNor.
/// </summary>
public sealed class LccGuideHost : IGuideHost
{
    private const string EmptyGroupLabel = "Tomme skabeloner";

    private readonly LcProjectService _projectService;
    private readonly ProjectOpenFlow _opener;
    private readonly TemplateCatalogService _templates;
    private readonly AppState _appState;

    public LccGuideHost(LcProjectService projectService, ProjectOpenFlow opener, TemplateCatalogService templates, AppState appState)
    {
        _projectService = projectService;
        _opener = opener;
        _templates = templates;
        _appState = appState;
    }

    public bool HasProject => _projectService.HasProject;

    public Task<bool> PrepareNewProjectAsync(CancellationToken ct = default) => PrepareNewProjectAsync(null, ct);

    // Den navngivne skabelons filnavn. En navngiven skabelon der ikke findes i kataloget giver
    // ingenting at åbne — guiden ville da arbejde videre på det projekt brugeren allerede havde.
    // Pladsholdere skal fejle højt.
    private string? NamedTemplate(string project)
        => _templates.Groups.SelectMany(g => g.Descendants("node"))
            .FirstOrDefault(n =>
                string.Equals(Path.GetFileNameWithoutExtension(n.Attribute("name")?.Value?.Replace("//", "/") ?? ""), project, StringComparison.OrdinalIgnoreCase)
                || string.Equals(n.Attribute("label")?.Value?.Trim(), project, StringComparison.OrdinalIgnoreCase))
            ?.Attribute("name")?.Value;

    public async Task<bool> PrepareNewProjectAsync(string? template, CancellationToken ct = default)
    {
        // Uden navngiven skabelon åbnes den første skabelon i gruppen med tomme skabeloner.
        // En navngiven skabelon findes i skabelontræet på filnavn eller label; findes den ikke,
        // afbrydes guiden med en fejl.
        string? group = template == null ? EmptyTemplateName() : NamedTemplate(template);
        // A missing named template is rejected before the unload prompt, so the open project stays
        // loaded. With no name and an empty tree, group is also null, but that case passes the
        // prompt and is reported afterwards.
        if (group == null && template != null)
        {
            _appState.Message(AppMessageType.Error, $"Guidens projekt '{template}' findes ikke blandt skabelonerne.");
            return false;
        }

        if (!await _opener.ConfirmUnloadAsync())
        {
            return false;
        }

        var project = group == null ? null : await _templates.OpenAsync(group);

        if (project == null)
        {
            // Without a file name, the error names the empty-template group label.
            _appState.Message(AppMessageType.Error, $"{group ?? EmptyGroupLabel}: {_projectService.LastError}");
            return false;
        }

        _appState.UpdateWindowTitle(_projectService);
        return true;
    }

    // Den første skabelon i gruppen med label "Tomme skabeloner"; findes den ikke,
    // bruges den første skabelon i hele skabelontræet.
    private string? EmptyTemplateName()
    {
        var groups = _templates.Groups.ToList();
        // DescendantsAndSelf lets a top-level group match itself; labels are compared trimmed and
        // case-insensitively.
        var emptyGroup = groups.SelectMany(g => g.DescendantsAndSelf("group")).FirstOrDefault(g => string.Equals(g.Attribute("label")?.Value?.Trim(), EmptyGroupLabel, StringComparison.OrdinalIgnoreCase));
        // Only direct node children of the matching group count; if there are none, the first node
        // anywhere in the tree is used.
        var template = emptyGroup?.Elements("node").FirstOrDefault() ?? groups.SelectMany(g => g.Descendants("node")).FirstOrDefault();

        return template?.Attribute("name")?.Value;
    }
}
