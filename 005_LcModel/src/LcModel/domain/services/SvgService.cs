/*
 * Contract for SVG handling: rendering SVG XML to PNG bytes or Base64 text at a scale, a
 * string-to-string SVG rewrite, and a pool of SVG string arrays.
 */
using LcInterfaces;
using System.Collections.Generic;
using System.Xml;

namespace LcModel
{
    public interface iSvgService
    {
        byte[] BytesFromSvg(System.Xml.XmlNode xnode);
        byte[] SvgToPng(string xml, float scale);
        string FixSkiaBaselineProblem(string xml);
        string SvgToBase64Png(string xml, bool includeDataHeader);

        IEnumerable<object> GetBase64Images(string costtype);

        List<string[]> SvgPool { get; set; }
    }
}
