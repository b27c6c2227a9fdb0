/*
 * Describes a searchable collection: its fields, its items, a fingerprint, and activating one item
 * by id.
 */
namespace NorriLor.Core;

public interface ISearchCollection
{
    string Id { get; }
    string Fingerprint { get; }
    IReadOnlyList<SearchFieldSpec> Fields { get; }
    IEnumerable<SearchableItem> GetItems();
    Task ActivateAsync(string itemId);
}
