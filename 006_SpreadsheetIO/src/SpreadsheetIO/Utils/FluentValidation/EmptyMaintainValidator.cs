/*
 * Passes an LcNode only when maintenance, maintenance interval and description are all null and
 * its label is inherited.
 */
using FluentValidation;
using LcModel;

namespace LccByg3.Utils {

	public class EmptyMaintainValidator : AbstractValidator<LcNode>
	{
		public EmptyMaintainValidator() {
			RuleFor(m => m.Maintenance).Null();
			RuleFor(m => m.MaintenanceInterval).Null();
			RuleFor(m => m.LabelIsInherited).Equal(true);
			RuleFor(m => m.Description).Null();
		}
	}
}
