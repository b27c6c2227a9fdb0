using System;
using System.Diagnostics.CodeAnalysis;
using LcInterfaces;

namespace AlvaNor.Services
{
	/// <summary>
	/// File reader and writer for win and maccatalyst
	/// W and M-catalyst have (nearly) the same file system. Other implementations are 
	/// needed for android and other targets.
	/// </summary>
	[SuppressMessage("ReSharper", "UnusedMember.Global")]
	[SuppressMessage("Meziantou.Analyzer", "MA0004:Use ConfigureAwait")]
	internal class DesktopFileService : IFileService
	{
		public Task<string> ReadAllTextAsync(string path)
		{
			return File.ReadAllTextAsync(path);
		}

		public Task<byte[]> ReadAllBytesAsync(string path)
		{
			return File.ReadAllBytesAsync(path);
		}

		public Task<Stream> OpenReadAsync(string path)
		{
			// Opened synchronously; the caller owns the returned stream and must dispose it.
			var stream = File.OpenRead(path);
			return Task.FromResult<Stream>(stream);
		}

		public Task WriteAllTextAsync(string path, string contents)
		{
			return File.WriteAllTextAsync(path, contents);
		}

		public async Task WriteStreamAsync(string path, Stream stream)
		{
			// File.Create overwrites any existing file at path.
			using var output = File.Create(path);
			// Rewinds first so the whole stream is copied wherever the caller left it. The stream
			// must be seekable, or setting Position throws.
			stream.Position = 0;
			await stream.CopyToAsync(output);
		}

		public Task<bool> ExistsAsync(string path)
		{
			return Task.FromResult(File.Exists(path));
		}

		public Task DeleteAsync(string path)
		{
			// A missing file is not an error for File.Delete.
			File.Delete(path);
			return Task.CompletedTask;
		}

		public string GetExtension(string path) => Path.GetExtension(path);

		public string GetFileName(string path) => Path.GetFileName(path);
	}
}
