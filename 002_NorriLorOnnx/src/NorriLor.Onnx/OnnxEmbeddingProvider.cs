using System.Collections.Concurrent;
using System.Linq;
using Microsoft.ML.OnnxRuntime;
using Microsoft.ML.OnnxRuntime.Tensors;
using Microsoft.ML.Tokenizers;
using NorriLor.Core;

namespace NorriLor.Onnx;

/// <summary>Role prefix the model was trained with ("query: "/"passage: "). Only the e5 model uses it;
/// the MiniLM model needs none.</summary>
public enum EmbeddingPrefix { Query, Passage }

/// <summary>
/// Local int8 ONNX embeddings (MiniLM WordPiece or multilingual e5 SentencePiece) with mean pooling,
/// fully in-process via Microsoft.ML.OnnxRuntime + Microsoft.ML.Tokenizers.
/// </summary>
public sealed class OnnxEmbeddingProvider : IEmbeddingProvider
{
    public const string ModelFileName = "model_int8.onnx";
    public const string TokenizerFileName = "sentencepiece.bpe.model";
    public const string WordPieceVocabFileName = "vocab.txt";
    private const int MaxTokens = 512;             // model max; longer queries are truncated
    private const long BosId = 0;                  // <s>
    private const long EosId = 2;                  // </s>
    private const long UnkId = 3;                  // fairseq <unk>
    private const int FairseqOffset = 1;           // spm id -> fairseq id

    // ONNX session + tokenizer per model dir, shared across OnnxEmbeddingProvider instances. Building an
    // InferenceSession is expensive (loading + optimizing the ONNX graph).
    // ConcurrentDictionary + Lazy keeps it thread-safe and builds each engine at most once per process.
    private static readonly ConcurrentDictionary<string, Lazy<Engine>> SharedEngines = new();

    // Shared ONNX models live in ONE place: %LOCALAPPDATA%\buildhelp\models\<model-name>.
    // Two embedding models are supported, each with its own subfolder:
    //   minilm-l6-danish        (Danish-tuned, the default)
    //   multilingual-e5-small   (multilingual)
    public const string DanishModelName = "minilm-l6-danish";
    public const string MultilingualModelName = "multilingual-e5-small";
    // A downloaded model carries a marker file with its exact embedding version, so Model reflects what
    // was actually downloaded. Absent → derived from the folder name.
    public const string ModelIdFileName = "model.id";

