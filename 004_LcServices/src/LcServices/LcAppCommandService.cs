/*
 * Keeps the project service passed to its constructor. LoadTemplateCommand returns
 * LcServiceCode.Error for any template name.
 */
using static LcConstants;
using LcInterfaces;

namespace LcServices;
public class LcAppCommandService : ILcAppCommandService
{
    private ILcProjectService projectService;

	public LcAppCommandService(ILcProjectService pService)
	{
        projectService = pService;
    }

    public LcServiceCode LoadTemplateCommand(string templatename)
    {
        return LcServiceCode.Error;
    }

}
