namespace LcComponents
{
    /// <summary>
    /// What pages ask of the application shell (MainLayout, cascaded as "MainLayout"):
    /// a busy overlay while long work runs, and a refresh of the shell.
    /// </summary>
    public interface IShellControl
    {
        void ShowBuzyOverlay(string overlayText);

        void HideBuzyOverlay();

        void UpdateState();
    }
}
