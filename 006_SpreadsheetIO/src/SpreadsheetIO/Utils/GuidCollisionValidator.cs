/*
 * Fails with ERR_GUID_EXISTS when the pair's first Guid already appears among the Guids in its
 * second item.
 */
using FluentValidation;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LccByg3.Utils
{
	public class GuidCollisionValidator : AbstractValidator<(Guid, IEnumerable<Guid>)>
	{
		public GuidCollisionValidator() {
			RuleFor(x => x.Item2.Where(g => g == x.Item1).Any()).Equal(false)
				.WithMessage("ERR_GUID_EXISTS");
		}
	}
}
