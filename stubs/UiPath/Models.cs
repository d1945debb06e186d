// Stand-in for the maker's job model library: the job description that the robot service runs, and the
// helpers that build it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using UiPath.NuGet;
using UiPath.Project;
using UiPath.Shared;

namespace UiPath.Models
{
    public enum JobSource { CommandLine }

    public sealed class PipOverrides(bool runInPiP)
    {
        public bool RunInPiP { get; } = runInPiP;
    }

    public sealed class SettingsOverrides
    {
        public PipOverrides PipOverrides { get; set; }
    }

    public sealed record WorkflowFile(string RelativePath);

    public sealed record InstallResult(IReadOnlyList<string> PackageFolders, IReadOnlyList<string> Assemblies)
    {
        public InstallResult IncludingAssemblies(IEnumerable<string> assemblies) =>
            this with { Assemblies = [.. Assemblies, .. assemblies] };
    }

    public sealed class PublishedProcess
    {
        public string Name { get; set; }
        public string FolderPath { get; set; }
        public string PackageId { get; set; }
        public string PackageVersion { get; set; }
        public TargetFramework TargetFramework { get; set; }
    }

    public sealed class JobModel
    {
        public Guid Id { get; } = Guid.NewGuid();
        public string ProjectName { get; set; }
        public SettingsOverrides SettingsOverrides { get; init; } = new();
        public string FolderPath { get; set; }
        public JobSource InitiatedBy { get; set; }
        public Dictionary<string, string> InternalArguments { get; set; }
        public Dictionary<string, string> InputArguments { get; set; }
        public Guid? ResumeInstanceId { get; set; }
        public WorkflowFile WorkflowFile { get; set; }
        public string RootProjectDirectory { get; set; }
        public string EntryPointPath { get; set; }
        public InstallResult InstallResult { get; set; }
    }

    public static class JobModelUtils
    {
        /// <summary>Reads a strict JSON object; values that are not strings keep their JSON text.</summary>
        public static Dictionary<string, string> ConvertJsonToStringDictionary(string json) =>
            json.IsNullOrWhiteSpace()
                ? new()
                : JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(json).ToDictionary(
                    pair => pair.Key,
                    pair => pair.Value.ValueKind == JsonValueKind.String ? pair.Value.GetString() : pair.Value.GetRawText());

        public static JobModel BuildJobModelFromProcess(PublishedProcess process, JobSource initiatedBy,
            Dictionary<string, string> inputArguments, string internalArguments, SettingsOverrides settingsOverrides,
            bool onlyUseLatestPackageVersion, string entryPointPath)
        {
            var packageFolder = InstallPackageCommand.GetPackageFolder(process.PackageId, process.PackageVersion, UiPathUtils.ConfiguredPackagesFolder);
            var projectFile = WorkflowProjectConstants.GetProjectJsonPath(packageFolder, process.TargetFramework);
            return new JobModel
            {
                ProjectName = process.Name,
                SettingsOverrides = settingsOverrides,
                FolderPath = process.FolderPath,
                InitiatedBy = initiatedBy,
                InputArguments = inputArguments,
                InternalArguments = ConvertJsonToStringDictionary(internalArguments),
                WorkflowFile = new(WorkflowProjectConstants.ProjectJson),
                RootProjectDirectory = System.IO.Path.GetDirectoryName(projectFile),
                EntryPointPath = entryPointPath,
            };
        }
    }
}
