/*
 * Compares an imported library node tree with a user library already in a project, and either
 * reports the differences or merges the import into the existing library. Partition decides which
 * project library the import matches: first by overlapping GUIDs, then by library name. Pair
 * matches rows by GUID first and then by text key. CarryIdentities, Compare and Merge all build on
 * Pair, and ChangedFields decides whether a matched pair counts as updated or unchanged. Compare
 * leaves the old tree alone, while Merge moves new rows into the old library.
 */
namespace LcServices.UserLibraries;

using LcModel;

/// <summary>
/// Compares an imported user library with the project's own: pairs rows by identity or text key,
/// classifies the libraries, carries identities, summarises a Replace or applies a Merge.
/// </summary>
public static class UserLibraryDiff
{
	/// <summary>A library and all its flats that carry an identity.</summary>
	private static IEnumerable<LcNode> Identified(LcNode library)
	{
		var children = library.Flats;
		
		// When Flats is null only the library itself is considered; nodes with an empty GUID are
		// always dropped.
		return (children is null ? new[] { library } : [library, .. children]) //
			.Where(n => n.UUID != Guid.Empty);
	}

	/// <summary>Classifies the project's libraries that share an identity with the import.</summary>
	public static GuidPartition Partition(LcProject project, LcNode imported)
	{
		// Every non-empty GUID in the import, including the library's own.
		var importedIds = Identified(imported).Select(n => n.UUID).ToHashSet();
		LcNode? system = null;
		var users = new List<LcNode>();
		
		foreach (var child in project.CostDataBreakdowns?.Children ?? [])
		{
			var same = child.UUID != Guid.Empty && child.UUID == imported.UUID;
			
			// A project library is kept only if it has the import's own GUID or shares any GUID
			// with the import.
			if (!same && !Identified(child).Any(n => importedIds.Contains(n.UUID)))
			{
				continue; //no identity overlap with the import
			}
			
			if (UserLibraryRules.IsSystemLibrary(child))
			{
				// Only the first overlapping system library is kept; later ones are ignored.
				system ??= child;
			}
			else if (UserLibraryRules.IsUserLibrary(child))
			{
				if (same)
				{
					// The library holding the imported GUID is put first so the switch below can
					// test users[0].
					users.Insert(0, child);
				}
				else
				{
					users.Add(child);
				}
			}
		}
		
		// An overlap with a system library outranks every user-library match.
		if (system is not null)
		{
			return new GuidPartition(system, null, [], null);
		}
		
		// With no GUID overlap, the fallback is a same-name user library. With exactly one user
		// match, that library is returned. With several, the first is returned only if it holds
		// the imported GUID; otherwise the whole list is returned.
		return users.Count switch
		{
			0 => new GuidPartition(null, null, [], SameName(project, imported)),
			1 => new GuidPartition(null, users[0], [], null),
			_ => users[0].UUID == imported.UUID //a duplicate holds the imported GUID, still findable
				? new GuidPartition(null, users[0], [], null)
				: new GuidPartition(null, null, users, null),
		};
	}

	/// <summary>
	/// A blank import name matches nothing; otherwise the first user library whose trimmed name
	/// matches in the current culture, ignoring case, is returned.
	/// </summary>
	private static LcNode? SameName(LcProject project, LcNode imported) =>
		string.IsNullOrWhiteSpace(imported.Name)
			? null
			: (project.CostDataBreakdowns?.Children ?? []).FirstOrDefault(l =>
				UserLibraryRules.IsUserLibrary(l) && NamesEqual(l.Name, imported.Name));

	private static bool NamesEqual(string? a, string? b) =>
		string.Equals(a?.Trim(), b?.Trim(), StringComparison.CurrentCultureIgnoreCase);

	/// <summary>
	/// The three columns a row is told by — code / name / variant; empty when both code and name are empty.
	/// </summary>
	private static string TextKey(LcNode row)
	{
		// Example: code " A1 ", name "Wall" and a null variant give "a1|wall|". A row with only a
		// variant gives an empty key and is never paired by text.
		var code = (row.FirstCode ?? string.Empty).Trim().ToLowerInvariant();
		var name = (row.Name ?? string.Empty).Trim().ToLowerInvariant();
		var variant = (row.Variant ?? string.Empty).Trim().ToLowerInvariant();
		
		return code.Length == 0 && name.Length == 0 ? string.Empty : string.Join("|", [code, name, variant]);
	}

