/*
 * Declares the command-line verbs as option classes for the CommandLine parsing library: each
 * class is one verb, and the parser fills its properties from the arguments that follow the verb
 * name. The classes hold only parsed values, and other code reads them and decides what to run.
 * Options marked Required, and the "job" group on execute, make parsing fail before any verb runs.
 * The tests confirm that a missing group member, an unknown verb or a non-integer timeout all end
 * with exit code 1.
 */
using CommandLine;

namespace UiPath.CommandLine;

/// <summary>
/// Both the project path and the output folder must be given. Without --version the package takes
/// the project's own version, so a project at 1.2.0 packs to Hello.1.2.0.nupkg.
/// </summary>
[Verb("pack", HelpText = "Packs a workflow project into a .nupkg.")]
public sealed class PackVerb
{
    [Option('p', "project-path", Required = true, HelpText = "The project.json file or the project folder.")]
    public string ProjectFilePath { get; set; }

    [Option('o', "output", Required = true, HelpText = "The folder the package is written to.")]
    public string DestinationFolder { get; set; }

    [Option('v', "version", HelpText = "The package version; by default the project's.")]
    public string Version { get; set; }
}

/// <summary>
/// A plain switch with no value, so "trace" alone turns tracing off and "trace --enable" turns it
/// on.
/// </summary>
[Verb("trace", HelpText = "Turns low-level driver tracing on (--enable) or off.")]
public sealed class TraceVerb
{
    [Option('e', "enable", HelpText = "Turns tracing on; without it, off.")]
    public bool EnableLowLevelTracing { get; set; }
}

/// <summary>
/// The tests expect exit code 1 for "pip --enable" when the process is not privileged, and 0 when
/// it is.
/// </summary>
[Verb("pip", HelpText = "Registers (--enable) or unregisters the child session (PiP). Needs administrator rights.")]
public sealed class PiP
{
    [Option('e', "enable", HelpText = "Registers the child session; without it, unregisters it.")]
    public bool EnablePiP { get; set; }
}

/// <summary>
/// No option here is Required, so "connect -u url" alone parses; the tests show that it then makes
/// no service call and still exits 0.
/// </summary>
[Verb("connect", HelpText = "Connects the robot to a server with a machine key or client credentials.")]
public sealed class ConnectVerb
{
    [Option('u', "url", HelpText = "The server address.")]
    public string UiPathServerUrl { get; set; }

    [Option('k', "key", HelpText = "The machine key (used before client credentials).")]
    public string MachineKey { get; set; }

    [Option("client-id", HelpText = "The client id.")]
    public string ClientId { get; set; }

    [Option("client-secret", HelpText = "The client secret.")]
    public string ClientSecret { get; set; }

    [Option('f', "force", HelpText = "Disconnects first.")]
    public bool ForceReconnect { get; set; }
}

/// <summary>
/// With neither switch the disconnect uses RunningJobHandling.None; --wait gives Wait, and --force
/// gives Terminate even when --wait is also present.
/// </summary>
[Verb("disconnect", HelpText = "Disconnects the robot from its server.")]
public sealed class DisconnectVerb
{
    [Option('f', "force", HelpText = "Terminates the running jobs (wins over --wait).")]
    public bool Force { get; set; }

    [Option('w', "wait", HelpText = "Waits for the running jobs.")]
    public bool WaitForRunningJobs { get; set; }
}

[Verb("flush-logs", HelpText = "Asks the robot service to write out its logs.")]
public sealed class FlushLogsVerb
{
    /// <summary>
    /// The value must parse as an integer, so "-t soon" fails parsing with exit code 1; when the
    /// option is left out, 30 seconds are used.
    /// </summary>
    [Option('t', "timeout", Default = 30, HelpText = "Seconds to wait.")]
    public int Timeout { get; set; }
}

[Verb("filter-logs", HelpText = "Prints the log entries that match the filters.")]
public sealed class FilterLogsVerb
{
    [Option('d', "directory", HelpText = "The logs folder; by default the robot's.")]
    public string LogsDirectory { get; set; }

    /// <summary>
    /// This is kept as a string and parsed only when the verb runs, so an unreadable time surfaces
    /// as a FormatException rather than a parse error.
    /// </summary>
    [Option('s', "start-time", HelpText = "The earliest time, e.g. \"2026-12-13 10:00\".")]
    public string StartTime { get; set; }

    [Option('e', "end-time", HelpText = "The latest time.")]
    public string EndTime { get; set; }

