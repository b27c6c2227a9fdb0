namespace NorriLor.Core;

/// <summary>
/// A generated answer and where it came from.
/// </summary>
public sealed record HelpAnswer(
    string Question,
    string AnswerMarkdown,
    IReadOnlyList<HelpTopicRef> Sources,
    string Model,
    bool Saved);

/// <summary>
/// Answers a question from the packaged help with a configured chat model.
/// <para>
/// Generation is explicit and never required: no provider means no answers, and the
/// programme keeps working without AI.
/// </para>
/// <para>
/// The model is given only help sections that search found, and is instructed to say
/// so when those sections do not cover the question. Every source is returned with the
/// answer so the UI can show it, and the answer is handed to the pending store
/// (<see cref="IPendingHelpStore"/>) when one is configured.
/// </para>
/// </summary>
public sealed class HelpAskService
{
    public HelpAskService(
        HelpLibrary library,
        HelpSearchService search,
        IChatProvider? chat = null,
        IPendingHelpStore? pending = null)
    {
        _library = library;
        _search = search;
        _chat = chat;
        _pending = pending;
    }

    /// <summary>
    /// AskAsync throws without a provider, so callers check this first.
    /// </summary>
    public bool CanAsk => _chat is not null;

    public async Task<HelpAnswer> AskAsync(string question, CancellationToken ct = default)
    {
        if (_chat is null)
        {
            throw new InvalidOperationException("Ingen chat-provider konfigureret.");
        }

        // ContextTopics (5) is passed to search as the number of topics wanted.
        var search = await _search.SearchAsync(question, ContextTopics, ct).ConfigureAwait(false);

        var sources = new List<HelpTopicRef>();
        var context = new System.Text.StringBuilder();

        foreach (var hit in search.Hits)
        {
            var section = await _library.GetTopicAsync(hit.Topic.TopicId, ct).ConfigureAwait(false);

            // A hit whose topic cannot be loaded is left out of both the prompt and the sources,
            // so the sources list only what the model was given.
            if (section is null)
            {
                continue;
            }

            sources.Add(hit.Topic);
            context.AppendLine($"[Emne: {hit.Topic.Title} ({hit.Topic.TopicId})]");
            context.AppendLine(section.Markdown);
            context.AppendLine();
        }

        // A library title of "Hjælp" or empty is replaced with a generic word for the programme.
        var system =
            $"Du er hjælpe-assistenten i {_library.Options.Title switch { "Hjælp" or "" => "programmet", var t => t }}.\n" +
            "Du svarer KUN ud fra hjælpeteksterne herunder. Står svaret ikke i dem, så sig det\n" +
            "ærligt (\"Det står ikke i hjælpen endnu\") og gæt ikke. Svar kort, på dansk, i\n" +
            "markdown uden overskrifter. Henvis gerne til emnernes titler, men opfind aldrig\n" +
            "funktioner, knapper eller tal, som teksterne ikke nævner.\n\n" +
            "HJÆLPETEKSTER:\n" + context;

        var answer = await _chat.CompleteAsync(new[]
        {
            ChatMessage.System(system),
            ChatMessage.User(question),
        }, ct).ConfigureAwait(false);

        var saved = false;

        if (_pending is not null)
        {
            try
            {
                await _pending.SaveAsync(new PendingQuestion(
                    question.Trim(),
                    answer.Trim(),
                    DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm'Z'"),
                    _chat.Model,
                    sources.Select(s => s.TopicId).ToList()), ct).ConfigureAwait(false);

                saved = true;
            }
            catch (OperationCanceledException)
            {
                // Cancellation is rethrown so a cancelled call is not reported as answered. Any
                // other store failure only leaves saved false.
                throw;
            }
            catch
            {
                // Collecting the answer must never fail the call itself.
            }
        }

        // The answer is trimmed the same way here as in the stored copy.
        return new HelpAnswer(question, answer.Trim(), sources, _chat.Model, saved);
    }

    private readonly HelpLibrary _library;
    private readonly HelpSearchService _search;
    private readonly IChatProvider? _chat;
    private readonly IPendingHelpStore? _pending;

    private const int ContextTopics = 5;
}
