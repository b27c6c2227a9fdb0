using MudBlazor;

namespace AlvaNor.Services
{
    /// <summary>
    /// Supplies UI colors as hex strings, CSS style fragments, MudBlazor color values and SVG icon
    /// markup. Tone-based colors come from GetHexColor, which asks GetColors for a freshly built
    /// 32-entry palette for the chosen ColorTone and then spreads the caller's index across it.
    /// Name-based colors come from a static case-insensitive table shared by every instance.
    /// GetHexColorForNames and GetHexColorForName both go through TryGetHexColorForName, which
    /// supplies the black fallback. The inherited and modified helpers map flags to fixed CSS
    /// declarations or MudBlazor colors and keep no state, so they can be called in any order.
    /// </summary>
    public class AppColorService : IAppColorService
    {
        // Farve-paletter
        public string GetHexColor(ColorTone tone, int index)
        {
            // The whole 32-entry palette is rebuilt on every call, so each lookup allocates a new
            // array; its length is the divisor used by the spread step below.
            var colors = GetColors(tone);

            // spredning så samme index kan give forskellige farver
            var spreadIndex = (index * 13) % colors.Length;
            return colors[spreadIndex];
        }


        /// <summary>
        /// Returns raw SVG child markup for source 3 or 2 and null for every other value, so
        /// callers must check for null before rendering. The strings carry no enclosing svg
        /// element, so they only render when placed inside one.
        /// </summary>
        public  string? IsInheritedIcon(int source)
        {
            switch (source)
            {
                case 3:
                    return "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><path d=\"M21,10h-8.35C11.83,7.67,9.61,6,7,6c-3.31,0-6,2.69-6,6s2.69,6,6,6c2.61,0,4.83-1.67,5.65-4H13l2,2l2-2l2,2l4-4.04L21,10z M7,15c-1.65,0-3-1.35-3-3c0-1.65,1.35-3,3-3s3,1.35,3,3C10,13.65,8.65,15,7,15z\"/></g>";
                case 2:
                    return "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M14 12c0-1.1-.9-2-2-2s-2 .9-2 2 .9 2 2 2 2-.9 2-2zm-2-9c-4.97 0-9 4.03-9 9H0l4 4 4-4H5c0-3.87 3.13-7 7-7s7 3.13 7 7-3.13 7-7 7c-1.51 0-2.91-.49-4.06-1.3l-1.42 1.44C8.04 20.3 9.94 21 12 21c4.97 0 9-4.03 9-9s-4.03-9-9-9z\"/>";
                // Any other code, including 0, 1 and negative values, has no icon.
                default:
                    return null;
                }
       }


        /// <summary>
        /// Gives MudBlazor's Success color when inherited and Default otherwise, for components
        /// that take a Color parameter rather than a style string.
        /// </summary>
        public MudBlazor.Color IsInheritedColor(bool isInherited)
        {
            return isInherited ? Color.Success : Color.Default;
        }
        /// <summary>
        /// Returns a complete CSS declaration with its trailing semicolon, or an empty string. The
        /// result can be appended to a style attribute and adds nothing when the flag is false. It
        /// uses the theme's success variable, so it follows the active MudBlazor palette.
        /// </summary>
        public string IsInheritedForgroundColorStyle(bool isInherited )
        {
            return isInherited ? "color: var(--mud-palette-success);" : "";
        }

        /// <summary>
        /// Unlike the foreground variant, the background uses a fixed hex value, so it does not
        /// change with the MudBlazor theme.
        /// </summary>
        public string IsInheritedBackgroundColorStyle(bool isInherited)
        {
            return isInherited ? "background-color: #3D9319;" : "";
        }

        /// <summary>
        /// Follows the same pattern: a CSS declaration when the flag is set, otherwise an empty
        /// string.
        /// </summary>
        public string IsIsModifiedBackgroundColorStyle(bool isModified)
        {
            return isModified ? "background-color: #000000;" : "";
        }
        /// <summary>
        /// Never returns empty, because unmodified text still gets the theme success color. This
        /// matches the two-argument overload called with verifiedinsources set to true.
        /// </summary>
        public string IsIsModifiedForegroundColorStyle(bool isModified)
        {
            return isModified ? "color: #000000;" : "color: var(--mud-palette-success);";
        }

