// Stand-in for the Csv package (not served by any registry here): ICsvLine, one parsed line of a CSV
// file whose values are read by header name. Only the member SolvaVel calls.
namespace Csv;

public interface ICsvLine
{
    /// <summary>The value in the column with this header.</summary>
    string this[string name] { get; }
}
