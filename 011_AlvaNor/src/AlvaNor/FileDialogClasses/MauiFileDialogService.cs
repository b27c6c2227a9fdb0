using CommunityToolkit.Maui.Storage;
using LcInterfaces;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Storage;

namespace AlvaNor.Services
{
	internal class MauiFileDialogService : IFileDialogService
	{
		readonly IFileSaver _fileSaver;

		public MauiFileDialogService(IFileSaver fileSaver)
		{
			_fileSaver = fileSaver;
		}

		#region Open (PickFileAsync)

		/// <summary>
		/// Opens a file picker with optional filters.
		/// Returns the full local path.
		/// </summary>
		public async Task<FileDialogResult> PickFileAsync(string title,
			IReadOnlyList<FileDialogFilter>? filters = null)
		{
			var perPlatform = new Dictionary<DevicePlatform, IEnumerable<string>>();

			if (filters is { Count: > 0 })
			{
				// All filters are merged into one extension list, so the picker shows one combined
				// type.
				var extensions = filters
					.SelectMany(f => f.Extensions)
					.ToArray();

				// Only WinUI and MacCatalyst get mappings; null or empty filters leave the
				// dictionary empty and fileTypes null.
				perPlatform[DevicePlatform.WinUI] = extensions;

				// Mac uses plain extensions like "txt"
				perPlatform[DevicePlatform.MacCatalyst] = extensions
					.Select(e => e.TrimStart('.'));
			}

			// If we had filters, build them; otherwise let MAUI choose defaults
			var fileTypes = perPlatform.Count > 0
				? new FilePickerFileType(perPlatform)
				: null;

			var options = new PickOptions
			{
				PickerTitle = title,
				FileTypes = fileTypes
			};

			try
			{
				// A null result means the user cancelled. Any exception also ends as Success =
				// false, so errors and cancels look alike.
				var result = await FilePicker.Default.PickAsync(options);

				if (result is not null)
				{
					return new FileDialogResult
					{
						Success = true,
						FilePath = result.FullPath,
						FileName = result.FileName
					};
				}
			}
			catch (Exception)
			{
				// User cancelled
			}

			return new FileDialogResult { Success = false };
		}

		#endregion

		#region Save (SaveFileAsync)

		/// <summary>
		/// Saves a stream to a user-chosen location.
		/// Uses FileSaver which handles Android/iOS/Desktop automatically.
		/// </summary>
		public async Task<FileDialogResult> SaveFileAsync(string suggestedName, Stream stream)
		{
			try
			{
				// CancellationToken.None: the dialog cannot be cancelled from code.
				var result = await _fileSaver.SaveAsync(suggestedName, stream, CancellationToken.None);

				// FilePath is passed through even on failure; FileName comes only on success, e.g.
				// "C:\docs\plan.txt" gives "plan.txt".
				return new FileDialogResult
				{
					Success = result.IsSuccessful,
					FilePath = result.FilePath,
					FileName = result.IsSuccessful ? Path.GetFileName(result.FilePath) : null
				};
			}
			catch (Exception)
			{
				// User cancelled or failed
			}

			return new FileDialogResult { Success = false };
		}

		#endregion
	}
}