	/// <summary>
	/// Pairs new rows with old rows: identity first, then a unique text key, each old row used
	/// once. Shared by the diff and by Merge.
	/// </summary>
	internal static Dictionary<LcNode, LcNode> Pair(IReadOnlyList<LcNode> oldRows, IReadOnlyList<LcNode> newRows)
	{
		// Reference equality keeps distinct rows apart even if their values compare equal.
		var paired = new Dictionary<LcNode, LcNode>(ReferenceEqualityComparer.Instance);
		var taken = new HashSet<LcNode>(ReferenceEqualityComparer.Instance);
		// duplicates disable pairing by ID
		var byId = oldRows.Where(r => r.UUID != Guid.Empty).GroupBy(r => r.UUID)
			.Where(g => g.Count() == 1).ToDictionary(g => g.Key, g => g.First());
		
		foreach (var row in newRows)
		{
			// taken.Add stops two new rows with the same GUID from sharing one old row; the first
			// in order wins.
			if (row.UUID != Guid.Empty && byId.TryGetValue(row.UUID, out var old) && taken.Add(old))
			{
				paired[row] = old;
			}
		}
		
		// Only old rows left unpaired by GUID take part, and only if their non-empty key is unique
		// among them.
		var byText = oldRows.Where(r => !taken.Contains(r)).Select(r => (Key: TextKey(r), Row: r)).Where(t => t.Key.Length > 0)
			.GroupBy(t => t.Key).Where(g => g.Count() == 1).ToDictionary(g => g.Key, g => g.First().Row);
		// Counts keys among new rows without a GUID. A key shared by two such rows pairs neither
		// of them.
		var emptyIdCounts = newRows.Where(r => r.UUID == Guid.Empty).Select(TextKey).Where(k => k.Length > 0)
			.GroupBy(k => k).ToDictionary(g => g.Key, g => g.Count());

		foreach (var row in newRows)
		{
			// New rows that carry a GUID but found no partner by GUID are never paired by text.
			if (row.UUID != Guid.Empty || paired.ContainsKey(row))
			{
				continue;
			}
			
			var key = TextKey(row);
			
			// The lookup in emptyIdCounts cannot miss, because every GUID-less new row with a
			// non-empty key was counted. Example: two old rows keyed "a1|wall|" are both excluded,
			// so a new row with that key is left unpaired.
			if (key.Length > 0 && emptyIdCounts[key] == 1 && byText.TryGetValue(key, out var candidate) && taken.Add(candidate))
			{
				paired[row] = candidate;
			}
		}
		
		return paired;
	}

	/// <summary>
	/// Carries every pair's identity onto the new document — the new library's GUID too.
	/// </summary>
	public static void CarryIdentities(LcNode oldLibrary, LcNode newLibrary)
	{
		// An existing GUID on the new library is never overwritten.
		if (newLibrary.UUID == Guid.Empty && oldLibrary.UUID != Guid.Empty)
		{
			newLibrary.UUIDAsText = oldLibrary.UUIDAsText;
		}
		
		foreach (var (newRow, oldRow) in Pair(oldLibrary.FlatRows.ToList(), newLibrary.FlatRows.ToList()))
		{
			// Pairs made by GUID already share it, so in practice only text-paired rows with an
			// empty GUID pick up the old one here.
			if (newRow.UUID == Guid.Empty && oldRow.UUID != Guid.Empty)
			{
				newRow.UUIDAsText = oldRow.UUIDAsText;
			}
		}
	}

	/// <summary>
	/// Gives every identified node of the import whose GUID is already used by one of the
	/// project's libraries a fresh GUID.
	/// </summary>
	public static void RefreshClashingIdentities(LcProject project, LcNode imported)
	{
		// GUIDs of every project library and of their flats.
		var existing = (project.CostDataBreakdowns?.Children ?? []).SelectMany(Identified).Select(n => n.UUID).ToHashSet();
		
		// The list is taken before any GUID is rewritten, so the changes do not affect which nodes
		// are visited.
		foreach (var node in Identified(imported).ToList())
		{
			if (existing.Contains(node.UUID))
			{
				node.UUIDAsText = Guid.NewGuid().ToString();
			}
		}
	}

