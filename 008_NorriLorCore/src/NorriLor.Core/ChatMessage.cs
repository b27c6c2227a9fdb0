namespace NorriLor.Core;

/// <summary>One message of a chat completion request.</summary>
public sealed record ChatMessage(string Role, string Content)
{
    public static ChatMessage System(string content) => new("system", content);

    public static ChatMessage User(string content) => new("user", content);
}

/// <summary>A question asked of the AI and its answer, waiting for the editors.</summary>
public sealed record PendingQuestion(
    string Question,
    string Answer,
    string Asked,
    string Model,
    IReadOnlyList<string> Sources);
