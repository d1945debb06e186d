/*
 * Registers a command line to run at log-on, either as a value named manager.Name under
 * manager.startupDirectory_ in the user's or machine's hive, or as a schtasks ONLOGON task.
 * Register, Unregister and IsRegistered pick the path by manager.Provider. Through Try they report
 * every failure as false instead of throwing. The command line always ends with StartupSpecialArg,
 * so a program started from it can tell it came up at log-on. It also probes whether the file
 * system is case-sensitive and whether the process is elevated.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Principal;
using Microsoft.Win32;

namespace StartupHelper
{
    /// <summary>
    /// The platform's side of <see cref="StartupManager"/>: a value under the registry's Run key,
    /// or a log-on task made through the task scheduler's command line (schtasks).
    /// </summary>
    internal static class PlatformXplat
    {
        public const string StartupSpecialArg = "--started-at-logon";

        public static bool IsFileSystemCaseSensitive
        {
            get
            {
                // Creates a real temporary file and checks whether the upper-cased path finds it;
                // if it does not, the file system tells names apart by case. The finally removes
                // the file even when the check throws.
                var file = Path.GetTempFileName();
                try
                {
                    return !File.Exists(file.ToUpperInvariant());
                }
                finally
                {
                    File.Delete(file);
                }
            }
        }

        /// <summary>
        /// On Windows this asks whether the user is in the Administrators role; elsewhere it calls
        /// libc geteuid, where 0 means root.
        /// </summary>
        public static bool CheckIfElevated() => Environment.OSVersion.Platform == PlatformID.Win32NT
            ? new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator)
            : geteuid() == 0;

        [DllImport("libc")]
        private static extern uint geteuid();

        public static bool Register(StartupManager manager)
        {
            // Empty parts are dropped before joining. For example, path /a/App.exe with arguments
            // -a gives "/a/App.exe" -a --started-at-logon, and no arguments gives "/a/App.exe"
            // --started-at-logon.
            var command = string.Join(" ", new[] { Quote(manager.CommandLinePath), manager.UserArguments, StartupSpecialArg }.Where(a => a != ""));
            // /F overwrites a task of the same name, so registering twice succeeds. Local scope
            // adds /IT /RU, so the task runs as the current user only in an interactive session.
            if (manager.Provider == StartupProviders.Task)
                return Schtasks($"/Create /F /SC ONLOGON /TN {TaskName(manager)} /TR {Quote(command)}"
                    + (manager.RegistrationScope == RegistrationScope.Local ? $" /IT /RU {Quote(Environment.UserName)}" : ""));
            return Try(() =>
            {
                // CreateSubKey opens or creates the key, so a second Register overwrites the
                // value.
                using (var key = Hive(manager).CreateSubKey(manager.startupDirectory_))
                    key.SetValue(manager.Name, command);
                return true;
            });
        }

        public static bool Unregister(StartupManager manager)
        {
            if (manager.Provider == StartupProviders.Task)
                return Schtasks($"/Delete /F /TN {TaskName(manager)}");
            return Try(() =>
            {
                // A missing key or a missing value throws, and Try turns that into false, so
                // unregistering what is not there reports failure.
                using (var key = Hive(manager).OpenSubKey(manager.startupDirectory_, true))
                    key.DeleteValue(manager.Name);
                return true;
            });
        }

        public static bool IsRegistered(StartupManager manager)
        {
            if (manager.Provider == StartupProviders.Task)
                return Schtasks($"/Query /TN {TaskName(manager)}");
            return Try(() =>
            {
                // A missing key gives null and so false, without an exception.
                using (var key = Hive(manager).OpenSubKey(manager.startupDirectory_))
                    return key?.GetValue(manager.Name) != null;
            });
        }

        private static RegistryKey Hive(StartupManager manager) =>
            manager.RegistrationScope == RegistrationScope.Global ? Registry.LocalMachine : Registry.CurrentUser;

        /// <summary>
        /// The task is named by the key path followed by the name, quoted for the command line.
        /// </summary>
        private static string TaskName(StartupManager manager) => Quote(manager.startupDirectory_ + manager.Name);

        /// <summary>
        /// Escapes embedded quotes with a backslash: a"b becomes "a\"b".
        /// </summary>
        private static string Quote(string text) => "\"" + text.Replace("\"", "\\\"") + "\"";

        private static bool Try(Func<bool> action)
        {
            try
            {
                return action();
            }
            catch (Exception)
            {
                return false;
            }
        }

        private static bool Schtasks(string arguments) => Try(() =>
        {
            // Output is read to the end before WaitForExit, so a full pipe cannot stall the child.
            // Success means exit code 0, and a schtasks that cannot be started throws, which Try
            // turns into false.
            using (var process = Process.Start(new ProcessStartInfo("schtasks", arguments) { UseShellExecute = false, RedirectStandardOutput = true }))
            {
                process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return process.ExitCode == 0;
            }
        });
    }
}
