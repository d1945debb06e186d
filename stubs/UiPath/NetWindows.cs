// Plain stand-ins for Windows-only helpers: the Studio packer (packs a project folder into a .nupkg with
// the NuGet client libraries), the administrator check (a privileged process), the driver tracing switch
// and the child-session (PiP) registration (both kept as flags in the robot stand-in's state file).
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Abstractions;
using System.Linq;
using NuGet.Frameworks;
using NuGet.Packaging;
using NuGet.Packaging.Core;
using NuGet.Versioning;
using UiPath.Project;
using UiPath.Service.Api;

namespace UiPath.CommandLine.NetWindows
{
    public sealed class StudioCliWrapper
    {
        /// <summary>Packs the project (its project.json or folder) into destinationFolder; returns the exit code.</summary>
        public int PackProject(string projectFilePath, string destinationFolder, string version)
        {
            var projectFile = Directory.Exists(projectFilePath) ? Path.Combine(projectFilePath, WorkflowProjectConstants.ProjectJson) : projectFilePath;
            var project = WorkflowProject.Read(new FileSystem(), projectFile, new Dictionary<string, string>());
            var frameworkFolder = WorkflowProjectConstants.FrameworkFolder(project.TargetFramework);
            var builder = new PackageBuilder
            {
                Id = project.Name,
                Version = NuGetVersion.Parse(version ?? project.Version ?? "1.0.0"),
                Description = project.Description ?? project.Name,
            };
            builder.Authors.Add(Environment.UserName);
            builder.DependencyGroups.Add(new PackageDependencyGroup(NuGetFramework.Parse(frameworkFolder),
                project.Dependencies.Select(d => new PackageDependency(d.Id, VersionRange.Parse(d.Version)))));
            foreach (var file in Directory.EnumerateFiles(project.ProjectDirectory, "*", SearchOption.AllDirectories))
                builder.Files.Add(new PhysicalPackageFile
                {
                    SourcePath = file,
                    TargetPath = Path.Combine("lib", frameworkFolder, Path.GetRelativePath(project.ProjectDirectory, file)),
                });
            Directory.CreateDirectory(destinationFolder);
            var packagePath = Path.Combine(destinationFolder, $"{builder.Id}.{builder.Version.ToNormalizedString()}.nupkg");
            using var stream = new MemoryStream();
            builder.Save(stream);
            File.WriteAllBytes(packagePath, stream.ToArray());
            Console.WriteLine(packagePath);
            return 0;
        }
    }

    public static class DriverTracingUtils
    {
        public static void SetDriverTracing(bool enable) => RobotServiceStandIn.Update(s => s.DriverTracing = enable);
    }

    public static class WindowsIdentityUtils
    {
        public static bool CurrentUserIsAdministrator => Environment.IsPrivilegedProcess;
    }
}

namespace UiPath.ChildSession.Client.Helpers
{
    public static class RegisterChildSession
    {
        public static void EnableChildSession() => RobotServiceStandIn.Update(s => s.ChildSession = true);

        public static void DisableChildSession() => RobotServiceStandIn.Update(s => s.ChildSession = false);
    }
}
