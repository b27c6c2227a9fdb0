/*
 * Backs the application menu. The constructor binds each ICommand to a handler; only undo and redo
 * have a CanExecute that can be false, because it reads AppState's CanUndo and CanRedo. Handlers
 * forward menu requests to AppState, open the platform file picker, or launch another copy of the
 * running executable. Saving is routed through OnSaveProject, which picks Save As or plain Save.
 * After a successful save it clears the dirty flag, reports the save, records the path in the
 * recently used list and refreshes the window title. Picker and launcher failures are caught, so
 * callers get null or an empty string.
 */
using AlvaNor.Services;
using LcInterfaces;
using LcServices;
using LcUi.ViewModels;
using LcUi.UtilityClasses;
using SolvaVel.Services;
using Microsoft.Extensions.Localization;
using SolvaVel.Resources.ResourceFiles;
using System.Diagnostics;
using System.Windows.Input;
using System.Text.Json;
using System.Net.Http.Json;

using Microsoft.Maui.Devices;
using Microsoft.Maui.Storage;
using CommunityToolkit.Maui.Storage;
using System.Text.Encodings.Web;
using static AlvaNor.Endpoints.EndpointNames;
using LcModel.Models.De.Lcc.Wifi;

namespace AlvaNor
{
    /// <summary>
    /// A class that exposes methods for open, save and export-dialoboxes.
    /// <remarks>Only for use in MAUI applications</remarks>
    /// </summary>
    public class AppViewModel
    {
        #region properties
        public ICommand OpenProjectCommand { get; private set; }
        public ICommand NewAppInstanceCommand { get; private set; }
        public ICommand SaveProjectCommand { get; private set; }
        public ICommand SaveProjectAsCommand { get; private set; }
        public ICommand QuitAppCommand { get; set; }
        public ICommand CheckForUpdateCommand { get; set; }
        public ICommand ShowLicencesCommand { get; set; }
        public ICommand ShowAboutCommand { get; set; }
        public ICommand UndoCommand { get; set; }
        public ICommand RedoCommand { get; set; }
        public ICommand CloseProjectCommand { get; private set; }

        public Color PageBackgroundColor { get; set; } = new Color(255, 0, 0);

        public Color PrimaryTextColor { get; set; } = new Color(0, 255, 0);


        #endregion


        /// <summary>
        /// The three dialog, file and launcher services are stored as passed, including null;
        /// _fileHandling and _projectState are null-forgiven, so the save path depends on both
        /// being supplied.
        /// </summary>
        private readonly IFileDialogService? _fileDialogService;
        private readonly IFileService? _fileService;
        private readonly ILauncherService? _launcherService;
        private readonly ILcFileHandlingService _fileHandling;
        private readonly ProjectStateService _projectState;
        private readonly LcProjectService _projectService;
        private readonly AppState _appState;
        private readonly IStringLocalizer<AppResources> _localizer;
        private CancellationToken cancellationToken;

        public AppViewModel(
                AppState appState,
                IStringLocalizer<AppResources> localizer,
                LcProjectService projectService,
                IFileDialogService? fileDialogService,
                IFileService? fileService,
                ILauncherService? launcherService,
                ILcFileHandlingService? fileHandling,
                ProjectStateService? projectState)
        {
            _fileDialogService           = fileDialogService;
            _fileService                 = fileService;
            _launcherService             = launcherService;
            _fileHandling                = fileHandling!;
            _projectState                = projectState!;
            _projectService              = projectService;
            _appState                    = appState;
            _localizer                   = localizer;

            CloseProjectCommand     = new Command(() => OnCloseProject(), () => true);

            OpenProjectCommand      = new Command(() => OnOpenProject(), () => true);
             
            // The Task from OnSaveProject is discarded here, while Save As awaits it inside an
            // async lambda.
            SaveProjectCommand      = new Command(() => OnSaveProject(false), () => true);
            SaveProjectAsCommand    = new Command(async () => await OnSaveProjectAs(), () => true);

            // These CanExecute delegates read AppState each time they are queried, so the enabled
            // state follows AppState's undo and redo availability.
            UndoCommand             = new Command(() => OnUndo(),         () =>_appState.CanUndo);
            RedoCommand             = new Command(() => OnRedo(),         () =>_appState.CanRedo);
            
            NewAppInstanceCommand   = new Command(() => OnNewAppInstance(), () => true);
         
            CheckForUpdateCommand   = new Command(() => OnCheckForUpdate(),   () => true);
            ShowLicencesCommand     = new Command(() => OnShowLicences(),     () => true);

            ShowAboutCommand        = new Command(() => OnShowAbout(),        () => true);
         
        }


