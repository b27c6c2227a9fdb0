/*
 * Types that System.Text.Json fills from LCA result data. An LcaExResult holds one optional
 * LcaExFaseSet per module key. Each set holds an LcaExVals under the keys "2015", "2064" and
 * "9999", and each LcaExVals holds float indicator values.
 */
using System.Text.Json.Serialization;
using LccByg3.Utils;

namespace LccByg3.Utils
{
    /// <summary>
    /// A module absent from the JSON stays null, and MakeModules uses that null to leave the module
    /// out of its dictionary.
    /// </summary>
    public class LcaExResult
    {
        public LcaExFaseSet? SumEx { get; set; }
        public LcaExFaseSet? SumD { get; set; }
        public LcaExFaseSet? SumNew { get; set; }
        public LcaExFaseSet? Sum { get; set; }
        [JsonPropertyName("A1to3")]
        public LcaExFaseSet? A1to3 { get; set; }
        [JsonPropertyName("A4")]
        public LcaExFaseSet? A4 { get; set; }
        [JsonPropertyName("A5")]
        public LcaExFaseSet? A5 { get; set; }
        [JsonPropertyName("B4")]
        public LcaExFaseSet? B4 { get; set; }
        [JsonPropertyName("B6")]
        public LcaExFaseSet? B6 { get; set; }
        [JsonPropertyName("B4A1to3")]
        public LcaExFaseSet? B4A1to3 { get; set; }
        [JsonPropertyName("B4C4")]
        public LcaExFaseSet? B4C4 { get; set; }
        [JsonPropertyName("C3")]
        public LcaExFaseSet? C3 { get; set; }
        [JsonPropertyName("C4")]
        public LcaExFaseSet? C4 { get; set; }
        [JsonPropertyName("D")]
        public LcaExFaseSet? D { get; set; }
    }

    public class LcaExFaseSet
    {
        /// <summary>
        /// JSON keys that start with a digit cannot be C# identifiers, so the attribute maps each
        /// one to an underscore-prefixed property.
        /// </summary>
        [JsonPropertyName("2015")]
        public LcaExVals _2015 { get; set; }

        [JsonPropertyName("2064")]
        public LcaExVals _2064 { get; set; }

        [JsonPropertyName("9999")]
        public LcaExVals _9999 { get; set; }
    }

    public class LcaExVals
    {
        /// <summary>
        /// Properties without an attribute bind by their own C# name, under whatever serializer
        /// options the caller uses.
        /// </summary>
        public float POCP { get; set; }
        public float SER { get; set; }
        public float AP { get; set; }
        public float PENR { get; set; }
        public float ODP { get; set; }
        [JsonPropertyName("GWP")]
        public float GWP { get; set; }
        public float ADPF { get; set; }
        public float SENR { get; set; }
        public float ADPE { get; set; }
        public float PER { get; set; }
        public float EP { get; set; }
    }
}
