using System.Xml;

namespace LccByg3.Utils
{
	/// <summary>
	/// Xml helpers for the Information (rich text) column of the native workbook.
	/// </summary>
	public static class LcXsltStuff
	{
		/// <summary>
		/// Parses an html/xml fragment into a wrapper element whose children are the fragment's nodes.
		/// Loose text at the top level (or a text that is not well-formed xml) is wrapped in a
		/// <paramref name="tag"/> element, so the result always holds elements.
		/// </summary>
		public static XmlNode XmlNodesFromStringForceWrap(string text, string tag)
		{
			var doc = new XmlDocument();
			XmlElement root;
			try
			{
				doc.LoadXml("<root>" + text + "</root>");
				root = doc.DocumentElement!;
			}
			catch (XmlException)
			{
				root = doc.CreateElement("root");
				root.AppendChild(doc.CreateTextNode(text));
				doc.AppendChild(root);
			}
			foreach (XmlNode child in new List<XmlNode>(root.ChildNodes.Cast<XmlNode>()))
			{
				if (child is XmlText or XmlCDataSection or XmlWhitespace or XmlSignificantWhitespace)
				{
					if (string.IsNullOrWhiteSpace(child.Value))
					{
						root.RemoveChild(child);
						continue;
					}
					var wrap = doc.CreateElement(tag);
					wrap.InnerText = child.Value!;
					root.ReplaceChild(wrap, child);
				}
			}
			return root;
		}
	}
}
