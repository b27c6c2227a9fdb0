/*
 * Validates a map from column name to index. It fails with ERR_COLUMN_MISSING_TYPE or
 * ERR_COLUMN_MISSING_NAME when the Type or Name key is absent, and reports each failure under that
 * column name.
 */
using FluentValidation;
using System.Collections.Generic;

namespace LccByg3.Utils
{
	public class ColumnHeadersValidator : AbstractValidator<Dictionary<string, int>>
	{
		public ColumnHeadersValidator() {
			RuleFor(dic => dic.ContainsKey(SpreadSheet34NodeValueTypes.Type.ToString())).NotEqual(false)
				.OverridePropertyName(SpreadSheet34NodeValueTypes.Type.ToString())
				.WithMessage("ERR_COLUMN_MISSING_TYPE");

			RuleFor(dic => dic.ContainsKey(SpreadSheet34NodeValueTypes.Name.ToString())).NotEqual(false)
				.OverridePropertyName(SpreadSheet34NodeValueTypes.Name.ToString())
				.WithMessage("ERR_COLUMN_MISSING_NAME");
		}
	}
}
