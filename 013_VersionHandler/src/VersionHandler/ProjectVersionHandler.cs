using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Xsl;

namespace DraneTec
{
	public static class ProjectVersionHandler
	{
		private static readonly ConcurrentDictionary<string, XslCompiledTransform> _compiledTransforms =
					new ConcurrentDictionary<string, XslCompiledTransform>();

		/// <summary>
		/// Upgrade projectdata xml to the newest version
		/// </summary>
		/// <param name="xml">Input xml</param>
		/// <param name="extention">input filename extension</param>
		/// <returns>Newest version version of the input xml</returns>
		public static string UpgradeProjectXml(string xml, string extention)
		{
			// The old-format conversions must run before the newest upgrades, which only fill in
			// attributes on the converted structure.
			xml = UpgradeOldProjectXmlWithXslts(xml, extention);
			xml = UpgradeToNewest(xml);
			return xml;
		}

		private static string FixSfbCodes(string xml)
		{
			XDocument doc = XDocument.Parse(xml);
			foreach (var facet in doc.Root.Descendants("facet").Where(x => x.Attribute("name")?.Value.ToLower() == "sfb" && x.Attribute("code")?.Value != null))
			{
				string code = facet.Attribute("code").Value;
				for (int i = 1; i < 10; i++)
				{
					if (code.StartsWith(i + "."))
					{
						// Drops a one-digit prefix and dot, e.g. "3.12" becomes "12"; "0." is
						// kept.
						code = code[2..];
						break;
					}
				}
				facet.Attribute("code").Value = code;
			}
			return doc.ToString();
		}

		private static (int majorVer, int minorVer) GetProjectVersion(string xml)
		{
			int majorVer = 0;
			int minorVer = 0;
			var allPro = new XmlDocument();
			allPro.LoadXml(xml);
			var pronode = allPro.SelectSingleNode("//project");
			// Without a generator attribute the version is 0.0.
			if (pronode.Attributes["generator"] != null)
			{
				var proVersion = pronode.Attributes["generator"].Value.Split('.');
				try
				{
					if (proVersion.Length > 1)
					{
						// The version is a string similar to: 3.8.0.5
						if (proVersion[0].Contains("LCC"))
						{
							majorVer = Convert.ToInt32(proVersion[1]);
							minorVer = Convert.ToInt32(proVersion[2]);
						}
						else
						{
							majorVer = Convert.ToInt32(proVersion[0]);
							minorVer = Convert.ToInt32(proVersion[1]);
						}
					}
				}
				catch (Exception) { }
			}
			return (majorVer, minorVer);
		}

		/// <summary>
		/// "Upgrade" the xml to the newest version. This means that missing attributes that were
		/// added in a newer version will be added and filled with default values.
		/// </summary>
		/// <param name="xml"></param>
		/// <returns></returns>
		public static string UpgradeToNewest(string xml)
		{
			// Order matters: each stylesheet takes the previous one's output as input.
			xml = LoadAndXsltTransformDocumentFromString(xml, "upgradeto36.xslt");
			xml = LoadAndXsltTransformDocumentFromString(xml, "upgradeto37.xslt");
			xml = LoadAndXsltTransformDocumentFromString(xml, "upgradeto40.xslt");
			xml = LoadAndXsltTransformDocumentFromString(xml, "upgradeto41.xslt");
			return xml;
		}

		private static string GetLanguageCode(XDocument doc)
		{
			string languageCode = doc.Root.Attribute("languagecode")?.Value;
			if (string.IsNullOrEmpty(languageCode))
				languageCode = "da";
			// "dk" and a missing or empty code both become "da".
			if (languageCode == "dk")
				languageCode = "da";
			return languageCode;
		}