	/// <summary>
	/// Reports a Replace without moving rows. Its only change to the trees is giving the new
	/// library the old library's parent when it has none.
	/// </summary>
	public static LibraryImportSummary Compare(LcNode oldLibrary, LcNode newLibrary)
	{
		//an import without a parent takes the old library's
		if (newLibrary.Parent is null && oldLibrary.Parent is not null)
		{
			newLibrary.SetParent(oldLibrary.Parent);
		}
		
		var oldRows = oldLibrary.FlatRows.ToList();
		var newRows = newLibrary.FlatRows.ToList();
		var paired = Pair(oldRows, newRows);
		var added = new List<LibraryRowRef>();
		var updated = new List<LibraryRowChange>();
		var unchanged = 0;
		
		foreach (var row in newRows)
		{
			// New rows without a partner are reported as added.
			if (!paired.TryGetValue(row, out var old))
			{
				added.Add(LibraryRowRef.Of(row));
				continue;
			}
			
			var changed = ChangedFields(old, row);
			
			if (changed.Count == 0)
			{
				unchanged++;
			}
			else
			{
				updated.Add(new LibraryRowChange(LibraryRowRef.Of(row), changed));
			}
		}
		
		// Old rows that have a partner; every other old row is reported as removed.
		var paired_ = new HashSet<LcNode>(paired.Values, ReferenceEqualityComparer.Instance);
		var removed = oldRows.Where(r => !paired_.Contains(r)).Select(LibraryRowRef.Of).ToList();
		
		return new LibraryImportSummary
		{
			Outcome = LibraryImportOutcome.Replaced, //a full replace
			Library = newLibrary,
			AddedRows = added,
			UpdatedRows = updated,
			RemovedRows = removed,
			UnchangedRows = unchanged,
		};
	}

	/// <summary>
	/// Writes into oldLibrary. Old rows without a partner stay where they are, so nothing is
	/// reported as removed.
	/// </summary>
	public static LibraryImportSummary Merge(LcNode oldLibrary, LcNode newLibrary)
	{
		if (newLibrary.Parent is null && oldLibrary.Parent is not null)
		{
			newLibrary.SetParent(oldLibrary.Parent);
		}
		
		var oldRows = oldLibrary.FlatRows.ToList();
		var newRows = newLibrary.FlatRows.ToList();
		var paired = Pair(oldRows, newRows);
		var added = new List<LibraryRowRef>();
		var updated = new List<LibraryRowChange>();
		var unchanged = 0;
		
		foreach (var row in newRows)
		{
			if (!paired.TryGetValue(row, out var old))
			{
				var group = GroupFor(oldLibrary, row);
				// Detaching first keeps the row out of two parents' child lists at once.
				Detach(row);
				group.AddChild(row);
				
				added.Add(LibraryRowRef.Of(row));
				
				continue;
			}
			
			var changed = ChangedFields(old, row);
			
			if (changed.Count == 0)
			{
				unchanged++;
				// For an unchanged pair the old row stays and the new row is left in the imported
				// tree.
				continue;
			}
			
			// A text-paired row takes over the old GUID before it replaces the old row.
			if (row.UUID == Guid.Empty && old.UUID != Guid.Empty)
			{
				row.UUIDAsText = old.UUIDAsText;
			}
			
			// swap the rows: old out, new in at the old slot
			var parent = old.Parent!;
			// The index is read before the deletion so the new row can take the old row's slot.
			var index = parent.Children.IndexOf(old);
			
			Detach(row);
			parent.DeleteChild(old, true);
			
			// If the group path differs, the row goes under the matching group path in the old
			// library instead of the old slot.
			if (changed.Contains("Group"))
			{
				GroupFor(oldLibrary, row).AddChild(row);
			}
			else
			{
				parent.AddChild(row, index);
			}
			
			updated.Add(new LibraryRowChange(LibraryRowRef.Of(row), changed));
		}
		
		return new LibraryImportSummary
		{
			Outcome = LibraryImportOutcome.Updated, //a merge
			Library = oldLibrary,
			AddedRows = added,
			UpdatedRows = updated,
			RemovedRows = [],
			UnchangedRows = unchanged,
		};
	}

	/// <summary>
	/// Only the parent's Children list is changed here.
	/// </summary>
	private static void Detach(LcNode row) => row.Parent?.Children?.Remove(row);

	/// <summary>The new row's existing group path under the library, created if missing.</summary>
	private static LcNode GroupFor(LcNode oldLibrary, LcNode row)
	{
		var path = new List<LcNode>();

		// Walks up from the row to the nearest library node, building the group path root first.
		for (var parent = row.Parent; parent is not null && !UserLibraryRules.IsLibrary(parent); parent = parent.Parent)
		{
			path.Insert(0, parent);
		}
		
		var current = oldLibrary;
		
		foreach (var group in path)
		{
			// An existing child is reused if it is the first non-row child whose trimmed name
			// matches, ignoring case.
			var existing = current.Children?.FirstOrDefault(c => c is not LcRow && NamesEqual(c.Name, group.Name));
			
			if (existing is null)
			{
				// A missing group is created with the same type's parameterless constructor, and
				// only Name, Label and Code are copied.
				existing = (LcNode)Activator.CreateInstance(group.GetType())!;
				existing.Name = group.Name;
				existing.Label = group.Label;
				existing.Code = group.Code;
				current.AddChild(existing);
			}
			
			current = existing;
		}
		
		return current;
	}

