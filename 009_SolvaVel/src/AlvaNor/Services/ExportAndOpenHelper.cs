/*
 * Runs one export end to end. It shows a busy indicator, builds the file with the caller's export
 * function and hands the stream to the save dialog. It then reports the outcome in a snackbar and,
 * where the launcher can open files, asks whether to open the saved file. A throwing export or a
 * null stream gives the error message, and a cancelled save or empty path gives the not-saved
 * message.
 */
using LcComponents;
using LcInterfaces;
using MudBlazor;

namespace AlvaNor.Services;


/// <summary>
/// Saves a generated file (PDF/SVG/PNG/HTML), reports the result via snackbar,
/// and offers to open it in the OS (skipped in the browser, which has no local opener).
/// </summary>
public class ExportAndOpenHelper
{
    private readonly IFileDialogService _fileDialogService;
    private readonly ILauncherService _launcherService;
    private readonly ISnackbar _snackbar;
    private readonly IDialogService _dialogService;

    public ExportAndOpenHelper(
        IFileDialogService fileDialogService,
        ILauncherService launcherService,
        ISnackbar snackbar,
        IDialogService dialogService)
    {
        _fileDialogService = fileDialogService;
        _launcherService = launcherService;
        _snackbar = snackbar;
        _dialogService = dialogService;
    }

    public async Task RunAsync(
        string suggestedName,
        Func<Stream?> exportFunc,
        string busyMessage,
        string savedMessage,
        string notSavedMessage,
        string errorMessage,
        string openPromptMessage,
        string openDialogTitle,
        Action<string>? showBusy,
        Action? hideBusy,
        Func<string, string>? localize = null)
    {
        // Called before the try, so the finally block hides the busy indicator on every path after
        // this, including early returns.
        showBusy?.Invoke(busyMessage);
        try
        {
            Stream? stream;
            try
            {
                // Exceptions from the export are not passed on; they become an error snackbar and
                // the method returns.
                stream = exportFunc();
            }
            catch (Exception)
            {
                _snackbar.Add(errorMessage, Severity.Error);
                return;
            }

            if (stream is null)
            {
                _snackbar.Add(errorMessage, Severity.Error);
                return;
            }

            FileDialogResult dialogResult;
            // The stream is disposed as soon as the save dialog finishes, whatever its result.
            using (stream)
            {
                dialogResult = await _fileDialogService.SaveFileAsync(suggestedName, stream);
            }

            // A successful result without a path also counts as not saved, because the path is
            // needed for the message and for opening.
            if (!dialogResult.Success || string.IsNullOrEmpty(dialogResult.FilePath))
            {
                _snackbar.Add(notSavedMessage, Severity.Info);
                return;
            }

            // Example: path plan.pdf with message "saved" shows "plan.pdf saved".
            _snackbar.Add(dialogResult.FilePath + " " + savedMessage, Severity.Success);

            // In the browser the file has already been downloaded,
            // so there is nothing to open — just confirm.
            if (!_launcherService.CanOpenFiles)
                return;

            // are we open the newly created file in the OS?
            var doOpen = await PromptToOpenFile(openDialogTitle, openPromptMessage);
            if (doOpen)
            {
                try
                {
                    await _launcherService.OpenFileAsync(dialogResult.FilePath);
                }
                catch (Exception ex)
                {
                    // Launcher failures show the exception's own message, not the caller's error
                    // text.
                    _snackbar.Add(ex.Message, Severity.Error);
                }
            }
        }
        finally
        {
            hideBusy?.Invoke();
        }
    }

    private async Task<bool> PromptToOpenFile(string title, string body)
    {
        var parameters = new DialogParameters { ["TheMarkDown"] = body };
        var options = new DialogOptions() { CloseOnEscapeKey = true };
        var dialog = await _dialogService.ShowAsync<DialogMarkdownConfirm>(title, parameters, options);
        var result = await dialog.Result;
        // Any result that is not cancelled counts as yes, so closing with Escape means no.
        return !result!.Canceled;
    }
}
