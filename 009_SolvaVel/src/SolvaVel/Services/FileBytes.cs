namespace SolvaVel.Services;

/// <summary>
/// A file name together with the file's bytes.
/// </summary>
public sealed record FileBytes(string Name, byte[] Data);
