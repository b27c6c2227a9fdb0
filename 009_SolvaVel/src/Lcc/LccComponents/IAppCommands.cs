namespace LcComponents
{
    /// <summary>The file commands of the app menu and hotkeys; each host (browser, desktop) implements them.</summary>
    public interface IAppCommands
    {
        bool CanOpenNewInstance { get; }

        void NewAppInstance();

        Task OpenProjectAsync();

        Task SaveProjectAsync();

        Task SaveProjectAsAsync();
    }
}
