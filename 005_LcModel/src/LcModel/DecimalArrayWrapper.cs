/*
 * Wraps a decimal array so that XmlSerializer stores it as a single values attribute, and hands
 * out copies of its entries.
 */
using System.Xml.Serialization;

namespace LcModel
{
    public class DecimalArrayWrapper
    {
        private decimal[] _values;
        public DecimalArrayWrapper() { }

        [XmlAttribute("values")]
        public decimal[] Values
        {
            get { return _values; }
            set { _values = value; }
        }

        /// <summary>
        /// Copies the array element by element, so later changes to the caller's array are not seen
        /// here; a null argument throws.
        /// </summary>
        public DecimalArrayWrapper(decimal[] values)
        {
            _values = new decimal[values.Length];
            for (int i = 0; i < values.Length; i++)
            {
                _values[i] = values[i];
            }
        }




        internal decimal[] GetNullables()
        {
            decimal[] values = new decimal[_values.Length];
            for (int i = 0; i < values.Length; i++)
            {
                if (_values[i] != 0.0m) values[i] = _values[i];
            }

            return values;
        }
    }
}
