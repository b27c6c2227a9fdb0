/*
 * Declares the request and response records exchanged with a proxy for embeddings, chat and
 * pending questions, and the interfaces for embedding providers, chat providers and saving pending
 * questions. Each provider exposes the model it uses next to its results.
 */
namespace NorriLor.Core;

public static class NorriLorProxyContract
{
    public sealed record EmbedRequest(List<string> Texts);
    public sealed record EmbedResponse(string Model, List<float[]> Vectors);
    public sealed record ChatRequest(List<ChatMessage> Messages);
    public sealed record ChatResponse(string Model, string Content);
    public sealed record PendingRequest(string Question, string Answer, string Asked, string Model, List<string> Sources);
}

public interface IEmbeddingProvider
{
    string Model { get; }
    Task<float[][]> EmbedAsync(IReadOnlyList<string> texts, CancellationToken ct = default);
}

public interface IChatProvider
{
    string Model { get; }
    Task<string> CompleteAsync(IReadOnlyList<ChatMessage> messages, CancellationToken ct = default);
}

public interface IPendingHelpStore
{
    Task SaveAsync(PendingQuestion question, CancellationToken ct = default);
}
