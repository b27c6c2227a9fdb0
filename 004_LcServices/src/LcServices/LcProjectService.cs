using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using BaseDocumentsBundle;
using LcCalculation;
using LcElementReplacer;
using LcInterfaces;
using LcModel;
using LcServices.UserLibraries;
using DraneTec;
using Typecodes;
using XmlUtilities;

namespace LcServices;

public class LcProjectService : ILcProjectService
{
    private LcProject? project;
    private readonly ILcDocumentService documentService;

    private readonly ITypeCodeService typecodeService;
    private static LcNode? _gwpLibrary;
    private static LcProject? _masterproject;
    private LcNode? _shadowPriceSet;
    private static LcNode? _criteriaLibrary;
    private static XDocument? _bank_dk;
    private static string? master_xml_dk;

    public LcProject? Project => project;
    public LcVersion? SelectedVersion { get; private set; }
    public LcNode? SelectedRow { get; private set; }

    public LcNode? SelectedReport { get; private set; }

    public void SetRouteSelection(
        LcVersion? version = null,
        LcNode? group = null,
        LcNode? row = null,
        LcNode? report = null)
    {
        SelectedVersion = version;
        SelectedRow = row;
        SelectedReport = report;
        if (version != null)
        {
            version.SelectedNode = group;
        }
    }

    public bool HasProject => project != null;

    /// <summary>
    /// Built-in Master document (LibraryBank), owned and cached by this service.
    /// Use it for on-demand catalogue lookups.
    /// </summary>
    public LcProject MasterProject
    {
        get
        {
            if (_masterproject == null)
            {
                _masterproject = XmlUtils.LoadObjectFromXmlString<LcProject>(MasterXmlDk, "project")!;
                RegisterMasterLibraries(_masterproject);
            }
            return _masterproject;
        }
    }
    public LcSystem? GetSystemByName(string? name)
    {
        if (name == null)
        {
            return null;
        }

        return (LcSystem?)MasterProject.Systems?.GetChildByName(name.ToLower());
    }

    public LcNode ShadowPriceSets
    {
        get { return _shadowPriceSet ??= MasterProject.ShadowpriceScenarios!; }
    }

    public LcNode GwpLibrary
    {
        get
        {
            if (_gwpLibrary == null)
            {
                var gwpkey = new Guid("ecc56dad-b204-4eea-9a7b-4d7fe92d36b6");
                _gwpLibrary = MasterProject.CostDataBreakdowns.Children.Where(c => c.UUID == gwpkey).First();
            }

            return _gwpLibrary;
        }
    }

    public LcNode CriteriaLibrary
    {
        get
        {
            if (_criteriaLibrary == null)
            {
                var gwpkey = new Guid("e4cdeb66-d05f-4070-a89d-23c4a3ae7a85");
                _criteriaLibrary = MasterProject.CostDataBreakdowns.Children.Where(c => c.UUID == gwpkey).First();
            }

            return _criteriaLibrary;
        }
    }

    /// <summary>
    /// Symbolic <a>/<d> references that did not resolve during load, e.g. a library UUID that
    /// does not exist. Drives the start-page indicator; models load regardless.
    /// </summary>
    public IReadOnlyList<string> UnresolvedReferences { get; private set; } = [];

    public LcProjectService(ILcDocumentService documentService, ITypeCodeService typecodeService)
    {
        this.documentService = documentService;
        this.typecodeService = typecodeService;
        _ = MasterProject; // warm the catalogue at startup
    }

    /// <summary>
    /// Recognises every library listed under the bank's sources as a system library,
    /// so any model referencing one resolves.
    /// </summary>
    static void RegisterMasterLibraries(XDocument bank)
    {
        var ids = new HashSet<Guid>(UserLibraryRules.SystemLibraryIds);
        foreach (var element in bank.Root?.Element("sources")?.Elements() ?? [])
        {
            if (Guid.TryParse((string?)element.Attribute("uuid"), out var uuid))
                ids.Add(uuid);
        }
        UserLibraryRules.SystemLibraryIds = ids;
    }

    static void RegisterMasterLibraries(LcProject master)
    {
        var ids = new HashSet<Guid>(UserLibraryRules.SystemLibraryIds);
        foreach (var node in master.CostDataBreakdowns?.Children ?? [])
        {
            if (node.UUID != Guid.Empty)
                ids.Add(node.UUID);
        }
        UserLibraryRules.SystemLibraryIds = ids;
    }

    private string MasterXmlDk
    {
        get { return master_xml_dk ??= documentService.GetDocumentAsString("Master_dk.lccxml"); }
    }

