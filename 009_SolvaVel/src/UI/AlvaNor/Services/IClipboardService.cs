/*
 * Declares clipboard access where writing is synchronous and reading is asynchronous, possibly
 * yielding null.
 */
namespace AlvaNor.Services;
/// <summary>Platform clipboard access.</summary>
public interface IClipboardService
{
    void WriteTextToClipboard(string text);
    Task<string?> ReadTextFromClipboard();
}