        /// <summary>
        /// Undo and redo are delegated entirely to AppState.
        /// </summary>
        private void OnUndo()
        {

                _appState.Undo();
          
        }
        private void OnRedo()
        {

                _appState.Redo();
          
        }

        public void OnNewAppInstance()
        {
            string? fileName;
            // Win32/WinUI3:
            fileName = Process.GetCurrentProcess().MainModule?.FileName;

            if (!string.IsNullOrEmpty(fileName))
            {
                try
                {
                    // The new process runs the same executable with "--newinstance" as its command
                    // line, started through the shell.
                    var psi = new ProcessStartInfo
                    {
                        FileName        = fileName,
                        UseShellExecute = true,
                        Arguments       = "--newinstance"
                    };
                    // The Process object is not kept, so the started instance runs independently
                    // of this one.
                    new Process { StartInfo = psi }.Start();
                }
                catch (Exception)
                {

                    // Ignore failures.
                }
            }
        }



        void OnCloseProject()
        {
            return;
        }


        void OnShowLicences()
        {
            // The about and licences views are requested through AppState as Menu messages with a
            // key string rather than by navigating here.
            _appState.Message(AppMessageType.Menu, "licences");
        }

        void OnShowAbout()
        {
            _appState.Message(AppMessageType.Menu, "about");
        }

        void OnCheckForUpdate()
        {          
                try
                {
                    // _launcherService is null-forgiven, so this depends on a launcher having been
                    // injected.
                    _launcherService!.OpenUrlAsync("https://updates.example/download");
                }
                catch (Exception)
                {

                }
        }

        void OnQuitApp()
        {
        }


        /// <summary>
        /// Being async void, the copy finishes after this returns and callers cannot await it.
        /// </summary>
        public async void CopyToClipboard(string content)
        {
            await Clipboard.Default.SetTextAsync(content);
        }

        public async Task<string?> GetDocumentFilnameFromDialog(string title, string[] filetypes)
        {
            // The given extensions are applied only on Windows and Mac Catalyst; for example,
            // filetypes {".txt"} restricts the picker to .txt files on those two platforms.
            var customFileType = new FilePickerFileType(
                new Dictionary<DevicePlatform, IEnumerable<string>>
                {
                { DevicePlatform.WinUI, filetypes },
                { DevicePlatform.MacCatalyst, filetypes }
                });

            PickOptions options = new()
            {
                PickerTitle = title,
                FileTypes   = customFileType,
            };

            try
            {
                // PickAsync returns null when the user cancels; both that case and any exception
                // end in a null return.
                var pickResult = await FilePicker.Default.PickAsync(options);
                if (pickResult != null)
                {
                    return pickResult.FullPath;
                }
            }
            catch (System.Exception)
            {
            }

            return null;
        }


        /// <summary>
        /// This method returns a <see href="FileResult"/> object containing the filepath and filename of the selected project filepath.
        /// Returns <see href="null"/> if cancelled.
        /// </summary>
        /// <returns></returns>

