/*
 * Validates one imported sheet row paired with its column map, reporting at most one failure per
 * row as an error code followed by details. The checks run in order: row present, map present,
 * Type column mapped, Type cell non-blank, and Type value in the allowed set. The first check that
 * fails stops the rest.
 */
using FluentValidation;
using NPOI.SS.UserModel;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LccByg3.Utils
{
	/// <summary>
	/// Validates each IRow in the imported sheet against the column map, checking that the row has a known type.
	/// </summary>
	public class SpreadSheetRowValidator : AbstractValidator<(IRow, Dictionary<string, int> ColDic)>
	{
		public SpreadSheetRowValidator() {
			RuleLevelCascadeMode = CascadeMode.Stop;
			RuleFor(x => x).Custom((x, context) => {
				if (x.Item1 == null) {
					context.AddFailure($"ERR_ROW_NULL: row is null");
					return;
				}

				if (x.Item2 == null) {
					context.AddFailure($"ERR_COLUMN_MAP_NULL: row {SafeRow(x.Item1)}");
					return;
				}

				string typeHeader = SpreadSheet34NodeValueTypes.Type.ToString();

				if (!x.Item2.TryGetValue(typeHeader, out int typeCol)) {
					context.AddFailure($"ERR_COLUMN_MISSING_TYPE: row {SafeRow(x.Item1)}");
					return;
				}

				// NPOI: cell may be null if blank/empty row
				string type = x.Item1.GetCell(typeCol)?.ToString()?.Trim();

				if (string.IsNullOrWhiteSpace(type)) {
					context.AddFailure($"ERR_ROW_MISSING_TYPE at row {SafeRow(x.Item1)}, col {typeCol + 1}");
					return;
				}

				// The value is trimmed and matched ignoring case, so " Group" or ROOT also pass.
				var allowed = new HashSet<string>(StringComparer.OrdinalIgnoreCase) {
					"group",
					"root",
					"acquiremaintainrestore",
					"acquire",
					"manage",
					"supply",
					"cleaning",
					"nonrecurringcost",
					"nonrecurringincome",
					"income",
					"criterion",
					"criteria",
					"endoflife"
				};

				if (!allowed.Contains(type)) {
					// The failure message lists every allowed type in alphabetical order.
					var expected = string.Join(", ", allowed.OrderBy(s => s, StringComparer.OrdinalIgnoreCase));
					context.AddFailure(
						$"ERR_ROW_UNKNOWN_TYPE: '{type}' at row {SafeRow(x.Item1)}, col {typeCol + 1}. Allowed: {expected}"
					);
				}
			});
		}

		/// <summary>
		/// Turns NPOI's zero-based RowNum into the one-based number shown in messages, so RowNum 4
		/// gives 5; a null row gives 0.
		/// </summary>
		private static int SafeRow(IRow row)
		{
			// NPOI RowNum is zero-based
			return (row?.RowNum ?? -1) + 1;
		}
	}
}