    /// <summary>The shared model root: %LOCALAPPDATA%\buildhelp\models.</summary>
    public static string ModelsRoot =>
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "norrilor", "models");

    /// <summary>The folder of a given model (under <see cref="ModelsRoot"/>).</summary>
    public static string DirFor(string modelName) => Path.Combine(ModelsRoot, modelName);

    /// <summary>The default model the system uses = the Danish-tuned MiniLM.</summary>
    public static string DefaultModelDir => DirFor(DanishModelName);

    /// <summary>True when the folder holds a usable local ONNX model (model + tokenizer (vocab.txt or sentencepiece.bpe.model)).</summary>
    public static bool ModelFilesExist(string modelDir) => File.Exists(Path.Combine(modelDir, ModelFileName))
        && (File.Exists(Path.Combine(modelDir, TokenizerFileName)) || File.Exists(Path.Combine(modelDir, WordPieceVocabFileName)));

    /// <summary>The tokenizer/pipeline family a model folder uses, decided by its tokenizer file:
    /// sentencepiece.bpe.model → SentencePiece (e5), otherwise WordPiece (MiniLM).</summary>
    private static ModelFamily FamilyOf(string modelDir) =>
        File.Exists(Path.Combine(modelDir, TokenizerFileName)) ? ModelFamily.E5SentencePiece : ModelFamily.BertWordPiece;

    public OnnxEmbeddingProvider(string modelDir, EmbeddingPrefix prefix)
    {
        _modelDir = modelDir;
        _family = FamilyOf(modelDir);
        // e5 uses "query: "/"passage: "; MiniLM uses none.
        _prefix = _family == ModelFamily.E5SentencePiece ? (prefix == EmbeddingPrefix.Query ? "query: " : "passage: ") : "";
        var dir = Path.GetFullPath(modelDir);
        // Keying on the full path lets relative and absolute spellings of one folder share an
        // engine. GetOrAdd may build spare Lazy wrappers in a race, but only the stored one is
        // ever evaluated. A failed load is cached by the Lazy and rethrown on every later use for
        // that folder.
        _engine = SharedEngines.GetOrAdd(dir, d => new Lazy<Engine>(() => LoadEngine(d), LazyThreadSafetyMode.ExecutionAndPublication));
    }

    // Built once per model dir, process-wide: the InferenceSession plus its tokenizer.
    private readonly Lazy<Engine> _engine;

    private static Engine LoadEngine(string dir)
    {
        var session = new InferenceSession(Path.Combine(dir, ModelFileName));
        if (FamilyOf(dir) == ModelFamily.E5SentencePiece)
        {
            using var modelStream = File.OpenRead(Path.Combine(dir, TokenizerFileName));
            var sp = SentencePieceTokenizer.Create(modelStream, false, false);
            return new Engine(ModelFamily.E5SentencePiece, sp, null, session);
        }
        // MiniLM = BERT WordPiece: vocab.txt is the tokenizer, with basic tokenization on.
        var opts = new BertOptions { LowerCaseBeforeTokenization = false, ApplyBasicTokenization = true, RemoveNonSpacingMarks = false };
        var wp = BertTokenizer.Create(Path.Combine(dir, WordPieceVocabFileName), opts);
        return new Engine(ModelFamily.BertWordPiece, null, wp, session);
    }

    private readonly string _modelDir;
    private readonly string _prefix;
    private readonly ModelFamily _family;
    // The exact model version: the fixed e5 name for SentencePiece models, else the model.id marker
    // (or the folder name) with "-int8".
    public string Model => _family == ModelFamily.BertWordPiece
        ? (ReadModelId(_modelDir) ?? Path.GetFileName(Path.GetFullPath(_modelDir))).ToLowerInvariant() + "-int8"
        : MultilingualModelName + "-int8";

    private static string? ReadModelId(string modelDir)
    {
        // A missing, blank or unreadable marker returns null, which makes Model fall back to the
        // folder name.
        try { var p = Path.Combine(modelDir, ModelIdFileName); if (!File.Exists(p)) return null; var s = File.ReadAllText(p).Trim(); return s.Length == 0 ? null : s; }
        catch { return null; }
    }

    public Task<float[][]> EmbedAsync(IReadOnlyList<string> texts, CancellationToken ct = default) =>
        Task.Run(() =>
        {
            var result = new float[texts.Count][];
            // Cancellation is checked only between texts; a running session call is not
            // interrupted. An empty list gives an empty array.
            for (int i = 0; i < texts.Count; i++) { ct.ThrowIfCancellationRequested(); result[i] = Embed(texts[i]); }
            return result;
        }, ct);

    private float[] Embed(string text)
    {
        // The first access loads the model, so missing or broken files throw here rather than in
        // the constructor.
        var engine = _engine.Value;
        var session = engine.Session;
        var ids = BuildInputIds(engine, _prefix + text);
        int len = ids.Length;

        var inputIds = new DenseTensor<long>(ids, [1, len]);
        var attMask = new DenseTensor<long>(Enumerable.Repeat(1L, len).ToArray(), [1, len]);

        var inputs = new List<NamedOnnxValue>
        {
            NamedOnnxValue.CreateFromTensor("input_ids", inputIds),
            NamedOnnxValue.CreateFromTensor("attention_mask", attMask),
        };
        // BERT needs token_type_ids = all zeros (RoBERTa/e5 take only input_ids + mask — don't send it there).
        if (session.InputMetadata.ContainsKey("token_type_ids"))
            inputs.Add(NamedOnnxValue.CreateFromTensor("token_type_ids", new DenseTensor<long>(new long[len], [1, len])));

        using var results = session.Run(inputs);
        // The first output must be the last hidden state shaped [1, len, hidden]. Pooling indexes
        // it on that basis.
        var last = results.First().AsTensor<float>(); // [1, len, hidden]
        int hidden = last.Dimensions[2];

        // Mean pooling over real tokens (masked; all count)
        var vec = new float[hidden];
        for (int t = 0; t < len; t++)
            for (int d = 0; d < hidden; d++)
                vec[d] += last[0, t, d];
        // Every token, including the special tokens, has mask 1 and counts equally. With len 4,
        // each dimension is its sum over four tokens divided by 4.
        for (int d = 0; d < hidden; d++) vec[d] /= len;

        return VectorMath.Normalize(vec);
    }

    // Test seam (InternalsVisibleTo the unit tests): the exact input-token ids this provider would feed the
    // model for a given text after its prefix -- so tests can assert the sentence is actually encoded within
    // MaxTokens rather than crashing on a too-long input.
    internal int[] DebugTokenIds(string text)
        => Array.ConvertAll(BuildInputIds(_engine.Value, _prefix + text), id => (int)id);

    /// <summary>First 512 tokens (truncate), <s>..</s>, contiguous fairseq ids (spm+1, 0-as-input→3).</summary>
    private static long[] BuildInputIds(Engine engine, string text)
        => engine.Family == ModelFamily.BertWordPiece
            ? WordPieceIds(engine.WordPiece!, text)
            : SentencePieceIds(engine.SentencePiece!, text);

    // e5: SentencePiece BPE (metaspace), fairseq id offset by 1.
    private static long[] SentencePieceIds(SentencePieceTokenizer tokenizer, string text)
    {
        var ids = tokenizer.EncodeToIds(text, considerPreTokenization: true, considerNormalization: true);
        // Two slots are kept for <s> and </s>, so 600 pieces give take = 510 and a 512-id input.
        // Even empty text yields two ids, so len is never zero here.
        int take = Math.Min(ids.Count, MaxTokens - 2);
        var result = new long[take + 2];
        result[0] = BosId;
        for (int i = 0; i < take; i++)
        {
            int raw = ids[i];
            // SentencePiece id 0 becomes fairseq <unk> (3); every other id shifts up by one, so
            // spm 5 becomes 6. Without the shift every token would index the wrong embedding row.
            result[i + 1] = raw == 0 ? UnkId : raw + FairseqOffset;
        }
        result[take + 1] = EosId;
        return result;
    }

    // MiniLM: BERT WordPiece on the normalized text (see Normalize), encoded with the model's
    // own vocab.txt. Truncates to MaxTokens including [CLS]/[SEP].
    private static long[] WordPieceIds(BertTokenizer tokenizer, string text)
    {
        var ids = tokenizer.EncodeToIds(Normalize(text), MaxTokens, addSpecialTokens: true, out _, out _, considerNormalization: true, considerPreTokenization: true);
        var result = new long[ids.Count];
        for (int i = 0; i < ids.Count; i++) result[i] = ids[i];
        return result;
    }

    /// <summary>NFKC + ToLowerInvariant, keeps only ASCII characters from space upward plus æ/ø/å,
    /// and collapses runs of spaces.</summary>
    internal static string Normalize(string text)
    {
        // Lowercasing comes before the filter so Å, Æ and Ø survive as å, æ and ø.
        var normalized = text.Normalize(System.Text.NormalizationForm.FormKC).ToLowerInvariant();
        var sb = new System.Text.StringBuilder(normalized.Length);
        bool lastWhitespace = false;
        foreach (char c in normalized)
        {
            // && binds tighter than ||, so this is the 0x20–0x7F range or one of å, æ, ø. Tabs and
            // newlines are dropped rather than turned into spaces, so "a\nb" becomes "ab", and
            // letters such as é are removed.
            if (c >= 0x20 && c <= 0x7F || c == (char)0xE5 || c == (char)0xE6 || c == (char)0xF8)
            {
                // Only plain spaces collapse, so "a   b" becomes "a b". A single leading or
                // trailing space is kept.
                if (c == ' ') { if (lastWhitespace) continue; lastWhitespace = true; }
                else lastWhitespace = false;
                sb.Append(c);
            }
        }
        return sb.ToString();
    }

    // The immutable, shared bundle: one per model dir. `Family` is on a Engine so BuildInputIds
    // knows which pipeline to use; `Session` is an `InferenceSession` (thread-safe for concurrent
    // Run calls -- WHY it can be shared at all) loaded once.
    private sealed record Engine(ModelFamily Family, SentencePieceTokenizer? SentencePiece, BertTokenizer? WordPiece, InferenceSession Session);

    private enum ModelFamily { E5SentencePiece, BertWordPiece }
}
