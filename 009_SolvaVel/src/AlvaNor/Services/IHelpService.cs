namespace AlvaNor.Services
{
    /// <summary>Help texts by topic, as markdown or HTML, and the popup help of the documentation site.</summary>
    public interface IHelpService
    {
        string this[string topic] { get; }

        string EditPageUrl(string context, string topicKey);

        Task<string> GetHelpHtml(string context, string topicKey);

        Task<string> GetHelpMarkdown(string context, string topicKey);

        Task<string> GetPopUpHelpHtml(HttpClient httpClient, string context, string topic);

        string GetPopUpFriendlyID(HttpClient http, string context, string topic);

        Task<string> SetSelectedPage(HttpClient http, string pagename);
    }
}
