// Stand-in for the maker's workflow project library: reads a project's project.json and restores its
// dependencies into the packages folder.
using System.Collections.Generic;
using System.IO;
using System.IO.Abstractions;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using NuGet.Configuration;
using UiPath.Models;
using UiPath.NuGet;
using UiPath.Shared;

namespace UiPath.Project
{
    public static class WorkflowProjectConstants
    {
        public const string ProjectJson = "project.json";

        /// <summary>The lib folder of a packed project for each target framework.</summary>
        public static string FrameworkFolder(TargetFramework targetFramework) => targetFramework switch
        {
            TargetFramework.Legacy => "net45",
            TargetFramework.Windows => "net6.0-windows7.0",
            _ => "net6.0",
        };

        public static string GetProjectJsonPath(string packageFolder, TargetFramework targetFramework) =>
            Path.Combine(packageFolder, "lib", FrameworkFolder(targetFramework), ProjectJson);
    }

    public sealed class WorkflowProject
    {
        public string Name { get; init; }
        public string ProjectDirectory { get; init; }
        public string Description { get; init; }
        public string Version { get; init; }
        public TargetFramework TargetFramework { get; init; }
        public IReadOnlyList<Package> Dependencies { get; init; }
        public IReadOnlyList<string> WebServicesAssemblies { get; init; }

        /// <summary>Reads project.json: name, description, projectVersion, targetFramework, dependencies, webServices.</summary>
        public static WorkflowProject Read(IFileSystem fileSystem, string projectFile, IReadOnlyDictionary<string, string> latestPackages)
        {
            var json = JObject.Parse(fileSystem.File.ReadAllText(projectFile));
            var directory = fileSystem.Path.GetDirectoryName(fileSystem.Path.GetFullPath(projectFile));
            return new WorkflowProject
            {
                Name = (string)json["name"] ?? fileSystem.Path.GetFileName(directory),
                ProjectDirectory = directory,
                Description = (string)json["description"],
                Version = (string)json["projectVersion"],
                TargetFramework = System.Enum.TryParse<TargetFramework>((string)json["targetFramework"], true, out var framework) ? framework : TargetFramework.Legacy,
                Dependencies = (json["dependencies"] as JObject)?.Properties()
                    .Select(p => new Package(p.Name, ((string)p.Value).IsNullOrWhiteSpace() && latestPackages.TryGetValue(p.Name, out var latest) ? latest : (string)p.Value))
                    .ToList() ?? [],
                WebServicesAssemblies = json["webServices"]?.Select(a => fileSystem.Path.Combine(directory, (string)a)).ToList() ?? [],
            };
        }

        public Task<InstallResult> Restore(IPackageManager packageManager, IEnumerable<PackageSource> sources, CancellationToken ct) =>
            packageManager.Install(Dependencies, sources, UiPathUtils.ConfiguredPackagesFolder, TargetFramework, ct: ct);
    }

    public sealed class WorkflowProjectRepository(IFileSystem fileSystem)
    {
        private readonly IFileSystem _fileSystem = fileSystem ?? new FileSystem();

        /// <summary>Finds the project.json in the folder; null when there is none and suppressThrow is set.</summary>
        public Task<WorkflowProject> Lookup(string directory, bool suppressThrow, Dictionary<string, string> latestPackages)
        {
            var projectFile = _fileSystem.Path.Combine(directory, WorkflowProjectConstants.ProjectJson);
            if (_fileSystem.File.Exists(projectFile))
                return Task.FromResult(WorkflowProject.Read(_fileSystem, projectFile, latestPackages));
            return suppressThrow ? Task.FromResult<WorkflowProject>(null) : throw new FileNotFoundException("No project.json found.", projectFile);
        }
    }
}
