namespace SpreadsheetIO.Import
{
    /* ImportOptions.cs
    * 
    * Settings passed to the strategies (how to interpret the input)
    * 
    * Default: null values -> the value is autodetected
    */
    public sealed record ImportOptions(
        DelimiterKind? Delimiter = null,
        DecimalStyle? Decimal = null,
        bool? HasHeader = null,
        bool RepairMojibake = true,
        int GwpHorizonYears = 1)
    {
        /// <summary>
        /// Shared default instance: delimiter, decimal style and header are autodetected.
        /// </summary>
        public static readonly ImportOptions Auto = new();
    }
}
