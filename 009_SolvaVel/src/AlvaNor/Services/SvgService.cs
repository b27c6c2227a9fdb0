/*
 * Renders SVG markup to PNG with Svg.Skia and adjusts text elements so they draw with the expected
 * baseline and fonts. FixSkiaBaselineProblem rewrites the XML before rendering. The three render
 * methods each parse markup into an SKSvg and save a PNG on a white background at quality 100.
 * They differ in scale, output form and failure handling. GetBase64Images renders the SvgPool
 * entries that match one cost type.
 */
using LcModel;
using Svg.Skia;
using System.Globalization;
using System.Xml.Linq;

namespace AlvaNor.Services
{
    public class SvgService : iSvgService
    {
        /// <summary>
        /// Entries are read by index: element 1 is compared with the cost type and element 2 is
        /// rendered as SVG markup.
        /// </summary>
        public List<string[]> SvgPool { get; set; } = [];

        public string FixSkiaBaselineProblem(string xml)
        {
            var doc = XDocument.Parse(xml);
            // Element names in a namespaced SVG must be qualified, so text elements are looked up
            // under the root's default namespace.
            var ns = doc.Root!.GetDefaultNamespace();
            IEnumerable<XElement> texts;
            try
            {
                texts = doc.Root!.Descendants($"{{{ns}}}text")
                    .Where(e => e.Attribute("dominant-baseline")?.Value == "hanging");
            }
            catch (Exception ex)
            {
                // If building the query fails, the input is returned unchanged.
                return xml;
            }

            foreach (var text in texts)
            {
                // A missing font-size counts as 12. Invariant parsing keeps the decimal point
                // working under any culture.
                double fs = Convert.ToDouble(text.Attribute("font-size")?.Value ?? "12", CultureInfo.InvariantCulture);

                // Adjust the baseline
                var trans = text.Attribute("transform")?.Value;
                if (!string.IsNullOrEmpty(trans))
                {
                    // Only a two-part transform is changed. Example: translate(10,20) with
                    // font-size 12 splits into "translate(10" and "20)", and the y part becomes
                    // 32, giving translate(10,32). The text then moves down by its font size, and
                    // its hanging baseline is replaced by auto.
                    var split = trans.Split(',');
                    if (split.Length == 2)
                    {
                        split[1] = split[1].Replace(")", "");
                        double baseLine = Convert.ToDouble(split[1], CultureInfo.InvariantCulture);
                        split[1] = (baseLine + fs).ToString(CultureInfo.InvariantCulture);
                        string transform = string.Join(',', split) + ")";
                        text.Attribute("transform")!.Value = transform;
                        text.Attribute("dominant-baseline")!.Value = "auto";
                    }
                }

                // Bypass "Liberation Sans" issue.
                text.Attribute("font-family")!.Value = "Inter, Roboto, Arial, Helvetica, sans-serif";
            }
            return doc.ToString();
        }

        /// <summary>
        /// Renders a node's outer XML at scale 1; a parse failure returns null instead of throwing.
        /// </summary>
        public byte[] BytesFromSvg(System.Xml.XmlNode xnode)
        {
            SKSvg svg = null;
            try
            {
                svg = new SKSvg();
                svg.FromSvg(xnode.OuterXml.ToString());
            }
            catch (Exception ex)
            {
                return null;
            }
            byte[] res;
            using (MemoryStream memStream = new MemoryStream())
            {
                svg.Save(
                    memStream,
                    SkiaSharp.SKColor.Parse("#ffffff"),
                    format: SkiaSharp.SKEncodedImageFormat.Png,
                    quality: 100,
                    scaleX: 1.0f,
                    scaleY: 1.0f);

                res = memStream.ToArray();
            }

            return res;
        }

        /// <summary>
        /// Results keep pool order. Each is plain base64 without the data header.
        /// </summary>
        public IEnumerable<object> GetBase64Images(string costtype)
        {
            // select sub pool
            IEnumerable<string[]> subPool = SvgPool.Where(p => p[1] == costtype);

            List<string> res = [];

            foreach (string[] p in subPool)
            {
                res.Add(SvgToBase64Png(p[2], false));
            }

            return res;
        }

        /// <summary>
        /// Scale is applied on both axes, so 2.0 doubles width and height. Parse errors are
        /// rethrown as a plain Exception carrying only the message.
        /// </summary>
        public byte[] SvgToPng(string xml, float scale)
        {
            SKSvg svg = null;
            try
            {
                svg = new SKSvg();
                svg.FromSvg(xml);
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }

            using (MemoryStream memStream = new MemoryStream())
            {
                svg.Save(
                    memStream,
                    SkiaSharp.SKColor.Parse("#ffffff"),
                    format: SkiaSharp.SKEncodedImageFormat.Png,
                    quality: 100,
                    scaleX: scale,
                    scaleY: scale);

                return memStream.ToArray();
            }
        }

        // Converts an svg string to a base64-encoded PNG string
        public string SvgToBase64Png(string xml, bool includeDataHeader)
        {
            SKSvg svg = null;
            try
            {
                svg = new SKSvg();
                svg.FromSvg(xml);
            }
            catch (Exception ex)
            {
            }

            string justbase64 = "";

            using (MemoryStream memStream = new MemoryStream())
            {
                svg.Save(
                    memStream,
                    SkiaSharp.SKColor.Parse("#ffffff"),
                    format: SkiaSharp.SKEncodedImageFormat.Png,
                    quality: 100,
                    scaleX: 1.0f,
                    scaleY: 1.0f);

                justbase64 = Convert.ToBase64String(memStream.ToArray());
            }

            // With the header the result can be used directly as a data URI image source.
            if (includeDataHeader)
                return "data:image/png;base64," + justbase64;

            return justbase64;
        }
    }
}