    /// <summary>
    /// The tests show that " error,Warn" matches ERROR and WARN entries, so surrounding spaces and
    /// letter case do not matter.
    /// </summary>
    [Option('l', "levels", HelpText = "Comma-separated levels, e.g. info,error.")]
    public string LogLevels { get; set; }

    [Option('o', "output", HelpText = "A file to write to instead of the console.")]
    public string OutputFile { get; set; }

    [Option('i', "include", HelpText = "Keeps only entries that contain this text.")]
    public string IncludePattern { get; set; }

    [Option('x', "exclude", HelpText = "Drops entries that contain this text.")]
    public string ExcludePattern { get; set; }

    [Option('r', "regex", HelpText = "Reads --include and --exclude as regular expressions.")]
    public bool UseRegex { get; set; }
}

/// <summary>
/// The verb takes no options, so the class has no body.
/// </summary>
[Verb("version", HelpText = "Prints the version.")]
public sealed class VersionVerb;

[Verb("execute", HelpText = "Runs a workflow file, a .nupkg, an installed process or the latest package of an id.")]
public sealed class ExecuteVerb
{
    public enum Type { File, Process, Package }

    /// <summary>
    /// The precedence is JobFile, then ProcessName, then Package. Package is also the fallback when
    /// neither of the first two is set, whether or not PackageId is set.
    /// </summary>
    public Type ExecutionType => JobFile != null ? Type.File : ProcessName != null ? Type.Process : Type.Package;

    /// <summary>
    /// All three job options share the "job" group, so the parser requires at least one of them;
    /// "execute -i {}" is refused with exit 1.
    /// </summary>
    [Option('f', "file", Group = "job", HelpText = "A workflow file in a project folder, or a .nupkg.")]
    public string JobFile { get; set; }

    [Option('p', "process", Group = "job", HelpText = "The name of an installed process.")]
    public string ProcessName { get; set; }

    [Option("package", Group = "job", HelpText = "A package id; its latest version runs.")]
    public string PackageId { get; set; }

    [Option("folder", HelpText = "The folder of the process.")]
    public string FolderPath { get; set; }

    /// <summary>
    /// The tests pass relaxed JSON such as {name:'Ada', n: 2}, and each value reaches the job as a
    /// string (n becomes "2").
    /// </summary>
    [Option('i', "input", HelpText = "Input arguments as a JSON object.")]
    public string InputArguments { get; set; }

    [Option("internal-arguments", HelpText = "Internal arguments as a JSON object.")]
    public string InternalArguments { get; set; }

    /// <summary>
    /// A test shows that one id resumes only once; a second resume of the same id ends with exit
    /// code 2.
    /// </summary>
    [Option("resume", HelpText = "The id of a suspended job to resume (files only).")]
    public string ResumeInstanceId { get; set; }

    [Option("entry-point", HelpText = "The workflow of the package to start.")]
    public string EntryPointPath { get; set; }

    [Option("pip", HelpText = "Runs the job in the child session (PiP).")]
    public bool Session { get; set; }
}

[Verb("install-process", HelpText = "Installs a process from the server's package sources.")]
public sealed class InstallProcessVerb
{
    [Option('p', "process", Required = true, HelpText = "The process (package id).")]
    public string ProcessName { get; set; }

    [Option("folder", HelpText = "The folder of the process.")]
    public string FolderPath { get; set; }
}

[Verb("sign-in", HelpText = "Signs in interactively and connects to the one matching tenant.")]
public sealed class SignInVerb
{
    [Option('u', "url", Required = true, HelpText = "The sign-in address, e.g. https://host/org or https://host/org/tenant.")]
    public string ServiceUrl { get; set; }

    /// <summary>
    /// The tests show the name is matched without regard to case. It can be left out only when
    /// exactly one tenant exists.
    /// </summary>
    [Option("tenant", HelpText = "The tenant to connect to.")]
    public string TenantName { get; set; }

    /// <summary>
    /// The default of 120 seconds is four times the flush-logs default.
    /// </summary>
    [Option('t', "timeout", Default = 120, HelpText = "Seconds to wait for the sign-in.")]
    public int Timeout { get; set; }
}

[Verb("sign-out", HelpText = "Signs the user out.")]
public sealed class SignOutVerb;

[Verb("flush-telemetry", HelpText = "Asks the robot service to send its telemetry.")]
public sealed class FlushServiceTelemetryVerb;
