namespace LcInterfaces
{
    /// <summary>
    /// Outcome of a file pick or save dialog.
    /// </summary>
    public class FileDialogResult
    {
        public bool Success { get; set; }
        public string? FilePath { get; set; }
        public string? FileName { get; set; }
    }

    /// <summary>
    /// A named group of file extensions (".png", ".svg") offered by a file dialog.
    /// </summary>
    public class FileDialogFilter
    {
        public string DisplayName { get; set; } = string.Empty;
        public string[] Extensions { get; set; } = System.Array.Empty<string>();
    }
}
