// Plain stand-in for the robot service and the sign-in service that the proxies reach. It keeps its state
// (server connection, signed-in user and tenants, package sources, installed processes, jobs) in
// ~/.robot-standin/robot-service.json, so that one run sees what an earlier one did, and writes its log
// lines into ~/.robot-standin/Logs. It talks to no server and runs no workflow: connecting records the
// address, signing in signs in the current user, and a job whose workflow file exists finishes at once
// with its input arguments as its output; a workflow with a <Persist> element suspends its job instead,
// until a run with its id as the resume id finishes it. Tenants come from the sign-in address (https://host/org/tenant)
// or, for https://host/org, from the "Tenants" list of the state file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NuGet.Configuration;
using NuGet.Packaging;
using UiPath.CoreIpc;
using UiPath.Models;
using UiPath.NuGet;
using UiPath.Project;
using UiPath.Service.Api.Communication;
using UiPath.Shared;

namespace UiPath.Service.Api
{
    public sealed class RobotServiceStandIn : IStudioOperations, ISettingsOperations, IUserOperations, IInteractiveConnectFlow
    {
        public static string StatePath => Path.Combine(UiPathUtils.StandInFolder, "robot-service.json");

        /// <summary>A folder feed that stands in for the server's packages; it is the default package source.</summary>
        public static string FeedFolder => Path.Combine(UiPathUtils.StandInFolder, "Feed");

        public sealed class State
        {
            public string ServerUrl { get; set; }
            public string ConnectedWith { get; set; }
            public string SignedInUser { get; set; }
            public string SignInUrl { get; set; }
            public List<string> Tenants { get; set; } = [];
            public List<string> PackageSources { get; set; }
            public List<PublishedProcess> Processes { get; set; } = [];
            public List<JobRecord> Jobs { get; set; } = [];
            public bool DriverTracing { get; set; }
            public bool ChildSession { get; set; }
        }

        public sealed record JobRecord(Guid Id, string ProjectName, string State, DateTime Finished, Guid SuspendedId = default);

        public static T Update<T>(Func<State, T> change)
        {
            var state = File.Exists(StatePath) ? JsonConvert.DeserializeObject<State>(File.ReadAllText(StatePath)) : new State();
            state.PackageSources ??= [FeedFolder];
            var result = change(state);
            Directory.CreateDirectory(FeedFolder);
            File.WriteAllText(StatePath, JsonConvert.SerializeObject(state, Formatting.Indented));
            return result;
        }

        public static Task Update(Action<State> change) => Task.FromResult(Update(s => { change(s); return 0; }));

        private static Uri ServerUri(string url) =>
            Uri.TryCreate(url, UriKind.Absolute, out var uri) && uri.Scheme is "http" or "https"
                ? uri
                : throw new ArgumentException($"'{url}' is not a server address (http or https).");

        private static string[] Segments(string url) => new Uri(url).Segments.Select(s => s.Trim('/')).Where(s => s != "").ToArray();

        private static void Connect(State state, string url, string connectedWith)
        {
            var uri = ServerUri(url);
            if (state.ServerUrl != null)
                throw new InvalidOperationException($"The robot is already connected to {state.ServerUrl}.");
            (state.ServerUrl, state.ConnectedWith) = (uri.ToString(), connectedWith);
            RobotLog.Write("INFO", $"Connected to {uri} with {connectedWith}.");
        }

        private static void RequireConnection(State state)
        {
            if (state.ServerUrl == null)
                throw new InvalidOperationException("The robot is not connected to a server.");
        }

        public Task ConnectToServer(ConnectToServerParameters parameters) =>
            Update(s => Connect(s, parameters.Url, "a machine key"));

        public Task ConnectWithClientCredentials(ConnectWithClientCredentialsParameters parameters) =>
            parameters.ClientSecret.IsNullOrWhiteSpace()
                ? throw new ArgumentException("A client secret is needed with the client id.")
                : Update(s => Connect(s, parameters.Url, $"client id {parameters.ClientId}"));

        public Task DisconnectFromServer(DisconnectFromServerParameters parameters) => Update(s =>
        {
            if (s.ServerUrl != null)
                RobotLog.Write("INFO", $"Disconnected from {s.ServerUrl} (running jobs: {parameters.RunningJobHandling}).");
            (s.ServerUrl, s.ConnectedWith) = (null, null);
        });

        public Task FlushLogs(Message message) => Update(_ => RobotLog.Write("INFO", "Logs flushed."));

        public Task FlushTelemetry() => Update(_ => RobotLog.Write("INFO", "Telemetry flushed."));

        public Task<string[]> GetPackageSources(StudioAgentMessage message) => Task.FromResult(Update(s => s.PackageSources.ToArray()));

        private static async Task<PublishedProcess> InstallLatest(string packageId, string folderPath)
        {
            var sources = Update(s =>
            {
                RequireConnection(s);
                return s.PackageSources.Select(source => new PackageSource(source)).ToList();
            });
            var manager = new PackageManager();
            var package = await manager.FindLatest(packageId, sources)
                ?? throw new InvalidOperationException($"No package '{packageId}' is in the package sources.");
            await manager.Install([package], sources, UiPathUtils.ConfiguredPackagesFolder, TargetFramework.Windows);
            var folder = InstallPackageCommand.GetPackageFolder(package.Id, package.Version, UiPathUtils.ConfiguredPackagesFolder);
            var group = new NuspecReader(Directory.GetFiles(folder, "*.nuspec")[0]).GetDependencyGroups().FirstOrDefault();
            return new PublishedProcess
            {
                Name = packageId, FolderPath = folderPath, PackageId = package.Id, PackageVersion = package.Version,
                TargetFramework = group?.TargetFramework.GetTargetFramework() ?? TargetFramework.Legacy,
            };
        }