        public async Task<FileResult?> OnOpenProject()
        {
            // This filter is fixed, unlike the caller-supplied one in
            // GetDocumentFilnameFromDialog, and covers four platforms.
            var customFileType = new FilePickerFileType(
                new Dictionary<DevicePlatform, IEnumerable<string>>
                {
                    { DevicePlatform.iOS,           new[] { "public.my.comic.extension" } }, // UTType values
                    { DevicePlatform.Android,       new[] { "application/comics" } }, // MIME type
                    { DevicePlatform.WinUI,         new[] { ".lccxml", ".lccxml" } }, // file extension
                    { DevicePlatform.MacCatalyst,   new[] { "lccxml", "lccxml" } }, // UTType values
                });

            PickOptions options = new ()
            {
                PickerTitle = "Please select a project file",
                FileTypes   = customFileType,
            };

            try
            {
                FileResult? result = await FilePicker.Default.PickAsync(options);
                if (result != null)
                {
                    // Only a successful pick is reported to AppState; the same FileResult is also
                    // returned to the caller.
                    _appState.ProjectFileSelected(result!.FullPath);
                }
                // A cancelled dialog passes null through unchanged.
                return result;
            }
            catch (System.Exception)
            {
            }
            return null;
        }


        /// <summary>
        /// The writer is flushed so its bytes reach the MemoryStream, then Position is reset to 0
        /// so reading starts at the beginning. For example, "ab" becomes two UTF-8 bytes with
        /// Position 0. The writer is not disposed because disposing a StreamWriter also closes its
        /// underlying stream.
        /// </summary>
        public static Stream GenerateStreamFromString(string s)
        {
            var stream = new MemoryStream();
            var writer = new StreamWriter(stream);
            writer.Write(s);
            writer.Flush();
            stream.Position = 0;
            return stream;
        }


        /// <summary>
        /// This method prompts the operating system to save the document using a save dialog window.
        /// The method will assign the filepath to the active document and mark it as in no need of saving.
        /// </summary>
        /// <returns></returns>

        public async Task<string?> OnSaveProjectAs()
        {
            // Passing true forces the save dialog even when the project already has a file path.
            return await OnSaveProject(true);
        }

        /// <summary>
        /// Every path returns an empty string; the outcome is reported only through AppState
        /// messages.
        /// </summary>
        public async Task<string?> OnSaveProject(bool forcePrompt = false)
        {
            // Without an open project nothing is saved and no message is shown.
            if (!_projectService.HasProject)
                return "";

            // The non-short-circuit | gives the same result as || on bools. With FilePath "" and
            // forcePrompt false this is true, so SaveAsAsync runs.
            var promptNeeded = (String.IsNullOrEmpty(_projectState.FilePath) | forcePrompt);

            bool saveResult;
            try
            {
                if (promptNeeded)
                {
                    saveResult = await _fileHandling.SaveAsAsync();
                }
                else
                {
                    saveResult = await _fileHandling.SaveAsync();
                }
            }
            catch (Exception)
            {
                // The message shows FilePath as it stands after the failure, which may be empty
                // for a project that was never saved.
                _appState.Message(AppMessageType.Alert, $" {_localizer["ErrorSaving"]} {_projectState.FilePath}");
                return "";
            }

            // The dirty flag is cleared before UpdateWindowTitle runs, so the title refresh sees
            // the project as saved.
            if (saveResult)
            {
                _projectService.Project!.ProjectDirty = false;
                _appState.Message(AppMessageType.Ready, $"{_projectState.FilePath}  {_localizer["WasSaved"]}");
                // FilePath is read after the save call, and a false saveResult skips this whole
                // block.
                _appState.AddToMruFiles(AppState.MruSection.Project, _projectState.FilePath!);
                _appState.UpdateWindowTitle(_projectService);
            }

            else if (promptNeeded)
            {
                _appState.Message(AppMessageType.Info, $"{_localizer["NothingWasSaved"]}");
            }

            return "";
        }






    }
}