	/// <summary>Which fields differ between two paired rows.</summary>
	public static List<string> ChangedFields(LcNode oldRow, LcNode newRow)
	{
		var changed = new List<string>();

		void CompareText(string key, string? a, string? b)
		{
			// Text is compared ordinally after trimming, with null treated as empty, so a change
			// in case counts as a change.
			if (!string.Equals(a?.Trim() ?? string.Empty, b?.Trim() ?? string.Empty, StringComparison.Ordinal))
			{
				changed.Add(key);
			}
		}

		void CompareNumber(string key, decimal? a, decimal? b)
		{
			// Two nulls are equal, but null versus 0 counts as changed.
			if (a != b)
			{
				changed.Add(key);
			}
		}
		
		CompareText("Name", oldRow.Name, newRow.Name);
		CompareText("Variant", oldRow.Variant, newRow.Variant);
		CompareText("Material", oldRow.Material, newRow.Material);
		CompareText("Task", oldRow.Task, newRow.Task);
		CompareText("Label_Code", oldRow.FirstCode, newRow.FirstCode);
		CompareText("Units", oldRow.Units, newRow.Units);
		CompareText("Label_Indexdevelopment", oldRow.Indexdevelopment, newRow.Indexdevelopment);
		CompareText("Information", oldRow.Information?.InnerTextsFiltered, newRow.Information?.InnerTextsFiltered);
		CompareText("Group", GroupPath(oldRow), GroupPath(newRow));
		
		// With no LcAcquire descendant, the first child is used; cleaning below falls back the
		// same way.
		var oldAcquire = oldRow.GetDecendantOfType<LcAcquire>() ?? oldRow.FirstChild;
		var newAcquire = newRow.GetDecendantOfType<LcAcquire>() ?? newRow.FirstChild;
		
		CompareNumber("UnitPrice", oldAcquire?.Unitprice, newAcquire?.Unitprice);
		CompareNumber("Lifetime", oldAcquire?.Lifetime, newAcquire?.Lifetime);
		CompareNumber("Amount", oldAcquire?.Amount, newAcquire?.Amount);
		
		var oldMaintain = oldRow.GetDecendantOfType<LcMaintain>();
		var newMaintain = newRow.GetDecendantOfType<LcMaintain>();
		
		CompareNumber("maintenance", oldMaintain?.Maintenance, newMaintain?.Maintenance);
		CompareNumber("maintenanceinterval", oldMaintain?.MaintenanceInterval, newMaintain?.MaintenanceInterval);
		
		var oldRestore = oldRow.GetDecendantOfType<LcRestore>();
		var newRestore = newRow.GetDecendantOfType<LcRestore>();
		
		CompareNumber("restore", oldRestore?.Restore, newRestore?.Restore);
		CompareNumber("RestoreInterval", oldRestore?.RestoreInterval, newRestore?.RestoreInterval);
		
		var oldClean = oldRow.GetDecendantOfType<LcCleaning>() ?? oldRow.FirstChild;
		var newClean = newRow.GetDecendantOfType<LcCleaning>() ?? newRow.FirstChild;
		
		CompareNumber("Frequency", oldClean?.Frequency, newClean?.Frequency);
		// Compared as the sum over each row's modules.
		CompareNumber("gwp", GwpSum(oldRow), GwpSum(newRow));
		
		return changed;
	}

	private static string GroupPath(LcNode row)
	{
		var path = new List<string>();

		// Collects the names of LcGroup or LcRow ancestors up to the first ancestor of another
		// type, e.g. "Walls / Outer".
		for (var p = row.Parent; p is LcGroup or LcRow; p = p.Parent)
		{
			path.Insert(0, p.Name ?? string.Empty);
		}
		
		return string.Join(" / ", path);
	}

	/// <summary>Sum of every module's Gwp across a row's flats; null when none is set.</summary>
	private static decimal? GwpSum(LcNode row)
	{
		decimal? total = null;
		
		// Modules with no GWP are skipped. Example: values 2.5, null and 1 give 3.5; if no module
		// has a value, the result stays null rather than 0.
		foreach (var module in (row.Flats?.OfType<LcModule>() ?? []) as IEnumerable<LcModule>)
		{
			var amount = ((LcNode)module).GWP;
			
			if (amount.HasValue)
			{
				total = (total ?? 0) + amount.Value;
			}
		}
		
		return total;
	}
}