        public async Task InstallProcessFromCommandLine(InstallProcessFromCommandLineArgs args)
        {
            var process = await InstallLatest(args.ProcessName, args.FolderPath);
            await Update(s =>
            {
                s.Processes.RemoveAll(p => p.Name.Equals(process.Name, StringComparison.OrdinalIgnoreCase) && p.FolderPath == process.FolderPath);
                s.Processes.Add(process);
                RobotLog.Write("INFO", $"Installed process {process.Name} {process.PackageVersion}.");
            });
        }

        public async Task<PublishedProcess> GetProcessForCommandLine(GetProcessForCommandLineArgs args) =>
            args.OnlyUseLatestPackageVersion
                ? await InstallLatest(args.PackageOrProcessName, args.FolderPath)
                : Update(s =>
                {
                    RequireConnection(s);
                    return s.Processes.FirstOrDefault(p => p.Name.Equals(args.PackageOrProcessName, StringComparison.OrdinalIgnoreCase)
                                                           && (args.FolderPath == null || p.FolderPath == args.FolderPath))
                           ?? throw new InvalidOperationException($"The process '{args.PackageOrProcessName}' is not installed.");
                });

        public Task<RunJobResult> RunJob(RunJobRequest request) => Task.FromResult(Update(s =>
        {
            var job = request.Job;
            RobotLog.Write("INFO", $"Job {job.Id} ({job.ProjectName}) started.");
            var exception = CheckJob(s, job, out var waits);
            var suspendedId = waits && exception == null ? job.Id : default;
            if (exception == null)
                s.Jobs.RemoveAll(j => j.SuspendedId == job.ResumeInstanceId);
            s.Jobs.Add(new(job.Id, job.ProjectName, exception == null ? (waits ? "Suspended" : "Successful") : "Faulted", DateTime.Now, suspendedId));
            RobotLog.Write(exception == null ? "INFO" : "ERROR",
                $"Job {job.Id} ({job.ProjectName}) {(exception == null ? (waits ? "suspended" : "finished") : "faulted: " + exception.Message)}");
            return new RunJobResult
            {
                Exception = exception,
                SuspendedId = suspendedId,
                SerializedOutput = exception == null ? JsonConvert.SerializeObject(job.InputArguments ?? new()) : null,
            };
        }));

        /// <summary>A resumed job must have been suspended; the workflow (or the project's entry point) must exist.
        /// A workflow that is not resumed waits when it holds a persistence element.</summary>
        private static Exception CheckJob(State state, JobModel job, out bool waits)
        {
            waits = false;
            if (job.ResumeInstanceId is { } id && !state.Jobs.Any(j => j.Id == id && j.State == "Suspended"))
                return new InvalidOperationException($"No suspended job has the id {id}.");
            var workflow = Path.Combine(job.RootProjectDirectory ?? "", job.WorkflowFile?.RelativePath ?? "");
            if (Path.GetFileName(workflow) == WorkflowProjectConstants.ProjectJson && File.Exists(workflow))
                workflow = Path.Combine(job.RootProjectDirectory, job.EntryPointPath ?? (string)JObject.Parse(File.ReadAllText(workflow))["main"] ?? "Main.xaml");
            waits = job.ResumeInstanceId == null && File.Exists(workflow) && File.ReadAllText(workflow).Contains("<Persist");
            return File.Exists(workflow) ? null : new FileNotFoundException($"The workflow file '{workflow}' was not found.", workflow);
        }

        public Task StopJob(Guid jobId) => Update(_ => RobotLog.Write("INFO", $"Stop requested for job {jobId}."));

        public Task<UserInfo?> SignIn(SignInRequest request)
        {
            var uri = ServerUri(request.Url);
            return Task.FromResult<UserInfo?>(Update(s =>
            {
                (s.SignedInUser, s.SignInUrl) = (Environment.UserName, uri.ToString());
                RobotLog.Write("INFO", $"User {s.SignedInUser} signed in at {uri}.");
                return new UserInfo(s.SignedInUser);
            }));
        }

        public Task<IEnumerable<Tenant>> GetTenants() => Task.FromResult(Update(s =>
        {
            if (s.SignedInUser == null)
                throw new InvalidOperationException("No user is signed in.");
            var segments = Segments(s.SignInUrl);
            return segments.Length >= 2 ? [new Tenant(segments[1])] : s.Tenants.Select(t => new Tenant(t)).ToList<Tenant>().AsEnumerable();
        }));

        public Task ConnectToOrchestrator(Tenant tenant) => Update(s =>
        {
            var organization = Segments(s.SignInUrl).FirstOrDefault();
            Connect(s, new Uri(new Uri(s.SignInUrl), $"/{(organization == null ? "" : organization + "/")}{tenant.Name}").ToString(), $"user {s.SignedInUser}");
        });

        public Task SignOut() => Update(s =>
        {
            RobotLog.Write("INFO", $"User {s.SignedInUser ?? throw new InvalidOperationException("No user is signed in.")} signed out.");
            s.SignedInUser = null;
        });
    }
}
