/*
 * Holds two built-in MudBlazor themes as shared static instances, lists them in display order, and
 * looks them up by name. Klassisk sets a small palette, drawer widths and Roboto headings, while
 * Moderne sets a fuller palette, a radius, an app bar height, wider typography and shadows built
 * by FlatShadows. Static fields are initialized in textual order, so All must stay below Moderne
 * and Klassisk; moved above them, it would capture null themes. Default and Find both read All, so
 * the first entry is the default and only listed themes can be found. Each theme is one object
 * shared by every caller, so a change made to it is seen everywhere.
 */
using MudBlazor;
using MudBlazor.Utilities;
using System.Collections.Generic;

namespace AlvaNor.Services {
    /// <summary>Built-in application themes. Themes differ in palette, layout and typography.</summary>
    public static class AppThemes {
        /// <summary>
        /// Name keys paired with the themes in All and matched by Find. Changing a value means any
        /// caller still passing the old string to Find gets null.
        /// </summary>
        public const string ModerneName = "Moderne";
        /// <summary>
        /// Same role as ModerneName, for the Klassisk entry in All.
        /// </summary>
        public const string KlassiskName = "Klassisk";

        /// <summary>The original #687E96 theme (palette, drawer widths and a Roboto typography block).
        /// Shadows keep their Material defaults here.</summary>
        public static readonly MudTheme Klassisk = new() {
            PaletteLight = new PaletteLight {
                Primary = (MudColor)"#687E96",
                Secondary = Colors.DeepOrange.Darken2,
                Tertiary = Colors.Gray.Lighten4,
                AppbarBackground = Colors.Shades.White,
                AppbarText = Colors.Shades.Black,
                Surface = Colors.Gray.Lighten5,
                Background = Colors.Gray.Lighten3,
                ActionDefault = Colors.Blue.Darken3,
                TextPrimary = Colors.Shades.Black,
                TextSecondary = Colors.Shades.Black,
                Success = Colors.Green.Darken2,
                InfoDarken = Colors.Purple.Darken1,
            },
            PaletteDark = new PaletteDark {
                Primary = (MudColor)"#444444",
                Secondary = Colors.DeepOrange.Darken2,
                Tertiary = Colors.Gray.Lighten2,
                AppbarBackground = Colors.Shades.Black,
                Background = Colors.Gray.Darken4,
                TextPrimary = Colors.Shades.White,
                TextSecondary = Colors.Shades.White,
                Surface = Colors.Gray.Darken3,
                ActionDefault = Colors.Blue.Lighten4,
                Success = Colors.Green.Default,
                InfoDarken = Colors.Purple.Default,
                TextDisabled = Colors.Gray.Default,
                ActionDisabled = Colors.Gray.Default,
            },
            LayoutProperties = new LayoutProperties {
                DrawerWidthLeft = "230px",
                DrawerWidthRight = "700px",
            },
            Typography = new Typography {
                Default = new DefaultTypography { FontFamily = ["Roboto", "Helvetica", "Arial", "sans-serif"] },
                H1 = new H1Typography {
                    FontFamily = ["Roboto", "Helvetica", "Arial", "sans-serif"],
                    FontSize = "2.5rem",
                    FontWeight = "500",
                    LineHeight = "1.2",
                    LetterSpacing = ".0075em",
                },
                H2 = new H2Typography {
                    FontFamily = ["Roboto", "Helvetica", "Arial", "sans-serif"],
                    FontSize = "1.5rem",
                    FontWeight = "500",
                    LineHeight = "1.2",
                    LetterSpacing = ".0075em",
                },
                H3 = new H3Typography {
                    FontFamily = ["Roboto", "Helvetica", "Arial", "sans-serif"],
                    FontSize = "1.25rem",
                    FontWeight = "500",
                    LineHeight = "1.2",
                    LetterSpacing = ".0075em",
                },
                H4 = new H4Typography {
                    FontFamily = ["Roboto", "Helvetica", "Arial", "sans-serif"],
                    FontSize = "1.0rem",
                    FontWeight = "900",
                    LineHeight = "1.2",
                    LetterSpacing = ".0075em",
                },
            },
        };

