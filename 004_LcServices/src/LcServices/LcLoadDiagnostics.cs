/*
 * Names the host as "Wasm" in a browser, otherwise "Host".
 */
namespace LcServices;

public static class LcLoadDiagnostics
{
    public static string HostName { get; set; } = OperatingSystem.IsBrowser() ? "Wasm" : "Host";
}
