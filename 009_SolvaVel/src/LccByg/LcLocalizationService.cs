/*
 * Satisfies the localization interface by returning each requested key unchanged as its text.
 */
using LcInterfaces;

namespace LccByg3.OldServices
{
    public class LcLocalizationService : ILocalizationService
    {
        public string T(string name)
        {
            return name;
        }
    }
}
