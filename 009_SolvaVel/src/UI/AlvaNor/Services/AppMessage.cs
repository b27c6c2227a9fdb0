/*
 * Lists the kinds of application message: severity levels plus update and help requests.
 */
namespace AlvaNor.Services;
public enum AppMessageType
{
    Info,
    Warning,
    Error,
    Success,
    RequestUpdate,
    ShowHelp,
}
