namespace AlvaNor.Services;
/// <summary>
/// Switches the culture of the application.
/// </summary>
public interface ICultureSwitcher
{
    /// <summary>True when switching cultures reloads the app; false when the UI updates in place.</summary>
    bool ReloadsApp { get; }

    /// <summary>
    /// When ReloadsApp is true, in-memory UI state may not outlive this call.
    /// </summary>
    Task SwitchAsync(string cultureName);
}
