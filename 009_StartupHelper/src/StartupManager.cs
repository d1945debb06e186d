/*
 * Holds one startup registration's settings and hands registration, removal and status checks to
 * the platform layer, tracing each attempt. Register stores the user arguments, traces the planned
 * change, asks the platform to register, then re-reads IsRegistered from the platform instead of
 * keeping the returned flag. Unregister follows the same steps. At launch, IsStartedUp and
 * CommandLineArguments split the process arguments at the startup marker. FixWorkingDirectory
 * restores the stored working directory, but only for a launch that carries that marker.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

using Task = System.Threading.Tasks.Task;

namespace StartupHelper
{
    public partial class StartupManager
    {
        public static bool IsFileSystemCaseSensitive => PlatformXplat.IsFileSystemCaseSensitive;

        public static bool IsElevated => PlatformXplat.CheckIfElevated();

        public string StartupSpecialArgument => PlatformXplat.StartupSpecialArg;
        public bool NeedsAdministrativePrivileges { get; }

        public string WorkingDirectory
        {
            get => workingDirectoryUsr_;
            // Stored as an absolute path resolved against the current directory at the moment of
            // setting, so later directory changes do not alter it.
            set => workingDirectoryUsr_ = Path.GetFullPath(value);
        }

        public RegistrationScope RegistrationScope { get; }

        public string ApplicationImage { get; }
        public string Name { get; }

        public StartupProviders Provider { get; }

        /// <summary>
        /// Skip(1) drops the executable path that GetCommandLineArgs puts first; the marker may
        /// appear anywhere after it.
        /// </summary>
        public bool IsStartedUp => Environment.GetCommandLineArgs().Skip(1).Contains(StartupSpecialArgument);

        /// <summary>
        /// Keeps only the arguments before the marker, e.g. app -v marker x gives [-v]; with no
        /// marker, every argument after the executable is returned.
        /// </summary>
        public string[] CommandLineArguments => Environment.GetCommandLineArgs().Skip(1).TakeWhile(arg => arg != StartupSpecialArgument).ToArray();

        public bool IsRegistered { get; private set; }

        public bool Unregister()
        {
            Telemetry.Trace(this, p =>
            {
                p["ApplicationImage"] = ApplicationImage;
                p["DirectoryToRemove"] = startupDirectory_;
                p["ExecutableToRemove"] = CommandLinePath;
                p["RegistrationScope"] = RegistrationScope.ToString();
                p["StartupProvider"] = Provider.ToString();
                p["WorkingDirectory"] = WorkingDirectory;
            });

            var success = PlatformXplat.Unregister(this);
            if (!success)
                telem_.Exception(new InvalidOperationException($"Unregistering startup item for {ApplicationImage} failed for unknown reasons"));
            IsRegistered = PlatformXplat.IsRegistered(this);
            return success;
        }

        public bool Register(string arguments = null)
        {
            // Null becomes an empty string, so the count traced below and the failure message
            // never see null.
            UserArguments = arguments ?? "";
            Telemetry.Trace(this, p =>
            {
                p["UserArgument_Count"] = UserArguments.Length.ToString();
                p["ApplicationImage"] = ApplicationImage;
                p["DirectoryToCreate"] = startupDirectory_;
                p["ExecutableToLink"] = CommandLinePath;
                p["RegistrationScope"] = RegistrationScope.ToString();
                p["StartupProvider"] = Provider.ToString();
                p["WorkingDirectory"] = WorkingDirectory;
            });

            var success = PlatformXplat.Register(this);
            if (!success)
                telem_.Exception(new InvalidOperationException($"Registering startup item for {ApplicationImage} with arguments '{UserArguments}' failed for unknown reasons"));
            // Set from a fresh platform check, so it reflects the actual state even when Register
            // returns false.
            IsRegistered = PlatformXplat.IsRegistered(this);
            return success;
        }

        public void FixWorkingDirectory()
        {
            // Throws for any launch without the marker, so callers must only call this on a
            // startup launch.
            if (!IsStartedUp)
                throw new InvalidOperationException($"The {nameof(FixWorkingDirectory)} method should be called only once, as early as possible. The application has been started some other way.");

            Directory.SetCurrentDirectory(workingDirectoryUsr_);
        }
    }
}