        /// <summary>
        /// The verifiedinsources flag only affects unmodified values. (false, true) gives "color:
        /// var(--mud-palette-success);" and (false, false) gives "color: #E12DE1;". A modified
        /// value gets "color: #000000;" in both branches.
        /// </summary>
        public string IsIsModifiedForegroundColorStyle(bool isModified,bool verifiedinsources)
        {
            if(verifiedinsources)
                return isModified ? "color: #000000;" : "color: var(--mud-palette-success);";

            return isModified ? "color: #000000;" : "color: #E12DE1;";
        }

        /// <summary>
        /// A new array is created on every call, so callers may change the returned palette without
        /// affecting later calls. Each case fills all 32 slots, but several palettes hold the same
        /// hex value in more than one slot (Grayscale slots 11 and 22, for example). Different
        /// indices can therefore give equal colors through GetHexColor.
        /// </summary>
        private static string[] GetColors(ColorTone tone)
        {
            var colors = new string[32];

            switch (tone)
            {
                case ColorTone.Light:
                    colors[0] = "#FFF8F0"; colors[1] = "#FFF8E6"; colors[2] = "#FFF8DC"; colors[3] = "#FAF8DC";
                    colors[4] = "#FAF0E6"; colors[5] = "#FDF5E6"; colors[6] = "#F5F5DC"; colors[7] = "#FBF6F3";
                    colors[8] = "#FAEBD7"; colors[9] = "#FFE4C4"; colors[10] = "#FFEBCD"; colors[11] = "#FAF0C5";
                    colors[12] = "#F5DEB3"; colors[13] = "#F5F5F5"; colors[14] = "#F0FFF0"; colors[15] = "#F0E68C";
                    colors[16] = "#E6E6FA"; colors[17] = "#E0FFFF"; colors[18] = "#D3D3D3"; colors[19] = "#C0C0C0";
                    colors[20] = "#B0E0E6"; colors[21] = "#AFEEEE"; colors[22] = "#ADD8E6"; colors[23] = "#87CEFA";
                    colors[24] = "#87CEEB"; colors[25] = "#00CED1"; colors[26] = "#00BFFF"; colors[27] = "#008080";
                    colors[28] = "#48D1CC"; colors[29] = "#40E0D0"; colors[30] = "#00FA9A"; colors[31] = "#7CFC00";
                    break;

                case ColorTone.Grayscale:
                    colors[0] = "#FFFFFF"; colors[1] = "#F0F0F0"; colors[2] = "#D9D9D9"; colors[3] = "#BFBFBF";
                    colors[4] = "#A6A6A6"; colors[5] = "#8C8C8C"; colors[6] = "#737373"; colors[7] = "#595959";
                    colors[8] = "#404040"; colors[9] = "#262626"; colors[10] = "#1C1C1C"; colors[11] = "#000000";
                    colors[12] = "#F2F2F2"; colors[13] = "#E6E6E6"; colors[14] = "#CCCCCC"; colors[15] = "#B3B3B3";
                    colors[16] = "#999999"; colors[17] = "#808080"; colors[18] = "#666666"; colors[19] = "#4D4D4D";
                    colors[20] = "#333333"; colors[21] = "#1A1A1A"; colors[22] = "#000000"; colors[23] = "#F5F5F5";
                    colors[24] = "#F0F0F0"; colors[25] = "#D9D9D9"; colors[26] = "#BFBFBF"; colors[27] = "#A6A6A6";
                    colors[28] = "#8C8C8C"; colors[29] = "#737373"; colors[30] = "#595959"; colors[31] = "#404040";
                    break;

                case ColorTone.Muted:
                    colors[0] = "#F0C8C9"; colors[1] = "#C9B1BB"; colors[2] = "#B1A8B1"; colors[3] = "#8C797E";
                    colors[4] = "#C2B280"; colors[5] = "#C8B4A5"; colors[6] = "#8C837A"; colors[7] = "#B2BEB5";
                    colors[8] = "#8C8C8C"; colors[9] = "#A8A8A8"; colors[10] = "#757575"; colors[11] = "#5F5F5F";
                    colors[12] = "#8C877F"; colors[13] = "#C8B8A9"; colors[14] = "#A87C6E"; colors[15] = "#B27C51";
                    colors[16] = "#A89C94"; colors[17] = "#937C64"; colors[18] = "#C9B180"; colors[19] = "#B1924F";
                    colors[20] = "#8C6A4D"; colors[21] = "#A58C81"; colors[22] = "#C9B1A3"; colors[23] = "#C8B8B7";
                    colors[24] = "#B1A8A8"; colors[25] = "#8C7C7C"; colors[26] = "#8C8C7E"; colors[27] = "#C9C88E";
                    colors[28] = "#B1B191"; colors[29] = "#8C8C6D"; colors[30] = "#C8B4AA"; colors[31] = "#B18C8C";
                    break;


                // This is the only palette whose slots carry a label beside the value.
                case ColorTone.Alternatives:
                    colors[0] = "#AEC6CF"; // Pastel blue
                    colors[1] = "#77DD77"; // Pastel green
                    colors[2] = "#FFD1DC"; // Pastel pink
                    colors[3] = "#FFB347"; // Pastel orange
                    colors[4] = "#FF6961"; // Pastel red
                    colors[5] = "#C23B22"; // Deep red (Korallerød)
                    colors[6] = "#B39EB5"; // Pastel purple
                    colors[7] = "#DEA5A4"; // Ananaspink
                    colors[8] = "#779ECB"; // Light blue
                    colors[9] = "#966FD6"; // Light purple
                    colors[10] = "#FDFD96"; // Pastel yellow
                    colors[11] = "#CB99C9"; // Pastel lavender
                    colors[12] = "#77B5FE"; // Sky blue
                    colors[13] = "#836953"; // Pastel brown
                    colors[14] = "#FFB6C1"; // Blush pink
                    colors[15] = "#99C5C4"; // Mint green
                    colors[16] = "#B19CD9"; // Purple
                    colors[17] = "#FDFD96"; // Yellow
                    colors[18] = "#FFB347"; // Apricot orange
                    colors[19] = "#FFABAB"; // Dark salmon
                    colors[20] = "#8DD8B0"; // Jade green
                    colors[21] = "#FFDAC1"; // Peach
                    colors[22] = "#FF9AA2"; // Salmon
                    colors[23] = "#B8D9E3"; // Mist blue
                    colors[24] = "#9BDEAC"; // Sage green
                    colors[25] = "#FFC8A2"; // Coral
                    colors[26] = "#E1C699"; // Soft beige
                    colors[27] = "#F3EAC2"; // Warm cream
                    colors[28] = "#A1CAF1"; // Baby blue
                    colors[29] = "#FFCCCB"; // Light red
                    colors[30] = "#CFCFC4"; // Stone gray
                    colors[31] = "#C2D4DD"; // Cool silver
                    break;

                case ColorTone.Cool:
                    colors[0] = "#B2EBF2"; colors[1] = "#00BCD4"; colors[2] = "#4DD0E1"; colors[3] = "#1DE9B6";
                    colors[4] = "#64FFDA"; colors[5] = "#26C6DA"; colors[6] = "#80DEEA"; colors[7] = "#FF1493";
                    colors[8] = "#FF69B4"; colors[9] = "#FF69B4"; colors[10] = "#EE82EE"; colors[11] = "#9400D3";
                    colors[12] = "#8B008B"; colors[13] = "#800080"; colors[14] = "#4B0082"; colors[15] = "#20B2AA";
                    colors[16] = "#00BFFF"; colors[17] = "#1E90FF"; colors[18] = "#0000FF"; colors[19] = "#0000CD";
                    colors[20] = "#4169E1"; colors[21] = "#00008B"; colors[22] = "#00FF00"; colors[23] = "#32CD32";
                    colors[24] = "#00FF7F"; colors[25] = "#ADFF2F"; colors[26] = "#9ACD32"; colors[27] = "#FFFF00";
                    colors[28] = "#FFD700"; colors[29] = "#FFA500"; colors[30] = "#FF8C00"; colors[31] = "#FF4500";
                    break;

                case ColorTone.Pastel:
                    colors[0] = "#F6D8CE"; colors[1] = "#FBCEB1"; colors[2] = "#E0BBE4"; colors[3] = "#B5EAD7";
                    colors[4] = "#C7CEEA"; colors[5] = "#F9E79F"; colors[6] = "#D7BDE2"; colors[7] = "#A3E4D7";
                    colors[8] = "#D2B4DE"; colors[9] = "#A9DFBF"; colors[10] = "#FADBD8"; colors[11] = "#AED6F1";
                    colors[12] = "#D5F5E3"; colors[13] = "#FDEBD0"; colors[14] = "#F8C471"; colors[15] = "#F0B27A";
                    colors[16] = "#EC7063"; colors[17] = "#F5B7B1"; colors[18] = "#D7DBDD"; colors[19] = "#7DCEA0";
                    colors[20] = "#85C1E9"; colors[21] = "#F1948A"; colors[22] = "#A3E4D7"; colors[23] = "#FDEBD0";
                    colors[24] = "#BDC3C7"; colors[25] = "#F7DC6F"; colors[26] = "#F0E68C"; colors[27] = "#D2B4DE";
                    colors[28] = "#D7DBDD"; colors[29] = "#7FB3D5"; colors[30] = "#F8C471"; colors[31] = "#BB8FCE";
                    break;

                case ColorTone.Neon:
                    colors[0] = "#FFA07A"; colors[1] = "#FF7F50"; colors[2] = "#FF6347"; colors[3] = "#FF4500";
                    colors[4] = "#FF69B4"; colors[5] = "#FF00FF"; colors[6] = "#FF00BF"; colors[7] = "#FF1493";
                    colors[8] = "#FF69B4"; colors[9] = "#FF00FF"; colors[10] = "#EE82EE"; colors[11] = "#9400D3";
                    colors[12] = "#8B008B"; colors[13] = "#800080"; colors[14] = "#4B0082"; colors[15] = "#00FFFF";
                    colors[16] = "#00BFFF"; colors[17] = "#1E90FF"; colors[18] = "#0000FF"; colors[19] = "#0000CD";
                    colors[20] = "#4169E1"; colors[21] = "#00008B"; colors[22] = "#00FF00"; colors[23] = "#32CD32";
                    colors[24] = "#00FF7F"; colors[25] = "#ADFF2F"; colors[26] = "#9ACD32"; colors[27] = "#FFFF00";
                    colors[28] = "#FFD700"; colors[29] = "#FFA500"; colors[30] = "#FF8C00"; colors[31] = "#FF4500";
                    break;

                case ColorTone.Deep:
                    colors[0] = "#1E8449"; colors[1] = "#17A589"; colors[2] = "#1B4F72"; colors[3] = "#154360";
                    colors[4] = "#212F3D"; colors[5] = "#78281F"; colors[6] = "#641E16"; colors[7] = "#512E5F";
                    colors[8] = "#4A235A"; colors[9] = "#6E2C00"; colors[10] = "#7B241C"; colors[11] = "#922B21";
                    colors[12] = "#641E16"; colors[13] = "#78281F"; colors[14] = "#76448A"; colors[15] = "#6C3483";
                    colors[16] = "#A93226"; colors[17] = "#943126"; colors[18] = "#7D3C98"; colors[19] = "#6C3483";
                    colors[20] = "#1E8449"; colors[21] = "#1E8449"; colors[22] = "#196F3D"; colors[23] = "#117A65";
                    colors[24] = "#0E6655"; colors[25] = "#0B5345"; colors[26] = "#1B4F72"; colors[27] = "#154360";
                    colors[28] = "#7D6608"; colors[29] = "#6E2C00"; colors[30] = "#7B241C"; colors[31] = "#922B21";
                    break;

                // Reached for ColorTone.Warm, which has no case label of its own, and for any
                // integer cast to ColorTone outside the declared members.
                default: // Warm
                    colors[0] = "#FFB6C1"; colors[1] = "#FFC0CB"; colors[2] = "#FF69B4"; colors[3] = "#FF1493";
                    colors[4] = "#FFA07A"; colors[5] = "#FA8072"; colors[6] = "#E9967A"; colors[7] = "#F08080";
                    colors[8] = "#CD5C5C"; colors[9] = "#DC143C"; colors[10] = "#B22222"; colors[11] = "#8B0000";
                    colors[12] = "#FF8C00"; colors[13] = "#FFA500"; colors[14] = "#FFD700"; colors[15] = "#FFFF00";
                    colors[16] = "#9ACD32"; colors[17] = "#32CD32"; colors[18] = "#00FF00"; colors[19] = "#228B22";
                    colors[20] = "#008000"; colors[21] = "#006400"; colors[22] = "#00FFFF"; colors[23] = "#00CED1";
                    colors[24] = "#48D1CC"; colors[25] = "#40E0D0"; colors[26] = "#87CEFA"; colors[27] = "#ADD8E6";
                    colors[28] = "#B0C4DE"; colors[29] = "#778899"; colors[30] = "#696969"; colors[31] = "#A9A9A9";
                    break;
            }

            return colors;
        }