        /// <summary>"Moderne" — restrained neutral palette with an 8px default radius, hairline lines and
        /// flat shadows for the low elevations.</summary>
        public static readonly MudTheme Moderne = new() {
            PaletteLight = new PaletteLight {
                Primary = (MudColor)"#687E96",
                PrimaryContrastText = "#FFFFFF",
                PrimaryDarken = "#536779",
                PrimaryLighten = "#8A9DB2",
                Secondary = Colors.DeepOrange.Darken2,
                Tertiary = "#5C6B8A",
                Info = "#1C7ED6",
                Success = "#2F9E44",
                Warning = "#E8590C",
                Error = "#E03131",

                Background = "#F7F7F9",
                BackgroundGray = "#F1F1F4",
                Surface = "#FFFFFF",
                AppbarBackground = "#FFFFFF",
                AppbarText = "#18181B",
                DrawerBackground = "#FAFAFB",
                DrawerText = "#3F3F46",
                DrawerIcon = "#71717A",

                TextPrimary = "#18181B",
                TextSecondary = "#71717A",
                TextDisabled = "#A1A1AA",

                ActionDefault = "#71717A",
                LinesDefault = "#E4E4E7",
                LinesInputs = "#D4D4D8",
                TableLines = "#ECECEF",
                TableStriped = "#FAFAFB",
                TableHover = "#F4F4F5",
                Divider = "#E4E4E7",
                DividerLight = "#F0F0F2",
            },
            PaletteDark = new PaletteDark {
                Primary = (MudColor)"#687E96",
                PrimaryContrastText = "#FFFFFF",
                PrimaryDarken = "#536779",
                PrimaryLighten = "#8A9DB2",
                Secondary = Colors.DeepOrange.Lighten1,
                Tertiary = "#9AA5BD",
                Info = "#4DABF7",
                Success = "#51CF66",
                Warning = "#FF922B",
                Error = "#FF6B6B",

                Background = "#0F0F11",
                BackgroundGray = "#131316",
                Surface = "#18181B",
                AppbarBackground = "#18181B",
                AppbarText = "#E4E4E7",
                DrawerBackground = "#131316",
                DrawerText = "#D4D4D8",
                DrawerIcon = "#A1A1AA",

                TextPrimary = "#E4E4E7",
                TextSecondary = "#A1A1AA",
                TextDisabled = "#52525B",

                ActionDefault = "#A1A1AA",
                LinesDefault = "#27272A",
                LinesInputs = "#3F3F46",
                TableLines = "#27272A",
                TableStriped = "#161619",
                TableHover = "#1F1F23",
                Divider = "#27272A",
                DividerLight = "#1F1F23",
            },
            LayoutProperties = new LayoutProperties {
                DefaultBorderRadius = "8px",
                AppbarHeight = "52px",
                DrawerWidthLeft = "230px",
                DrawerWidthRight = "700px",
            },
            Typography = new Typography {
                Default = new DefaultTypography {
                    FontFamily = ["Inter", "system-ui", "Segoe UI", "Helvetica", "Arial", "sans-serif"],
                    FontSize = "0.875rem",
                    LineHeight = "1.45",
                },
                H1 = new H1Typography { FontSize = "2.5rem", FontWeight = "600", LineHeight = "1.2", LetterSpacing = "-0.01em" },
                H2 = new H2Typography { FontSize = "1.5rem", FontWeight = "600", LineHeight = "1.2", LetterSpacing = "-0.01em" },
                H3 = new H3Typography { FontSize = "1.25rem", FontWeight = "600", LineHeight = "1.2", LetterSpacing = "-0.01em" },
                H4 = new H4Typography { FontSize = "1.0rem", FontWeight = "600", LineHeight = "1.2", LetterSpacing = "0" },
                H5 = new H5Typography { FontSize = "1.125rem", FontWeight = "600", LetterSpacing = "-0.01em" },
                H6 = new H6Typography { FontSize = "1rem", FontWeight = "600", LetterSpacing = "0" },
                Body1 = new Body1Typography { FontSize = "0.875rem", LineHeight = "1.45", LetterSpacing = "0" },
                Body2 = new Body2Typography { FontSize = "0.8125rem", LineHeight = "1.45", LetterSpacing = "0" },
                Subtitle1 = new Subtitle1Typography { FontSize = "0.875rem", FontWeight = "400", LetterSpacing = "0" },
                Subtitle2 = new Subtitle2Typography { FontSize = "0.8125rem", FontWeight = "600", LetterSpacing = "0" },
                Button = new ButtonTypography { FontSize = "0.8125rem", FontWeight = "500", LetterSpacing = "0", TextTransform = "none" },
                Caption = new CaptionTypography { FontSize = "0.75rem", LetterSpacing = "0" },
            },
            Shadows = FlatShadows(),
        };

        /// <summary>Shadows for Moderne: elevations 1–4 become `none`, higher elevations keep their defaults.</summary>
        private static Shadow FlatShadows() {
            // Starts from a default Shadow, so every elevation not overwritten below keeps the
            // library's own value.
            var s = new Shadow();
            // Index 0 is skipped and left at its default, and the length check keeps a shorter
            // array from overflowing. For example, a 3-entry array gets only indices 1 and 2
            // changed, while a 26-entry array gets indices 1 to 4 changed and keeps 0 and 5 to 25.
            for (int i = 1; i <= 4 && i < s.Elevation.Length; i++) {
                // The CSS keyword none removes the shadow entirely at these low elevations, which
                // gives the flat look.
                s.Elevation[i] = "none";
            }
            // A new Shadow is built on each call, but Moderne calls this only once during its own
            // static initialization.
            return s;
        }

        /// <summary>The theme a fresh profile starts with (the first built-in theme).</summary>
        public static (string Name, MudTheme Theme) Default => All[0];

        /// <summary>Built-in themes in display order (Moderne first = default).</summary>
        public static readonly IReadOnlyList<(string Name, MudTheme Theme)> All = [
            (ModerneName, Moderne),
            (KlassiskName, Klassisk),
        ];

        /// <summary>Case sensitive lookup; null for a blank name or when no built-in theme carries that name.</summary>
        public static (string Name, MudTheme Theme)? Find(string? name) {
            // Null, empty and whitespace-only names all return null here before any comparison is
            // made, so a name such as three spaces never reaches the loop.
            if (string.IsNullOrWhiteSpace(name)) {
                // Null here means no match rather than an error, so callers must check HasValue or
                // fall back to Default themselves.
                return null;
            }
            // The lookup is a linear scan in display order over the two entries, and if two
            // entries ever shared a name, the first one would win.
            foreach (var t in All) {
                // String == is an ordinal comparison, so it is case and culture sensitive.
                // "Moderne" matches, but "moderne" or " Moderne" with a leading space does not.
                if (t.Name == name) {
                    // Returns the tuple from All itself, so Name is the stored constant and Theme
                    // is the same shared instance that Default hands out.
                    return t;
                }
            }
            // Reached for any non-blank name that matches no built-in entry, for example a name
            // that has since been renamed or removed.
            return null;
        }
    }
}
