/*
 * Value record whose six nullable fields give member-wise equality for comparing rows.
 */
namespace LcModel
{
    public record RowComparer(string? Name, string? Material, string? Task, decimal? Unitprice, decimal? Maintenance, decimal? Restore);
}