        /// <summary>
        /// The table is shared by all instances, and no shown code changes it after initialization.
        /// Lookups use ordinal comparison that ignores case, so "SFB", "Sfb" and "sfb" find the
        /// same entry. The initializer uses indexer assignments, so a repeated key would replace
        /// the earlier value instead of throwing when the type initializes.
        /// </summary>
        private static readonly System.Collections.Generic.Dictionary<string, string> NamedColors =
        new(System.StringComparer.OrdinalIgnoreCase)
        {
            ["sfb"] = "#D7979F",
            ["bimtypecode"] = "#00A4E4",
            ["forvaltningsklassifikation"] = "#228B22",
            ["bossinf"] = "#117A65",

            ["chartbackground"] = "#F0F8FF",       // AliceBlue
            ["legendbackground"] = "#55c0c8cF",       // Delvist transparent

            ["acquire"] = "#6E6E6E",      // Grå/grafit (værktøj, energi)
            ["nonrecurringcost"] = "#E6B422",      // Gulgrå (manuelt/risici)

            ["manage"] = "#7B1E1E",       // Mørkerød
            ["supply"] = "#C62828",
            ["cleaning"] = "#EF6C00",
            ["maintain"] = "#A0522D",
            ["restore"] = "#E39A7B",
            ["endoflife"] = "#C2185B",

            ["income"] = "#1F5FA8",       // Tilbageløb/income
            ["nonrecurringincome"] = "#5DA5E8",       // Grå/blå
            ["residual"] = "#A9CDEE",       // Slutresidualværdi
            ["netpresentvalue"] = "#000000",       // nettonutidsværdi
            ["netpresentvaluewithoutresidual"] = "#555555",       // nettonutidsværdi
            ["gwpprice"] = "#2E7D32",       // dimmet grøn for totalpris kr./livscyklus

            ["acquiremaintainrestore"] = "#136a7a", // teal  — sammensat resource type
            ["expence"] = "#ff4444",        // rød — omkostning
            ["stage"] = "#444444",        // mørkegrå
            ["module"] = "#999999",        // grå
        };

