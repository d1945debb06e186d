// Stand-in for the maker's shared library: target frameworks, small extensions, the folders of the
// robot stand-in under the user's folder, and its log writer.
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using NuGet.Frameworks;

namespace UiPath.Shared
{
    public enum TargetFramework { Legacy, Windows, Portable }

    public static class SharedExtensions
    {
        public static bool IsNullOrWhiteSpace(this string value) => string.IsNullOrWhiteSpace(value);

        public static bool IsNullOrEmpty(this string value) => string.IsNullOrEmpty(value);

        public static void Trace(this Exception ex) => System.Diagnostics.Trace.TraceError(ex.ToString());

        public static TargetFramework GetTargetFramework(this NuGetFramework framework) =>
            framework.IsDesktop() ? TargetFramework.Legacy
            : framework.Platform.Equals("windows", StringComparison.OrdinalIgnoreCase) ? TargetFramework.Windows
            : TargetFramework.Portable;

        public static IServiceCollection ForwardLoggingToTrace(this IServiceCollection services) =>
            services.AddLogging(builder => builder.AddTraceSource(new SourceSwitch("UiPath", "Information")));
    }

    public static class AssemblyUtils
    {
        public static Version DeploymentVersion => (Assembly.GetEntryAssembly() ?? typeof(AssemblyUtils).Assembly).GetName().Version;
    }

    public static class JsonParser
    {
        public static string SerializeObject(object value) => JsonConvert.SerializeObject(value);
    }

    public static class UiPathUtils
    {
        /// <summary>Where the robot stand-in keeps its state, logs, feed and installed packages.</summary>
        public static string StandInFolder =>
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".robot-standin");

        public static string ConfiguredPackagesFolder => Path.Combine(StandInFolder, "Packages");
    }

    /// <summary>Writes the robot stand-in's log lines: "yyyy-MM-dd HH:mm:ss.fff LEVEL message".</summary>
    public static class RobotLog
    {
        public const string TimestampFormat = "yyyy-MM-dd HH:mm:ss.fff";

        public static void Write(string level, string message)
        {
            var now = DateTime.Now;
            var folder = Robot.Core.TraceUtils.EnsureLogFolderIsCreated();
            File.AppendAllText(Path.Combine(folder, $"{now:yyyy-MM-dd}_Robot.log"),
                $"{now.ToString(TimestampFormat, System.Globalization.CultureInfo.InvariantCulture)} {level} {message}{Environment.NewLine}");
        }
    }
}

namespace UiPath.Shared.Configuration
{
    public static class UserConfiguration
    {
        public static string DeployedLocalActivityFeed => Path.Combine(AppContext.BaseDirectory, "Packages");
    }
}

namespace UiPath.Shared.Telemetry
{
    public static class CustomLoggingCategories
    {
        public sealed class NuGet;
    }
}

namespace UiPath.Shared.Threading
{
    public static class TaskExtensions
    {
        public static void TraceError(this Task task) =>
            task.ContinueWith(t => t.Exception.Trace(), TaskContinuationOptions.OnlyOnFaulted);
    }
}