    private XDocument Bank
    {
        get
        {
            if (_bank_dk == null)
            {
                _bank_dk = XDocument.Parse(MasterXmlDk);
                RegisterMasterLibraries(_bank_dk);
            }
            return _bank_dk;
        }
    }

    public LcServiceCode LoadProjectFromFile(string projectFileName)
    {
        if (!File.Exists(projectFileName))
        {
            return LcServiceCode.FileNotFound;
        }

        var xml = File.ReadAllText(projectFileName);
        var dotExtension = Path.GetExtension(projectFileName); // ".lcc3"
        return LoadProjectFromString(xml, dotExtension);
    }

    /// <summary>
    /// Upgrades the model XML to the current version and splices library inserts into it,
    /// reporting the time spent in each step.
    /// </summary>
    string UpGradeProjectAndAndReplaceElements(string xml, string extention, out long upgradeMs, out long insertsMs)
    {
        var upgradeClock = new Stopwatch();
        var insertsClock = new Stopwatch();

        upgradeClock.Start();
        xml = ProjectVersionHandler.UpgradeProjectXml(xml, extention);
        upgradeClock.Stop();

        insertsClock.Start();
        xml = ElementReplacer.ResolveInserts(xml, Bank);
        insertsClock.Stop();

        // A catalogue row can itself carry an insert, so splice until nothing changes,
        // for at most four passes.
        IReadOnlyList<string> unresolved = Array.Empty<string>();
        for (var pass = 0; pass < 4; pass++)
        {
            upgradeClock.Start();
            var upToDate = ProjectVersionHandler.UpgradeToNewest(xml);
            upgradeClock.Stop();

            insertsClock.Start();
            var spliced = ElementReplacer.ResolveInserts(upToDate, Bank, out unresolved);
            insertsClock.Stop();

            if (spliced == xml)
                break;

            xml = spliced;
        }

        // Reported and kept rather than thrown: unresolved references must not stop the rest
        // of the model from calculating.
        UnresolvedReferences = unresolved;
        if (unresolved.Count > 0)
        {
            Console.WriteLine($"[lcc-load] {unresolved.Count} unresolved reference(s): {string.Join(", ", unresolved)}");
        }

        upgradeMs = upgradeClock.ElapsedMilliseconds;
        insertsMs = insertsClock.ElapsedMilliseconds;

        return xml;
    }

    public string LastError => _lasterror;
    string _lasterror = "";

    /// <summary>
    /// Fires with the fully upgraded, insert-resolved XML once per (re)build. The caller can persist
    /// that text so the next launch can deserialise it directly instead of repeating the upgrade
    /// and splice passes.
    /// </summary>
    public event Action<string>? ResolvedXmlProduced;

    public LcServiceCode LoadProjectFromString(string xml, string extention)
    {
        if (string.IsNullOrEmpty(xml))
            return LcServiceCode.NoXml;

        var sw = Stopwatch.StartNew();

        long upgradeMs, insertsMs;
        try
        {
            xml = UpGradeProjectAndAndReplaceElements(xml, extention, out upgradeMs, out insertsMs);
        }
        catch (Exception ex)
        {
            _lasterror = ex.Message;
            return LcServiceCode.UpdateProjectFailed;
        }

        // SfB code substitution, then the type codes are added to the attributes as facets.
        var mastercodesMs = sw.ElapsedMilliseconds;
        xml = typecodeService.FixLcc3SfBCodes(xml);
        xml = typecodeService.AddTypeCodesToAttributesAsFacets(xml);
        mastercodesMs = sw.ElapsedMilliseconds - mastercodesMs;

        var loadResult = DeserializeProject(xml, out var serializerMs, out var parseMs);

        Console.WriteLine($"[lcc-load] host={LcLoadDiagnostics.HostName} " +
                          $"upgrade={upgradeMs} ms, inserts={insertsMs} ms, " +
                          $"typecodes={mastercodesMs} ms, serializer={serializerMs} ms, parse={parseMs} ms, " +
                          $"total={sw.ElapsedMilliseconds} ms, chars={xml.Length}");

        if (loadResult != LcServiceCode.Ok)
            return loadResult;

        ResolvedXmlProduced?.Invoke(xml);

        return LcServiceCode.Ok;
    }

