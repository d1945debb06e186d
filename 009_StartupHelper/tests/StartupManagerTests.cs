/*
 * Tests StartupManager end to end by running this test assembly under mono as a child program. Its
 * Main registers, unregisters or queries and prints the results. The tests then inspect Mono's
 * registry file under HOME, or the schtasks program in the stubs folder, which is put first on
 * PATH. Each test gets its own HOME, created in the constructor and deleted in Dispose, so
 * registrations do not carry over between tests.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace StartupHelper.Tests
{
    /// <summary>
    /// Each test starts this assembly as a program, with HOME pointing at a temporary folder,
    /// since Mono reads HOME (and so finds its registry files) once, when a process starts.
    /// </summary>
    public class StartupManagerTests : IDisposable
    {
        /// <summary>
        /// CodeBase is a file URI, and LocalPath turns it into the assembly's path, which is also
        /// the program path the registrations must hold.
        /// </summary>
        private static readonly string Exe = new Uri(typeof(StartupManagerTests).Assembly.CodeBase).LocalPath;
        /// <summary>
        /// The folder holding a schtasks program, five levels up from the test output folder. App
        /// puts it first on PATH so the Task provider runs it.
        /// </summary>
        private static readonly string Stubs = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(Exe), "../../../../../stubs/schtasks"));
        private readonly string Home = Path.Combine(Path.GetTempPath(), "startup-tests-" + Guid.NewGuid().ToString("N"));

        public StartupManagerTests() => Directory.CreateDirectory(Home);

        public void Dispose() => Directory.Delete(Home, true);

        /// <summary>
        /// The program: "provider register [arguments]" or "provider unregister" prints the result, then IsRegistered;
        /// started with the startup marker, it prints its arguments and working directory instead.
        /// </summary>
        internal static void Main(string[] args)
        {
            Trace.Listeners.Add(new ConsoleTraceListener());
            // args[0] names the provider and is parsed as a StartupProviders value.
            var manager = new StartupManager("App", provider: (StartupProviders)Enum.Parse(typeof(StartupProviders), args[0]));
            // Started with the marker, it prints its arguments and working directory joined by "|"
            // and skips any action. Otherwise args[1] picks the action, and "query" only prints
            // IsRegistered.
            if (manager.IsStartedUp)
            {
                manager.FixWorkingDirectory();
                Console.WriteLine($"{string.Join(" ", manager.CommandLineArguments)}|{Environment.CurrentDirectory}");
            }
            else if (args[1] != "query")
                Console.WriteLine(args[1] == "register" ? manager.Register(args.ElementAtOrDefault(2)) : manager.Unregister());
            Console.Write(manager.IsRegistered);
        }

        private string Run(string file, string path, params string[] args)
        {
            // Each argument is quoted with embedded quotes escaped, like PlatformXplat.Quote, so
            // -a "b c" reaches the child as one argument.
            var start = new ProcessStartInfo(file, string.Join(" ", args.Select(a => "\"" + a.Replace("\"", "\\\"") + "\"")))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                WorkingDirectory = Home,
            };
            start.EnvironmentVariables["HOME"] = Home;
            // The given folder goes ahead of the inherited PATH. With an empty path only the
            // inherited PATH is searched, which the scheduler-failure test relies on holding no
            // schtasks.
            start.EnvironmentVariables["PATH"] = path + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH");
            using (var process = Process.Start(start))
            {
                var output = process.StandardOutput.ReadToEnd().Trim();
                process.WaitForExit();
                return output;
            }
        }

        private string App(params string[] args) => Run("mono", Stubs, new[] { Exe }.Concat(args).ToArray());

        [Fact]
        public void RunValueHoldsTheCommandLine()
        {
            // The output ends with Register's True and then IsRegistered's True. Mono keeps the
            // Run value in an XML file under HOME, with quotes written as &quot;.
            Assert.EndsWith("True\nTrue", App("Registry", "register", "-a \"b c\""));
            var values = File.ReadAllText(Path.Combine(Home, ".mono/registry/CurrentUser/software/microsoft/windows/currentversion/run/values.xml"));
            Assert.Contains($"<value name=\"App\"\ntype=\"string\">&quot;{Exe}&quot; -a &quot;b c&quot; --started-at-logon</value>", values);
            Assert.Equal("True", App("Registry", "query"));

            Assert.EndsWith("True\nFalse", App("Registry", "unregister"));
            Assert.Equal("False", App("Registry", "query"));
        }

        [Fact]
        public void LogOnTaskRunsTheCommandLine()
        {
            Assert.EndsWith("True\nTrue", App("Task", "register"));
            // Runs the schtasks from Stubs directly. Its /Query prints the name \App, the schedule
            // and the command, separated by tabs.
            Assert.Equal($"\\App\tONLOGON\t\"{Exe}\" --started-at-logon", Run(Path.Combine(Stubs, "schtasks"), "", "/Query", "/TN", "\\App"));
            Assert.Equal("True", App("Task", "query"));

            Assert.EndsWith("True\nFalse", App("Task", "unregister"));
            // With the task deleted, listing all tasks prints nothing.
            Assert.Equal("", Run(Path.Combine(Stubs, "schtasks"), "", "/Query"));
        }

        [Theory]
        [InlineData("Registry")]
        [InlineData("Task")]
        public void UnregisteringWhatIsNotThereFailsAndIsTraced(string provider)
        {
            var output = App(provider, "unregister");
            // The ConsoleTraceListener added in Main puts the traced failure on standard output,
            // ahead of the two False lines.
            Assert.Contains($"Unregistering startup item for {Exe} failed", output);
            Assert.EndsWith("False\nFalse", output);
        }

        [Fact]
        public void RegisteringWithoutSchedulerFailsAndIsTraced()
        {
            // No stubs folder on PATH, so starting schtasks fails and Register returns false.
            var output = Run("mono", "", Exe, "Task", "register", "-x");
            Assert.Contains($"Registering startup item for {Exe} with arguments '-x' failed", output);
            Assert.EndsWith("False\nFalse", output);
        }

        [Fact]
        public void ProcessStartedWithTheMarkerIsStartedUp()
        {
            // This process was not started with the marker, so IsStartedUp is false and
            // FixWorkingDirectory throws.
            var manager = new StartupManager("Host", provider: StartupProviders.Task, applicationImage: Exe);
            Assert.False(manager.IsStartedUp);
            Assert.Throws<InvalidOperationException>(() => manager.FixWorkingDirectory());
            // The child gets the marker among its arguments. Its CommandLineArguments keep what
            // comes before the marker ("Registry -a") and drop the marker and -later.
            // FixWorkingDirectory then moves it from Home to the assembly's folder.
            Assert.Equal($"Registry -a|{Path.GetDirectoryName(Exe)}\nFalse", App("Registry", "-a", manager.StartupSpecialArgument, "-later"));
        }

        [Fact]
        public void PlatformProbesMatchThisMachine()
        {
            // id -u prints 0 for root, the same test CheckIfElevated makes through geteuid off
            // Windows.
            Assert.Equal(Run("id", "", "-u") == "0", StartupManager.IsElevated);
            // These tests expect to run where names differ by case, as on common Linux file
            // systems.
            Assert.True(StartupManager.IsFileSystemCaseSensitive);
        }
    }
}
