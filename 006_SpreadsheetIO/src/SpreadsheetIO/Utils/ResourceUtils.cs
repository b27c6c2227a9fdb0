/*
 * Resolves an embedded resource name. Names starting with SpreadsheetIO are returned unchanged;
 * any other name becomes the one manifest name ending with it, and Single throws unless exactly
 * one matches.
 */
using System.Linq;
using System.Reflection;

namespace LccByg3.Utils
{
	internal static class ResourceUtils
	{
		internal static string GetResourcePath(string name)
		{
			Assembly m = Assembly.GetExecutingAssembly();
			string resourcePath = name;
			if (!name.StartsWith("SpreadsheetIO"))
			{
				resourcePath = m.GetManifestResourceNames()
												  .Single(str => str.EndsWith(name));
			}

			return resourcePath;
		}
	}
}
