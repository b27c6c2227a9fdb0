using LcInterfaces;

namespace AlvaNor.Services
{
	/// <summary>
	/// The app's resource files for the web host (MAUI: the files of the app package): a path such as
	/// <c>wwwroot/Images/Dashboard_Single_Alternative.svg</c> or <c>Help/symlinkda/alternatives.md</c>
	/// is read under the program's content root. A missing file throws <see cref="FileNotFoundException"/>.
	/// </summary>
	public class WebResourceService : IAppResourceService
	{
		private readonly string _root;

		public WebResourceService(string contentRoot)
		{
			_root = Path.GetFullPath(contentRoot);
		}

		public Task<Stream> OpenResourceAsync(string path)
		{
			return Task.FromResult<Stream>(File.OpenRead(Resolve(path)));
		}

		public Task<string> ReadResourceTextAsync(string path)
		{
			return File.ReadAllTextAsync(Resolve(path));
		}

		// The full path of an existing file under the content root.
		private string Resolve(string path)
		{
			string full = Path.GetFullPath(Path.Combine(_root, path.TrimStart('/', '\\')));
			if (!full.StartsWith(_root, StringComparison.Ordinal) || !File.Exists(full))
				throw new FileNotFoundException("Resource not found: " + path, path);
			return full;
		}
	}
}
