/*
 * Builds the JobModel that the command line hands to the robot service, from either a job file or
 * a process the service has resolved. A .nupkg job file is read with NuGet, installed into the
 * configured packages folder and pointed at its project file there. Any other file is treated as
 * part of a workflow project, which is found from the file's folder and restored in place. Also
 * provides quote trimming for paths and input-argument JSON parsing that falls back to Newtonsoft
 * when System.Text.Json rejects the text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Abstractions;
using System.Linq;
using System.Threading;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NuGet.Configuration;
using NuGet.Protocol;
using UiPath.Models;
using UiPath.NuGet;
using UiPath.Project;
using UiPath.Robot.Core;
using UiPath.Robot.Core.Properties;
using UiPath.Service.Api;
using UiPath.Shared;
using UiPath.Shared.Configuration;
using UiPath.Shared.Telemetry;
using Package = UiPath.NuGet.Package;
using PackageInfo = NuGet.Protocol.LocalPackageInfo;
using ProjectFramework = UiPath.Shared.TargetFramework;

namespace UiPath.CommandLine;

internal static class CommandLineAppHelpers
{
    public static async System.Threading.Tasks.Task<JobModel> GenerateJobModel(
        ExecuteVerb args,
        IEnumerable<PackageSource> sources,
        CancellationToken ct = default)
    {
        var model = new JobModel
        {
            SettingsOverrides =
            {
                PipOverrides = new PipOverrides(args.Session)
            },
            FolderPath = args.FolderPath,
            InitiatedBy = JobSource.CommandLine,
            InternalArguments = JobModelUtils.ConvertJsonToStringDictionary(args.InternalArguments),
            InputArguments = GetParsedInputArguments(args.InputArguments)
        };

        // Guid.Parse throws FormatException when the resume ID is not a valid GUID.
        if (!args.ResumeInstanceId.IsNullOrWhiteSpace())
        {
            model.ResumeInstanceId = Guid.Parse(args.ResumeInstanceId);
        }

        var packageManager = new PackageManager();
        var jobFilePath = Path.GetFullPath(args.JobFile);
        // The comparison is case-sensitive, so only the exact ".nupkg" extension takes the package
        // branch.
        if (Path.GetExtension(jobFilePath) == ".nupkg")
        {
            var services = new ServiceCollection().ForwardLoggingToTrace();
            await using var sp = services.BuildServiceProvider();
            var logger = sp.GetRequiredService<ILogger<CustomLoggingCategories.NuGet>>();
            var packageInfo = LocalFolderUtility.GetPackage(new Uri(jobFilePath), new ExtensionsLogger(logger));
            var projectName = packageInfo.Identity.Id;
            var projectVersion = packageInfo.Identity.Version.ToString();
            // Uses the target framework of the first dependency group; First throws when the
            // nuspec declares no groups.
            var projectTargetFramework = packageInfo.Nuspec.GetDependencyGroups().First().TargetFramework.GetTargetFramework();
            // The project file is located inside the installed package folder for this ID and
            // version, not next to the .nupkg.
            var projectFilePath = GetProjectFilePath(projectName, projectVersion, projectTargetFramework);
            model.WorkflowFile = new (Path.GetFileName(projectFilePath));
            model.ProjectName = projectName;
            model.RootProjectDirectory = Path.GetDirectoryName(projectFilePath);
            model.EntryPointPath = args.EntryPointPath;
            try
            {
                var projectInstaller = new ProjectInstaller(packageManager, logger);
                // The folder holding the .nupkg is added as a local source, so the package itself
                // can be found alongside the given sources.
                var installProjectCommand = CreateInstallProjectCommand(packageInfo, Path.GetDirectoryName(jobFilePath), sources.ToArray(), projectTargetFramework);
                model.InstallResult = (await projectInstaller.Install(installProjectCommand)).InstallResult;
            }
            catch (Exception e)
            {
                // Rethrows with the full exception text, stack included, as the message so the
                // command line prints the whole chain.
                throw new Exception(e.ToString());
            }
        }
        else
        {
            // Lookup searches from the job file's folder, with suppressThrow making a missing
            // project come back as null, which is handled just below.
            var repository = new WorkflowProjectRepository(fileSystem: null);
            var project =
                await repository.Lookup(Path.GetDirectoryName(jobFilePath), suppressThrow: true,
                    await GetLatestPackages(packageManager));
            if (project == null)
            {
                throw new Exception(Resources.ProjectNotFoundForXaml);
            }

            // Only projects targeting Windows are run from a job file; other frameworks are
            // rejected here.
            if (project.TargetFramework != ProjectFramework.Windows)
            {
                throw new Exception(Resources.NetCoreProjectsNotFullySupported);
            }

            model.InstallResult =
                (await project.Restore(packageManager, sources, ct)).IncludingAssemblies(project.WebServicesAssemblies);
            // The workflow path is made relative to the project, for example project /p with job
            // file /p/sub/Main.xaml gives sub/Main.xaml.
            model.WorkflowFile = new(Path.GetRelativePath(project.ProjectDirectory, jobFilePath));
            model.ProjectName = project.Name;
            model.RootProjectDirectory = project.ProjectDirectory;
        }

        return model;
    }

    public static JobModel GenerateJobModel(PublishedProcess process, ExecuteVerb args, bool usePackage)
        => JobModelUtils.
            BuildJobModelFromProcess(
            process: process,
            initiatedBy: JobSource.CommandLine,
            inputArguments: GetParsedInputArguments(args.InputArguments),
            internalArguments: args.InternalArguments,
            settingsOverrides: new()
            {
                PipOverrides = new PipOverrides(args.Session)
            }, onlyUseLatestPackageVersion: usePackage, entryPointPath: args.EntryPointPath);
    
    /// <summary>
    /// Strips leading and trailing double and single quotes, for example "'C:\a b.xaml'" becomes
    /// C:\a b.xaml; null and empty strings are returned unchanged.
    /// </summary>
    public static string TrimFilePath(string filePath)
        => string.IsNullOrEmpty(filePath) ? filePath : filePath.Trim('"', '\'');

    private static InstallProjectCommand CreateInstallProjectCommand(
        PackageInfo packageInfo,
        string sourceFolderPath,
        PackageSource[] sources,
        ProjectFramework targetFramework)
    {
        var package = new Package(packageInfo.Identity.Id, packageInfo.Identity.Version.ToString());
        var projectSources = new ProjectPackageSources(localSources: new[] { new PackageSource(sourceFolderPath) }, sources);
        var packagesFolderPath = UiPathUtils.ConfiguredPackagesFolder;
        return new InstallProjectCommand(package, projectSources, packagesFolderPath, targetFramework);
    }

    private static string GetProjectFilePath(string packageId, string packageVersion, ProjectFramework targetFramework)
    {
        var packageFolderPath = InstallPackageCommand.GetPackageFolder(packageId, packageVersion, UiPathUtils.ConfiguredPackagesFolder);
        return WorkflowProjectConstants.GetProjectJsonPath(packageFolderPath, targetFramework);
    }

    /// <summary>
    /// If the local feed cannot be read, the error is traced and an empty map is used instead;
    /// ToDictionary throws if two packages share an ID.
    /// </summary>
    private static async System.Threading.Tasks.Task<Dictionary<string, string>> GetLatestPackages(IPackageManager packageManager)
    {
        IReadOnlyCollection<Package> packages;
        try
        {
            packages = await packageManager.GetLatestPackages(UserConfiguration.DeployedLocalActivityFeed);
        }
        catch (Exception ex)
        {
            ex.Trace();
            packages = new List<Package>();
        }
        return packages.ToDictionary(k => k.Id, v => v.Version);
    }

    /// <summary>
    /// The first attempt uses the direct conversion; when it throws System.Text.Json's
    /// JsonException, Newtonsoft parses the more lenient input, such as single-quoted strings, and
    /// compact JSON is converted again.
    /// </summary>
    private static Dictionary<string, string> GetParsedInputArguments(string inputArguments)
    {
        try
        {
            return JobModelUtils.ConvertJsonToStringDictionary(inputArguments);
        }
        catch (System.Text.Json.JsonException)
        {
            inputArguments = JObject.Parse(inputArguments).ToString(Formatting.None);
            return JobModelUtils.ConvertJsonToStringDictionary(inputArguments);
        }
    }
}
