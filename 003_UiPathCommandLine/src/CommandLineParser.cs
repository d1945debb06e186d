/*
 * Turns the command line arguments into the action to run: the parser knows thirteen verb types,
 * and the parsed verb selects the matching method of the app as a callback. Nothing runs while
 * parsing; the caller awaits the callback, or stops with exitCode when it is null.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using CommandLine;

namespace UiPath.CommandLine;

public static class CommandLineParser
{
    /// <summary>Parses the verb and its options; null (with the exit code) when there is nothing to run.</summary>
    public static Func<Task> DetermineCallback(string[] args, CommandLineAppBootstrapper app, out int exitCode)
    {
        using var parser = new Parser(settings =>
        {
            settings.AutoVersion = false;
            // Help and error text go to standard error, and the parser does not handle a version
            // request itself.
            settings.HelpWriter = Console.Error;
        });
        var result = parser.ParseArguments(args, typeof(PackVerb), typeof(TraceVerb), typeof(PiP), typeof(ConnectVerb),
            typeof(DisconnectVerb), typeof(FlushLogsVerb), typeof(FilterLogsVerb), typeof(VersionVerb), typeof(ExecuteVerb),
            typeof(InstallProcessVerb), typeof(SignInVerb), typeof(SignOutVerb), typeof(FlushServiceTelemetryVerb));
        // A request for help counts as success, any other parse error as failure; with no errors
        // All is true, so a parsed verb also gives success.
        exitCode = result.Errors.All(e => e is HelpRequestedError or HelpVerbRequestedError) ? ExitCodes.Success : ExitCodes.Error;
        return result.Value switch
        {
            PackVerb verb => () => app.DoAction_Pack(verb),
            TraceVerb verb => () => app.DoAction_LowLevelTracing(verb),
            PiP verb => () => app.DoAction_PiP(verb),
            ConnectVerb verb => () => app.DoAction_Connect(verb),
            DisconnectVerb verb => () => app.DoAction_Disconnect(verb),
            FlushLogsVerb verb => () => app.DoAction_Flush(verb),
            FilterLogsVerb verb => () => app.DoAction_FilterLogs(verb),
            VersionVerb verb => () => app.DoAction_Version(verb),
            ExecuteVerb verb => () => app.DoAction_Execute(verb),
            InstallProcessVerb verb => () => app.DoAction_InstallProcess(verb),
            SignInVerb verb => () => app.DoAction_InteractiveSignIn(verb),
            SignOutVerb verb => () => app.DoAction_SignOut(verb),
            FlushServiceTelemetryVerb verb => () => app.DoAction_FlushTelemetry(verb),
            _ => null,
        };
    }
}
