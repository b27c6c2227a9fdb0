using LcInterfaces;
using SolvaVel.Resources.ResourceFiles;
using Markdig;
using Microsoft.Extensions.Localization;
using System.Collections.Concurrent;
using System.Net.Http;
using System.Xml.Linq;

namespace AlvaNor.Services
{
    // this class finds help in documents named Help/symlinkda/<context>.md
    // documents and topics are cached
    public class HelpService : IHelpService
    {
        private const string HelpBaseUrl = "https://docs.example/help/40/da/";
        // the edit link must point at the same content the help comes from, so it also
        // names the popUp.md document rather than aiming at a specific page.
        private const string EditHelpBaseUrl = "https://repo.example/docs/tree/main/docs/help/40/da/";

        private readonly IStringLocalizer<TooltipResources> _localizer;
        private readonly IAppResourceService _resourceService;

        /// <summary>
        /// These caches are static, so every instance shares them for the process lifetime, and
        /// nothing here ever removes an entry. FriendlyIDs, by contrast, belongs to each instance.
        /// </summary>
        static XDocument? popUpDoc;
        static ConcurrentDictionary<string, string> HelpDocs = [];
        static ConcurrentDictionary<string, string> HelpTopics = [];
        List<string> FriendlyIDs = [];

        public HelpService(IStringLocalizer<TooltipResources> localizer, IAppResourceService resourceService)
        {
            _localizer = localizer;
            _resourceService = resourceService;
        }

        // localized tooltip text for the topic
        public string this[string topic] =>
            string.IsNullOrEmpty(topic) ? string.Empty : _localizer[topic];

        // create an url to the edit page for the given context and topic
        public string EditPageUrl(string context, string topicKey) =>
            EditHelpBaseUrl + "popup.md" + '#' + topicKey.ToLower();

        /// <summary>
        /// Markdig converts whatever GetHelpMarkdown returns, including the "no help found"
        /// fallback.
        /// </summary>
        public async Task<string> GetHelpHtml(string context, string topicKey)
        {
            var markdown = await GetHelpMarkdown(context, topicKey);
            var html = Markdown.ToHtml(markdown);
            return html;
        }

        public async Task<string> GetHelpMarkdown(string context, string topicKey)
        {
            // /Help/context.md
            string docKey = MakeDocumentKey(context);

            // Help/context.md#topic in hexColor (topics are hex numbers e.g. {#8fb3bb})
            topicKey = "{#" + topicKey.ToLower() + "}";

            // A missing document is not cached, so it is read again on every call. Other read
            // exceptions propagate. Two concurrent first reads may both load; TryAdd keeps the
            // first.
            if (!HelpDocs.ContainsKey(docKey))
            {
                try
                {
                    string markdownText = await _resourceService.ReadResourceTextAsync(docKey);
                    HelpDocs.TryAdd(docKey, markdownText);
                }
                catch (FileNotFoundException)
                {
                }
            }

            // even if the document was found, we need to split it into topics and cache them separately
            if (HelpDocs.ContainsKey(docKey))
            {
                // Topics are cached by the topic tag alone, not per document, so a tag found first
                // in one document is returned for every context.
                if (!HelpTopics.ContainsKey(topicKey))
                {
                    // split the document into topics and find the one we need
                    var topicString = HelpDocs[docKey].Split("## ").Where(t => t.Contains(topicKey)).FirstOrDefault();
                    // Splitting on "## " removes the marker, so it is added back. For example, "##
                    // Title {#8fb3bb}\ntext" becomes the chunk "Title {#8fb3bb}\ntext". The first
                    // chunk containing the tag wins, even if the tag sits in body text.
                    if (!string.IsNullOrEmpty(topicString))
                    {
                        HelpTopics.TryAdd(topicKey, "## " + topicString);
                    }
                }

                // we should habe bundled help topics now, so we can return the requested one
                if (HelpTopics.ContainsKey(topicKey))
                    return HelpTopics[topicKey];
            }

            // if we get here, return the fallback text
            return "no help found";
        }

        // we imagine the following structure for the help key:
        // Help/symlinkda/context.md
        private string MakeDocumentKey(string context)
        {
            // For example, "project/alt" maps to "Help/symlinkda/project-alt.md", and an empty
            // context maps to "Help/symlinkda/shared.md".
            string res = "Help/symlinkda/" + MakeContextKey(context).ToLower() + ".md";
            return res;
        }

        // md files are named like form names, e.g: "alternatives", "drfbcalculation", "project"
        // we try to match the help text to this context
        private string MakeContextKey(string context)
        {
            if (!string.IsNullOrEmpty(context))
                return context.Replace("/", "-");
            return "shared";
        }

        public async Task<string> GetPopUpHelpHtml(HttpClient httpClient, string context, string topic)
        {
            // The page is fetched once per process. A failed fetch leaves popUpDoc null, so the
            // next call tries again.
            if (popUpDoc is null)
            {
                try
                {
                    string? url = HelpBaseUrl + "popup";
                    var response = await httpClient.GetAsync(url);
                    if (response.IsSuccessStatusCode)
                    {
                        // A page that is not well-formed XML once wrapped throws during parsing
                        // and is reported by the catch below.
                        var html = await response.Content.ReadAsStringAsync();

                        // wrap the page in a <root> element so that all data are sub-elements
                        popUpDoc = XDocument.Parse("<root>" + html + "</root>");
                        url = null; // release memory
                    }
                    else
                    {
                        return $"Error fetching HTML page from {url}: {response.StatusCode}";
                    }
                }
                catch (Exception ex)
                {
                    return $"Not able to connect to online help";
                }
            }

            if (popUpDoc is null)
                return "no help found";

            // Get data from the specified post
            XElement? _xPost = popUpDoc.Root.Descendants()
                .Where(e => e.Attribute("id")?.Value == topic.ToLower())
                .FirstOrDefault();

            // Get the sibling element after the post element
            XElement? _xend = _xPost?.ElementsAfterSelf().FirstOrDefault();

            // Concatenate data
            string output = _xPost?.ToString() + _xend?.ToString();

            // The output is the element whose id equals the lowercased topic, followed by its next
            // sibling.
            return string.IsNullOrEmpty(output) ? $"{topic} not found" : output;
        }

        // returns the friendly ID for the given topic and context
        // if the ID is not found, it adds it to the list and returns the new ID
        // this is done to avoid making the actual ID longer than necessary
        public string GetPopUpFriendlyID(HttpClient http, string context, string topic)
        {
            // The parts are joined without a separator, so "ab"+"c" and "a"+"bc" share one ID.
            var fixedID = context + topic;

            // IDs are 1-based positions in the list and stay stable for this instance: a first new
            // key gets "1", a second gets "2", and the first again gets "1".
            for (int i = 0; i < FriendlyIDs.Count; i++)
            {
                if (FriendlyIDs[i] == fixedID)
                {
                    return (i + 1).ToString();
                }
            }

            FriendlyIDs.Add(fixedID);
            return FriendlyIDs.Count.ToString();
        }

        public Task<string> SetSelectedPage(HttpClient http, string pagename)
        {
            // this method is not used in the current implementation, but is required by the IHelpService interface
            throw new NotSupportedException();
        }
    }
}
