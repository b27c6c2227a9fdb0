/*
 * Holds a list of XML nodes representing a fragment of markup, serialized as arbitrary child
 * elements. It can be built from an element's children (skipping ones named Text), set from or
 * read as one concatenated markup string, flattened to inner text, and deep-copied. A null Nodes
 * list means no content and makes the string views return null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;

namespace LcModel
{
    public class NodeBlock
    {
        public NodeBlock() { }

        public NodeBlock(XmlNode xmlroot)
        {
            // A null root leaves Nodes null rather than empty.
            if (xmlroot == null)
                return;
            Nodes = new();
            foreach (XmlNode n in xmlroot.ChildNodes)
            {
                if (n.Name != "Text")
                    Nodes.Add(n);
            }

        }

        [XmlAnyElementAttribute()]
        public List<XmlNode>? Nodes { get; set; }

        [XmlIgnore]
        public string? HtmlString
        {
            get
            {
                if (Nodes == null)
                    return null;

                var html = "";

                foreach (var n in Nodes)
                {
                    html += n.OuterXml;
                }

                return html;

            }

            set
            {
                // Parse html string to an xmlnode

                if (string.IsNullOrEmpty(value))
                {
                    // Null or empty input sets Nodes to null, so HtmlString then reads null rather
                    // than an empty string.
                    Nodes = null;
                    return;
                }

                try
                {
                    var doc = new XmlDocument();
                    // Wrapping in a root element lets a fragment with several top-level elements
                    // or bare text parse; invalid markup throws XmlException, rethrown unchanged.
                    doc.LoadXml("<root>" + value + "</root>");

                    Nodes = new();
                    foreach (XmlNode n in doc.DocumentElement.ChildNodes)
                    {
                        Nodes.Add(n);
                    }

                }
                catch (Exception)
                {
                    throw;
                }


            }

        }

        [XmlIgnore]
        public string? InnerTexts
        {
            get
            {
                if (Nodes == null)
                    return null;

                var texts = "";

                foreach (var n in Nodes)
                {
                    // Every node's text is prefixed by a space, so a non-empty result starts with
                    // one and is not trimmed.
                    texts += " " + n.InnerText;
                }

                return texts;

            }
        }

        [XmlIgnore]
        public string? InnerTextsFiltered
        {
            get
            {
                if (Nodes == null)
                    return null;

                var texts = "";

                // Table elements are skipped and the result is trimmed, unlike InnerTexts.
                foreach (var n in Nodes.Where(n=>n.Name != "table"))
                {
                    texts += " " + n.InnerText;
                }

                return texts.Trim();

            }
        }

        internal NodeBlock Clone()
        {
            var m = new NodeBlock();

            if (Nodes == null)
                return m;

            m.Nodes = new();

            foreach (var n in Nodes)
            {
                // XmlNode.Clone makes a deep copy, so edits to the copy's nodes don't touch this
                // block.
                m.Nodes.Add(n.Clone());
            }


            return m;
        }
    }
}
