// Stand-in for the maker's robot-service API: the request types, the operation contracts and the proxy
// factories. The proxies reach RobotServiceStandIn in this process instead of the service over IPC.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NuGet.Configuration;
using UiPath.CoreIpc;
using UiPath.Models;
using UiPath.Service.Api.Communication;

namespace UiPath.CoreIpc
{
    public record Message
    {
        public TimeSpan RequestTimeout { get; set; }
    }
}

namespace UiPath.Service.Api.Communication
{
    public sealed record StudioAgentMessage : Message;

    public sealed record RunJobRequest(JobModel Job) : Message;

    public sealed class RunJobResult
    {
        public Exception Exception { get; init; }
        public Guid SuspendedId { get; init; }
        public string SerializedOutput { get; init; }
    }
}

namespace UiPath.Service.Api
{
    public enum RunningJobHandling { None, Wait, Terminate }

    public sealed record DisconnectFromServerParameters(RunningJobHandling RunningJobHandling);

    public sealed record ConnectToServerParameters(string Url, string MachineKey);

    public sealed record ConnectWithClientCredentialsParameters(string Url, string ClientId, string ClientSecret);

    public sealed record InstallProcessFromCommandLineArgs(string ProcessName, string FolderPath) : Message;

    public sealed record SignInRequest(string Url) : Message;

    public sealed class GetProcessForCommandLineArgs(string packageOrProcessName, string folderPath, bool onlyUseLatestPackageVersion)
    {
        public string PackageOrProcessName { get; } = packageOrProcessName;
        public string FolderPath { get; } = folderPath;
        public bool OnlyUseLatestPackageVersion { get; } = onlyUseLatestPackageVersion;
    }

    public readonly record struct UserInfo(string UserName);

    public sealed record Tenant(string Name);

    public interface IStudioOperations
    {
        Task<string[]> GetPackageSources(StudioAgentMessage message);
        Task<PublishedProcess> GetProcessForCommandLine(GetProcessForCommandLineArgs args);
        Task InstallProcessFromCommandLine(InstallProcessFromCommandLineArgs args);
        Task<RunJobResult> RunJob(RunJobRequest request);
        Task StopJob(Guid jobId);
    }

    public interface ISettingsOperations
    {
        Task ConnectToServer(ConnectToServerParameters parameters);
        Task ConnectWithClientCredentials(ConnectWithClientCredentialsParameters parameters);
        Task DisconnectFromServer(DisconnectFromServerParameters parameters);
        Task FlushLogs(Message message);
        Task FlushTelemetry();
    }

    public interface IUserOperationsCallback;

    public interface IUserOperations
    {
        Task SignOut();
    }

    public interface IInteractiveConnectFlow
    {
        Task<UserInfo?> SignIn(SignInRequest request);
        Task<IEnumerable<Tenant>> GetTenants();
        Task ConnectToOrchestrator(Tenant tenant);
    }

    public static class StudioOperationsProxyFactory
    {
        public static IStudioOperations Create() => new RobotServiceStandIn();
    }

    public static class SettingsProxyFactory
    {
        public static ISettingsOperations Create() => new RobotServiceStandIn();
    }

    public static class UserOperationsProxyFactory
    {
        public static IUserOperations Create(IUserOperationsCallback callback) => new RobotServiceStandIn();
    }

    public static class InteractiveConnectFlowFactory
    {
        public static IInteractiveConnectFlow Create(IUserOperationsCallback callback) => new RobotServiceStandIn();
    }

    public static class ServicePackageSources
    {
        public static async Task<IEnumerable<PackageSource>> GetServiceActivitySources(IStudioOperations operations, StudioAgentMessage message) =>
            (await operations.GetPackageSources(message)).Select(source => new PackageSource(source)).ToList();
    }
}
