/*
 * Exit codes of the command line: zero means success, other values mark other outcomes.
 */
namespace UiPath.CommandLine;

public static class ExitCodes
{
    public const int Success = 0;
    public const int Error = 1;
    public const int UiPathException = 2;
    public const int Suspended = 3;
}
