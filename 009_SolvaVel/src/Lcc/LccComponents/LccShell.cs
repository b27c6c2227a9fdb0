using Microsoft.AspNetCore.Components.Sections;

namespace LcComponents
{
    /// <summary>Named section outlets of the shell.</summary>
    public static class LcShell
    {
        /// <summary>
        /// Static, so every reference to BottomRow gets this one outlet instance.
        /// </summary>
        public static readonly SectionOutlet BottomRow = new();
    }
}
