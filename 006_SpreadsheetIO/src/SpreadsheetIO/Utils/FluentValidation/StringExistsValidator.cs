/*
 * Checks that a string exactly matches an entry of the given list, failing with
 * ERR_STRING_NOTFOUND; the parameterless constructor defines no rules, so any string passes.
 */
using FluentValidation;
using System.Collections.Generic;
using System.Linq;

namespace LccByg3.Utils
{
	public class StringExistsValidator : AbstractValidator<string>
	{
		IEnumerable<string> _mustlist;

		public StringExistsValidator(IEnumerable<string> mustlist) {
			_mustlist = mustlist;
			RuleFor(x => _mustlist.Where(g => g == x).Any()).Equal(true)
				.WithMessage("ERR_STRING_NOTFOUND");
		}

		public StringExistsValidator() {
		}
	}
}
