using System.Globalization;
using AlvaNor.Services;
using MudBlazor;

namespace LcComponents
{
    /// <summary>
    /// MudNumericField, unless a custom .NET format/pattern is in effect — then <see cref="LccCulture.Culture"/>.
    /// </summary>
    public class LccNumericField<T> : MudNumericField<T>
    {
        protected override CultureInfo GetCulture()
        {
            // No pattern and no format keeps the base culture; either one switches to
            // LccCulture.Culture.
            if (Pattern is null && GetFormat() is null)
            {
                return base.GetCulture();
            }

            return LccCulture.Culture;
        }
    }
}