		private static string UpgradeOldProjectXmlWithXslts(string xml, string extention)
		{
			var (majorVer, minorVer) = GetProjectVersion(xml);
			// Minor is weighted by 100, so 3.2 gives 3200 and 3.3 gives 3300; a minor of 10 or
			// more carries into the major part, e.g. 2.15 gives 3500.
			int version = (majorVer * 1000) + (minorVer * 100);
			string convertFrom21To30File = "convertvertwotothree.xslt";
			string convertFrom30To31File = "versionthree.xslt";
			string convertFrom31To32File = "version31to32.xslt";
			string result;
			// The comparison is case-sensitive, and ".xml" files always get all three conversions
			// whatever their generator version.
			if (extention == ".xml")
			{
				var convertNames = new List<string> { convertFrom21To30File, convertFrom30To31File, convertFrom31To32File };

				result = RunMultipleXsltTransformsOnFile(xml, convertNames);
			}
			else
			{
				List<string> transformsToRun = null;
				// Files below 3.3, including those whose version could not be read (0), run the
				// 3.0 to 3.1 and 3.1 to 3.2 conversions; 3.3 and later run none here.
				if (version < 3300)
				{
					transformsToRun = new List<string> { convertFrom30To31File, convertFrom31To32File };
				}
				else
				{
					transformsToRun = new List<string>();
				}

				if (transformsToRun == null)
				{
					return xml;
				}

				result = RunMultipleXsltTransformsOnFile(xml, transformsToRun);
			}

			return result;
		}

		/// <summary>
		/// Runs multiple XSLT transforms on an xml file
		/// </summary>
		/// <param name="xmlstring">xml string</param>
		/// <param name="xsltnames">names of xslt files</param>
		/// <returns>The content of the resulting document, in string format.</returns>
		private static string RunMultipleXsltTransformsOnFile(string xmlstring, List<string> xsltnames)
		{
			// Null or empty input yields null and runs no transform.
			if (string.IsNullOrEmpty(xmlstring))
			{
				return null;
			}

			for (int i = 0; i < xsltnames.Count; i++)
			{
				xmlstring = LoadAndXsltTransformDocumentFromString(xmlstring, xsltnames[i]);
			}

			return xmlstring;
		}

		/// <summary>
		/// Uses XSLT to transform the XML document. Returns the result document as a string.
		/// </summary>
		/// <param name="thexml">string with content of xml file.</param>
		/// <param name="xsltname">Name of xslt.</param>
		/// <returns>The content of the resulting document, in string format.</returns>
		private static string LoadAndXsltTransformDocumentFromString(string thexml, string xsltname)
		{
			var settings = new XmlReaderSettings();
			settings.IgnoreProcessingInstructions = true;
			return LoadDocumentCore(XmlReader.Create(new StringReader(thexml), settings), xsltname);
		}

		/// <summary>
		/// Loads content of xslt into XslCompiledTransform. Caches compiled file. 
		/// Will look for file in DraneTec.dll.
		/// </summary>
		/// <param name="xsltname">File or resource name.</param>
		/// <returns>Object ready for transformation.</returns>
		private static XslCompiledTransform GetCompiledTransform(string xsltname)
		{
			// Each stylesheet is compiled once per name and reused; concurrent first calls may
			// compile it more than once.
			return _compiledTransforms.GetOrAdd(xsltname, name =>
			{
				// Enables the document() function and embedded script in the stylesheets.
				var settings = new XsltSettings(true, true);
				var compiledTransform = new XslCompiledTransform();
				using (var source = new StringReader(ReadResource(name)))
				using (var reader = XmlReader.Create(source))
					compiledTransform.Load(reader, settings, new XmlUrlResolver());
				return compiledTransform;
			});
		}

		/// <summary>
		/// Applies XSLT to an input file.
		/// </summary>
		/// <param name="rawreader">reader to read the rawest form of inputfile</param>
		/// <param name="xsltname">Name of XSLT</param>
		/// <returns>The content of the resulting document, in string format.</returns>
		private static string LoadDocumentCore(XmlReader rawreader, string xsltname)
		{
			var xslt = GetCompiledTransform(xsltname);
			string transformed;
			try
			{
				using (var resultStream = new StringWriter())
				{
					// The reader is closed on both success and failure; the exception is rethrown
					// unchanged.
					xslt.Transform(rawreader, null, resultStream);
					transformed = resultStream.ToString();
					rawreader.Close();
				}
			}
			catch (Exception) // XSLT failed on input - old format?
			{
				rawreader.Close();
				throw;
			}

			return transformed;
		}

		private static string ReadResource(string name)
		{
			var assembly = Assembly.GetExecutingAssembly();
			string resourceName = name;
			if (!name.StartsWith("DraneTec"))
			{
				// Single throws unless exactly one resource name ends with the given name.
				resourceName = assembly.GetManifestResourceNames().Single(str => str.EndsWith(name));
			}

			using (Stream stream = assembly.GetManifestResourceStream(resourceName))
			using (StreamReader reader = new StreamReader(stream))
			{
				return reader.ReadToEnd();
			}
		}
	}
}
