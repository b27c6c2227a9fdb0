/*
 * Serializes objects to XML strings, reads them back, and applies XSLT transforms to XML text.
 * Serializers are cached per type and root name, and reused by both the serialize and the load
 * path.
 */
using System.Collections.Concurrent;
using System;
using System.IO;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Serialization;
using System.Xml.Xsl;
using System.Text;

namespace XmlUtilities;

public static class XmlUtils
{
    /// <summary>
    /// A serializer built with an XmlRootAttribute override creates a new generated assembly each
    /// time, which the framework does not cache. Caching by (type, root name) builds each
    /// combination once.
    /// </summary>
    private static readonly ConcurrentDictionary<(Type Type, string RootName), XmlSerializer> _serializers = new();

    public static XmlSerializer GetSerializer(Type type, string rootName)
        => _serializers.GetOrAdd((type, rootName), static k =>
            HasMatchingXmlRoot(k.Type, k.RootName)
                ? new XmlSerializer(k.Type)
                : new XmlSerializer(k.Type, new XmlRootAttribute(k.RootName)));

    /// <summary>
    /// Only an XmlRoot declared on the type itself counts, and the element name must match exactly,
    /// case included.
    /// </summary>
    private static bool HasMatchingXmlRoot(Type type, string rootName)
    {
        var a = (XmlRootAttribute?)Attribute.GetCustomAttribute(type, typeof(XmlRootAttribute), inherit: false);
        return a is not null && string.Equals(a.ElementName, rootName, StringComparison.Ordinal);
    }

    /// <summary>
    /// A plain StringWriter reports UTF-16, which would put encoding="utf-16" in the declaration;
    /// this writer reports UTF-8 instead.
    /// </summary>
    public class Utf8StringWriter : System.IO.StringWriter
    {
        public override System.Text.Encoding Encoding => System.Text.Encoding.UTF8;
    }
    /// <summary>
    /// Output is tab-indented; omitXmlDeclaration drops the leading XML declaration.
    /// </summary>
    public static string SerializeObjectToString(object obj, string rootname, bool omitXmlDeclaration = false)
    {
        var settings = new XmlWriterSettings()
        {
            Indent = true,
            IndentChars = "\t",
            OmitXmlDeclaration = omitXmlDeclaration
        };

        var serializer = GetSerializer(obj.GetType(), rootname);

        // Add namespace attributes to prevent "http://www.w3.org/2001/XMLSchema-instance" attributes created on flow elements
        XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
        ns.Add("", "");
        using (var sw = new XmlUtils.Utf8StringWriter())
        {
            using (var writer = XmlWriter.Create(sw, settings))
            {
                serializer.Serialize(writer, obj, ns);
            }
            return sw.ToString();
        }
    }

    /// <summary>
    /// The same root name used when serializing has to be passed here, so the cached serializer
    /// expects the same root element.
    /// </summary>
    public static T LoadObjectFromXmlString<T>(string contents, string rootname)
    {
        using (TextReader reader = new StringReader(contents))
        {
            var serializer = GetSerializer(typeof(T), rootname);

            return (T)serializer.Deserialize(reader);
        }
    }

    /// <summary>
    /// Compiles the stylesheet again on every call, then runs it over the input with no XSLT
    /// arguments and returns the result as a string.
    /// </summary>
    public static string TransformXml(string transformXSL, string inputXML)
    {
        // Load the XSLT stylesheet
        var xslt = new XslCompiledTransform();

        using (var stringReader = new StringReader(transformXSL))
        {
            using (var xsltReader = XmlReader.Create(stringReader))
            {
                xslt.Load(xsltReader);
            }
        }

        // Configure the output settings
        var writerSettings = new XmlWriterSettings();
        writerSettings.OmitXmlDeclaration = true; // Set to true if you want to omit the XML declaration in the output

        string xmlOutput;

        // Load the input XML
        using (var stringReader = new StringReader(inputXML))
        {
            using (var xmlReader = XmlReader.Create(stringReader))
            {
                // Perform the transformation and write the output to a string
                using (var stringWriter = new StringWriter())
                {
                    xslt.Transform(xmlReader, null, stringWriter);
                    xmlOutput = stringWriter.ToString();
                }
            }
        }
        return xmlOutput;
    }
}