    /// <summary>
    /// Loads a snapshot the upgrade and library pipelines have already rewritten.
    /// Unlike <see cref="LoadProjectFromString"/> it runs neither the version-upgrade handler nor
    /// the element replacer, so it must only ever see text this class produced itself.
    /// The caller is responsible for having established that the snapshot is valid and current.
    /// </summary>
    public LcServiceCode LoadProjectFromSnapshotXml(string xml)
    {
        if (string.IsNullOrEmpty(xml))
            return LcServiceCode.NoXml;

        var sw = Stopwatch.StartNew();

        LcServiceCode loadResult;
        try
        {
            loadResult = DeserializeProject(xml, out var serializerMs, out var parseMs);
            Console.WriteLine($"[lcc-restore] host={LcLoadDiagnostics.HostName} " +
                              $"serializer={serializerMs} ms, parse={parseMs} ms, " +
                              $"total={sw.ElapsedMilliseconds} ms, chars={xml.Length}, result={loadResult}");
        }
        catch (Exception ex)
        {
            _lasterror = ex.Message;
            Console.WriteLine($"[lcc-restore] host={LcLoadDiagnostics.HostName} " +
                              $"FAILED after {sw.ElapsedMilliseconds} ms: {ex.Message}");
            LccMementoContainer.ResumeMementoSystem();

            return LcServiceCode.ProjectModelCreationError;
        }

        return loadResult;
    }

    /// <summary>
    /// Convenience for the start page: rehydrate a cached snapshot and finish the load.
    /// Returns null when the snapshot cannot be used, so the caller falls back to the source file.
    /// </summary>
    public LcProject? RestoreFromSnapshot(string xml, string fileName)
    {
        return LoadProjectFromSnapshotXml(xml) != LcServiceCode.Ok
            ? null
            : PrepareLoadedProject(fileName);
    }

    LcServiceCode DeserializeProject(string xml, out long serializerMs, out long parseMs)
    {
        // Mementos are paused while the model is rebuilt.
        LccMementoContainer.PauseMementoSystem();

        try
        {
            var serializeClock = Stopwatch.StartNew();
            XmlUtils.GetSerializer(typeof(LcProject), "project");
            serializerMs = serializeClock.ElapsedMilliseconds;

            var parseClock = Stopwatch.StartNew();
            project = XmlUtils.LoadObjectFromXmlString<LcProject>(xml, "project");
            parseMs = parseClock.ElapsedMilliseconds;
            ClearSelection();

            if (project == null)
            {
                return LcServiceCode.ProjectModelCreationError;
            }

            if (!project.UpdateGenerator(LcConstants.AppVersion))
            {
                project = null;
                return LcServiceCode.SelectedProjectIsNewer;
            }

            // Mementos collected while deserialising are discarded.
            project.ClearMementos();

            return LcServiceCode.Ok;
        }
        finally
        {
            LccMementoContainer.ResumeMementoSystem();
        }
    }

    /// <summary>
    /// Mounts and calculates the project last produced by <see cref="DeserializeProject"/>.
    /// </summary>
    public LcProject PrepareLoadedProject(string fileName)
    {
        var loaded = project ?? throw new InvalidOperationException("No project is loaded.");

        var tailClock = Stopwatch.StartNew();

        loaded.FileName = fileName;
        loaded.Initialize();
        var initializeMs = tailClock.ElapsedMilliseconds;

        loaded.CalulationService = new LcCalulationService(loaded);
        loaded.ResumeCalculation(false);
        loaded.CalculateProject();

        Console.WriteLine($"[lcc-load] initialize={initializeMs} ms, " +
                          $"first-calc={tailClock.ElapsedMilliseconds - initializeMs} ms");

        return loaded;
    }

    public LcServiceCode LoadProjectFromBundle(string projectFileName)
    {
        var extension = Path.GetExtension(projectFileName);
        var xml = Documents.GetResourceAsString(projectFileName);
        return LoadProjectFromString(xml, extension);
    }

    public LcServiceCode LoadProjectFromBundle(int index)
    {
        var names = Documents.GetProjectTemplateNames();
        if (index > names.Count - 1)
        {
            return LcServiceCode.ProjectNotFoundInBundle;
        }

        return LoadProjectFromBundle(names[index]);
    }

    public LcServiceCode UnloadProject()
    {
        if (project == null)
        {
            return LcServiceCode.NoProjectIsLoaded;
        }

        project = null;
        ClearSelection();
        return LcServiceCode.Ok;
    }

    private void ClearSelection()
    {
        SetRouteSelection();
    }

    public LcServiceCode SaveProjectToFile(string filename)
    {
        if (!HasProject)
        {
            return LcServiceCode.NoProjectIsLoaded;
        }

        try
        {
            var _savestring = XmlUtils.SerializeObjectToString(project!, "project", false);
            File.WriteAllText(filename, _savestring);
        }
        catch
        {
            return LcServiceCode.SaveProjectError;
        }

        project!.ProjectDirty = false;
        return LcServiceCode.Ok;
    }
}