        /// <summary>
        /// Returns a new array of the same length, with each color at its name's position. An empty
        /// input gives an empty result, and a null array throws on reading Length. A null or
        /// unknown element gets the black fallback.
        /// </summary>
        public string[] GetHexColorForNames(string[] names)
        {
            var hex = new string[names.Length];
            for (int i = 0; i < names.Length; i++)
            {
                hex[i] = GetHexColorForName(names[i]); // case-insensitive
            }
            return hex;
        }

        /// <summary>
        /// The null check comes first because Dictionary.TryGetValue throws ArgumentNullException
        /// for a null key. With the check in place, a null name simply falls through to the miss
        /// branch.
        /// </summary>
        public bool TryGetHexColorForName(string name, out string color)
        {
            if (name != null && NamedColors.TryGetValue(name, out var c))
            {
                color = c;
                return true;
            }
            // The out value is set to black even on a miss, so callers that ignore the return
            // value still get a usable color.
            color = "#000000";
            return false;
        }

        /// <summary>
        /// Hits and misses collapse into one string here: "netpresentvalue" and an unknown name
        /// such as "xyz" both yield "#000000". Use TryGetHexColorForName when the two must be told
        /// apart.
        /// </summary>
        public string GetHexColorForName(string name)
        {
            return TryGetHexColorForName(name, out var c) ? c : "#000000";
        }

        /// <summary>
        /// The enum is nested in the service, so callers refer to it as AppColorService.ColorTone.
        /// Its numeric values follow declaration order (Pastel is 0, Alternatives is 8), and Warm
        /// is handled by the default branch of GetColors.
        /// </summary>
        public enum ColorTone { Pastel, Neon, Deep, Light, Muted, Warm, Cool, Grayscale , Alternatives }
    }
}
