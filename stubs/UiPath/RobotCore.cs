// Stand-in for the maker's robot core library: the application start, settings, tracing helpers and the
// resource strings that the command-line program uses.
using System;
using System.Diagnostics;
using System.IO;
using UiPath.Shared;

namespace UiPath.Robot.Core
{
    public abstract class AppBootstrapper(bool consoleApplication)
    {
        /// <summary>Ends the process with the exit code; tests may put their own action here.</summary>
        public static Action<int> ExitProcess { get; set; } = Environment.Exit;

        protected string[] Arguments { get; private set; } = [];

        public void Execute()
        {
            Arguments = Environment.GetCommandLineArgs()[1..];
            OnStartup();
        }

        protected abstract void OnStartup();

        protected void StopApplicationExecution(int exitCode) => ExitProcess(exitCode);

        protected void StopApplicationWithError(Exception ex)
        {
            ex.Trace();
            if (consoleApplication)
                Console.Error.WriteLine(ex.Message);
            StopApplicationExecution(1);
        }
    }

    public static class Settings
    {
        public static TimeSpan InstallPackageTimeout { get; } = TimeSpan.FromMinutes(10);
    }

    public static class TraceUtils
    {
        public static string EnsureLogFolderIsCreated() =>
            Directory.CreateDirectory(Path.Combine(UiPathUtils.StandInFolder, "Logs")).FullName;

        public static void TracePerformanceEvent(string message) => Trace.TraceInformation(message);
    }
}

namespace UiPath.Robot.Core.Properties
{
    public static class Resources
    {
        public const string DeprecatedServiceTracing = "Low-level tracing is set; tracing the service through this command is deprecated. The logs are in {0}.";
        public const string AdministratorRightsNeeded = "This command needs administrator rights.";
        public const string ArgCommand_Execute_FileNotFound = "The file '{0}' was not found.";
        public const string ProjectNotFoundForXaml = "No project.json was found in the folder of the workflow file.";
        public const string NetCoreProjectsNotFullySupported = "Only projects that target Windows can be run from a workflow file.";
    }
}
