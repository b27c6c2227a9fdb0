/*
 * Defines the result codes that service operations return.
 */
namespace LcServices {
    using Lc = LcConstants;

    public enum LcServiceCode {

        /// <summary>
        /// Ok is zero and the later members number upward in declaration order, so reordering them
        /// changes their values.
        /// </summary>
        Ok = 0,
        Error,
        SaveProjectError,
        NoProjectIsLoaded,
        FileNotFound,
		ProjectNotFoundInBundle,
		ProjectMalformed,
        NoXml,
        ErrorInXml,
        UpdateProjectFailed,
        ProjectModelCreationError,
        SelectedProjectIsNewer

    }

}
