// Stand-in for the maker's NuGet wrapper: finds packages in feeds and installs them, with their
// dependencies, into a packages folder through the NuGet client libraries.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using NuGet.Common;
using NuGet.Configuration;
using NuGet.Frameworks;
using NuGet.Packaging;
using NuGet.Packaging.Core;
using NuGet.Packaging.Signing;
using NuGet.Protocol;
using NuGet.Protocol.Core.Types;
using NuGet.Versioning;
using UiPath.Models;
using UiPath.Project;
using UiPath.Shared.Telemetry;
using TargetFramework = UiPath.Shared.TargetFramework;

namespace UiPath.NuGet
{
    /// <summary>A package id with a version or a version range.</summary>
    public sealed record Package(string Id, string Version);

    public interface IPackageManager
    {
        Task<IReadOnlyCollection<Package>> GetLatestPackages(string feed);

        Task<InstallResult> Install(IEnumerable<Package> packages, IEnumerable<PackageSource> sources, string packagesFolder,
            TargetFramework targetFramework, ILogger logger = null, CancellationToken ct = default);
    }

    public sealed class PackageManager : IPackageManager
    {
        private readonly SourceCacheContext _cache = new();

        /// <summary>The newest version of each package in a local folder feed.</summary>
        public Task<IReadOnlyCollection<Package>> GetLatestPackages(string feed) =>
            Task.FromResult<IReadOnlyCollection<Package>>(LocalFolderUtility.GetPackagesV2(feed, NullLogger.Instance)
                .GroupBy(p => p.Identity.Id, StringComparer.OrdinalIgnoreCase)
                .Select(g => g.MaxBy(p => p.Identity.Version).Identity)
                .Select(i => new Package(i.Id, i.Version.ToNormalizedString()))
                .ToList());

        public async Task<Package> FindLatest(string id, IEnumerable<PackageSource> sources, CancellationToken ct = default)
        {
            var found = await Find(id, sources, NullLogger.Instance, ct);
            return found.Count == 0 ? null : new Package(id, found.Max(f => f.Version).ToNormalizedString());
        }

        /// <summary>Installs each package (the lowest version its range allows) and its dependencies for the framework.</summary>
        public async Task<InstallResult> Install(IEnumerable<Package> packages, IEnumerable<PackageSource> sources, string packagesFolder,
            TargetFramework targetFramework, ILogger logger = null, CancellationToken ct = default)
        {
            logger ??= NullLogger.Instance;
            var resolver = new VersionFolderPathResolver(packagesFolder);
            var framework = NuGetFramework.Parse(WorkflowProjectConstants.FrameworkFolder(targetFramework));
            var folders = new List<string>();
            var pending = new Queue<Package>(packages);
            while (pending.TryDequeue(out var package))
            {
                var found = await Find(package.Id, sources, logger, ct);
                var version = VersionRange.Parse(package.Version).FindBestMatch(found.Select(f => f.Version))
                    ?? throw new InvalidOperationException($"Package {package.Id} {package.Version} was not found in the package sources.");
                var folder = resolver.GetInstallPath(package.Id, version);
                if (folders.Contains(folder))
                    continue;
                folders.Add(folder);
                var identity = new PackageIdentity(package.Id, version);
                if (!File.Exists(resolver.GetNupkgMetadataPath(package.Id, version)))
                {
                    using var downloader = await found.First(f => f.Version == version).Resource.GetPackageDownloaderAsync(identity, _cache, logger, ct);
                    var context = new PackageExtractionContext(PackageSaveMode.Defaultv3, XmlDocFileSaveMode.None,
                        ClientPolicyContext.GetClientPolicy(NullSettings.Instance, logger), logger);
                    await PackageExtractor.InstallFromSourceAsync(identity, downloader, resolver, context, ct);
                }

                var groups = new NuspecReader(resolver.GetManifestFilePath(package.Id, version)).GetDependencyGroups().ToList();
                var group = NuGetFrameworkUtility.GetNearest(groups, framework, g => g.TargetFramework) ?? groups.FirstOrDefault();
                foreach (var dependency in group?.Packages ?? [])
                    pending.Enqueue(new Package(dependency.Id, dependency.VersionRange.ToNormalizedString()));
            }

            return new InstallResult(folders, []);
        }

        private async Task<List<(NuGetVersion Version, FindPackageByIdResource Resource)>> Find(
            string id, IEnumerable<PackageSource> sources, ILogger logger, CancellationToken ct)
        {
            var found = new List<(NuGetVersion, FindPackageByIdResource)>();
            foreach (var source in sources)
            {
                var resource = await Repository.Factory.GetCoreV3(source).GetResourceAsync<FindPackageByIdResource>(ct);
                found.AddRange((await resource.GetAllVersionsAsync(id, _cache, logger, ct)).Select(v => (v, resource)));
            }

            return found;
        }
    }

    public sealed class ProjectPackageSources(PackageSource[] localSources, PackageSource[] sources)
    {
        public IEnumerable<PackageSource> All => localSources.Concat(sources);
    }

    public sealed record InstallProjectCommand(Package Package, ProjectPackageSources Sources, string PackagesFolder, TargetFramework TargetFramework);

    public sealed record InstallProjectResult(InstallResult InstallResult);

    public sealed class ProjectInstaller(PackageManager packageManager, Microsoft.Extensions.Logging.ILogger<CustomLoggingCategories.NuGet> logger)
    {
        public async Task<InstallProjectResult> Install(InstallProjectCommand command) =>
            new(await packageManager.Install([command.Package], command.Sources.All, command.PackagesFolder,
                command.TargetFramework, new ExtensionsLogger(logger)));
    }

    public static class InstallPackageCommand
    {
        public static string GetPackageFolder(string id, string version, string packagesFolder) =>
            new VersionFolderPathResolver(packagesFolder).GetInstallPath(id, NuGetVersion.Parse(version));
    }

    /// <summary>Hands NuGet's log messages on to a Microsoft.Extensions.Logging logger.</summary>
    public sealed class ExtensionsLogger(Microsoft.Extensions.Logging.ILogger logger) : LoggerBase
    {
        public override void Log(ILogMessage message) =>
            Microsoft.Extensions.Logging.LoggerExtensions.Log(logger, message.Level switch
            {
                LogLevel.Error => Microsoft.Extensions.Logging.LogLevel.Error,
                LogLevel.Warning => Microsoft.Extensions.Logging.LogLevel.Warning,
                LogLevel.Debug or LogLevel.Verbose => Microsoft.Extensions.Logging.LogLevel.Debug,
                _ => Microsoft.Extensions.Logging.LogLevel.Information,
            }, message.Message);

        public override Task LogAsync(ILogMessage message)
        {
            Log(message);
            return Task.CompletedTask;
        }
    }
}
