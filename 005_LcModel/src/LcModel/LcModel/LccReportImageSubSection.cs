/*
 * Image subsection that stores a scale percentage, keeping the default 100 as null so the
 * attribute is left out of XML. ImageScalePercent is the typed view. ImageScaleAsText is the
 * invariant-culture imagescale attribute, and ShouldSerializeImageScaleAsText writes it only for
 * non-default scales.
 */
using System.Xml.Serialization;

namespace LcModel
{
    public class LcReportImageSubSection : LcReportSubSection
    {
        public LcReportImageSubSection()
        {
        }

        int? _imagescale;


        [XmlIgnoreAttribute()]
        public int ImageScalePercent
        {
            get
            {
                return _imagescale ?? 100;
            }


            set
            {
                // Zero or negative values become 100, and 100 is stored as null; e.g. setting 50
                // stores 50, while setting -5 or 100 stores null and reads back 100.
                var val = value > 0 ? value : 100;

                _imagescale = val == 100 ? null : val;

                RaisePropertyChanged("ImageScalePercent");

            }
        }

        [XmlAttribute("imagescale")]
        public string? ImageScaleAsText
        {
            get
            {
                if (_imagescale == null)
                    return null;

                return _imagescale.Value.ToString(System.Globalization.CultureInfo.InvariantCulture);
            }

            set
            {
                // Null or unparsable text resets the scale to 100 and still raises the change
                // notice.
                if (int.TryParse(value, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out var res))
                {
                    ImageScalePercent = res;
                }
                else
                {
                    ImageScalePercent = 100;
                }
            }
        }

        public bool ShouldSerializeImageScaleAsText()
        {

            return _imagescale != null;

        }

    }
}
