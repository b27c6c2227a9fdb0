/*
 * Declares a service command that loads a template by name and reports an LcServiceCode.
 */
namespace LcServices {
    public interface ILcAppCommandService {
        LcServiceCode LoadTemplateCommand(string templatename);
    }
}
