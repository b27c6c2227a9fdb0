/*
 * Reads and writes plain text on the system clipboard through MAUI.
 */
namespace AlvaNor.Services
{
	internal class ClipboardService : IClipboardService
	{
		public async void WriteTextToClipboard(string text)
		{
			await Microsoft.Maui.ApplicationModel.DataTransfer.Clipboard.Default.SetTextAsync(text);
		}

		public async Task<string> ReadTextFromClipboard()
		{
			// Returns an empty string, not null, when the clipboard holds no text.
			return Microsoft.Maui.ApplicationModel.DataTransfer.Clipboard.Default.HasText
				? await Microsoft.Maui.ApplicationModel.DataTransfer.Clipboard.Default.GetTextAsync()
				: string.Empty;
		}

	}
}
