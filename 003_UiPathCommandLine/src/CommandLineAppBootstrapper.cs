/*
 * Parses the command-line arguments into one action callback and runs the matching action method,
 * which talks to the robot service through two lazily created proxies and then reports an exit
 * code through StopApplicationExecution. Job execution resolves a job model from a file, a process
 * or a package, runs it through the studio proxy and maps the result to an exit code. Most other
 * actions wrap one service call in a try/catch that writes the exception to trace and stderr and
 * reports an error code. Output meant for callers, such as job output, the suspended ID or the
 * version, goes to stdout, and errors go to stderr.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;
using UiPath.ChildSession.Client.Helpers;
using UiPath.CommandLine.NetWindows;
using UiPath.CoreIpc;
using UiPath.Models;
using UiPath.NuGet;
using UiPath.Project;
using UiPath.Robot.Core;
using UiPath.Robot.Core.Properties;
using UiPath.Service.Api;
using UiPath.Service.Api.Communication;
using UiPath.Shared;
using UiPath.Shared.Configuration;
using UiPath.Shared.Threading;
using CommandLineParser = UiPath.CommandLine.CommandLineParser;

namespace UiPath.CommandLine
{
    /// <summary>
    /// Command-line host whose public DoAction_* methods are selected by
    /// CommandLineParser.DetermineCallback and given this instance.
    /// </summary>
    public sealed class CommandLineAppBootstrapper : AppBootstrapper
    {
        /// <summary>
        /// Reading either property creates the proxy on first use, so actions that never touch the
        /// service never open a connection.
        /// </summary>
        private IStudioOperations RobotProxy => _robotProxy.Value;
        private ISettingsOperations SettingsProxy => _settingsProxy.Value;

        private readonly Lazy<IStudioOperations> _robotProxy;
        private readonly Lazy<ISettingsOperations> _settingsProxy;

        /// <summary>
        /// Either proxy can be passed in, for example a test double; when an argument is null, the
        /// proxy is built by its factory on first use.
        /// </summary>
        public CommandLineAppBootstrapper(
            Lazy<IStudioOperations> studioOperations = default,
            Lazy<ISettingsOperations> settingsOperations = default)
            : base(true)
        {
            _robotProxy = studioOperations ?? new(() => StudioOperationsProxyFactory.Create());
            _settingsProxy = settingsOperations ?? new(() => SettingsProxyFactory.Create());
        }

        /// <summary>
        /// Execute starts the application, and the action itself runs later from the async void
        /// OnStartup.
        /// </summary>
        public static void Main()
        {
            new CommandLineAppBootstrapper().Execute();
            // Blocks the main thread forever so the process does not end when Execute returns;
            // ending the process is left to the exit paths the actions take.
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Exceptions are deliberately swallowed at this level, using <see cref="AppBootstrapper.StopApplicationWithError"/>.
        /// </summary>
        protected override async void OnStartup()
        {
            try
            {
                // Returns null when no action applies, for example for help or invalid arguments,
                // and then exitCode carries the code to stop with.
                var callBackMethod = CommandLineParser.DetermineCallback(Arguments, this, out var exitCode);
                if (callBackMethod != null)
                {
                    // Because OnStartup is async void, an exception thrown after this await can
                    // only be caught here, never by the caller.
                    await callBackMethod();
                }
                else
                {
                    StopApplicationExecution(exitCode);
                }
            }
            catch (Exception ex)
            {
                StopApplicationWithError(ex);
            }
        }

        /// <summary>
        /// Runs the pack synchronously and returns a completed task so it fits the same callback
        /// shape as the async actions.
        /// </summary>
        public Task DoAction_Pack(PackVerb argCommand)
        {
            var projectFilePath = CommandLineAppHelpers.TrimFilePath(argCommand.ProjectFilePath);
            var destinationFolder = CommandLineAppHelpers.TrimFilePath(argCommand.DestinationFolder);
            var studioCliWrapper = new StudioCliWrapper();
            var exitCode = studioCliWrapper.PackProject(projectFilePath, destinationFolder, argCommand.Version);
            StopApplicationExecution(exitCode);
            return Task.CompletedTask;
        }

        public async Task DoAction_LowLevelTracing(TraceVerb argCommand)
        {
            DriverTracingUtils.SetDriverTracing(argCommand.EnableLowLevelTracing);
            // Prints the resource message with the log folder path, creating that folder first if
            // needed.
            await Console.Out.WriteLineAsync(string.Format(Resources.DeprecatedServiceTracing, TraceUtils.EnsureLogFolderIsCreated()));
            StopApplicationExecution(ExitCodes.Success);
        }

        public Task DoAction_PiP(PiP argCommand)
        {
            try
            {
                // The admin check throws inside the try, so a non-admin user gets the same trace,
                // stderr and error-code path as a failed registration.
                if (!WindowsIdentityUtils.CurrentUserIsAdministrator)
                {
                    throw new UnauthorizedAccessException(Resources.AdministratorRightsNeeded);
                }

                if (argCommand.EnablePiP)
                {
                    RegisterChildSession.EnableChildSession();
                }
                else
                {
                    RegisterChildSession.DisableChildSession();
                }
            }
            catch (Exception ex)
            {
                ex.Trace();
                Console.Error.WriteLine(ex.ToString());
                StopApplicationExecution(ExitCodes.Error);
            }

            StopApplicationExecution(ExitCodes.Success);
            return Task.CompletedTask;
        }

        public async Task DoAction_Connect(ConnectVerb argCommand)
        {
            // With ForceReconnect, any current connection is dropped first without waiting for or
            // ending running jobs.
            if (argCommand.ForceReconnect)
            {
                await SettingsProxy.DisconnectFromServer(new DisconnectFromServerParameters(RunningJobHandling.None));
            } 
            
            // A machine key takes precedence over client credentials; when neither is given, no
            // connect call is made and the action still reports success.
            if (!argCommand.MachineKey.IsNullOrWhiteSpace())
            {
                await SettingsProxy.ConnectToServer(new ConnectToServerParameters(argCommand.UiPathServerUrl, argCommand.MachineKey));
            }
            else if (!argCommand.ClientId.IsNullOrWhiteSpace())
            {
                await SettingsProxy.ConnectWithClientCredentials(new ConnectWithClientCredentialsParameters(argCommand.UiPathServerUrl, argCommand.ClientId, argCommand.ClientSecret));
            }

            StopApplicationExecution(ExitCodes.Success);
        }

        public async Task DoAction_Disconnect(DisconnectVerb argCommand)
        {
            // The arms are tried in order, so Force wins when both flags are set: Force=true and
            // WaitForRunningJobs=true gives Terminate, and neither flag gives None.
            var param = new DisconnectFromServerParameters(argCommand switch
            {
                { Force: true }  => RunningJobHandling.Terminate,
                { WaitForRunningJobs: true }  => RunningJobHandling.Wait,
                _ => RunningJobHandling.None
            });

            await SettingsProxy.DisconnectFromServer(param);

            StopApplicationExecution(ExitCodes.Success);
        }

        public async Task DoAction_Flush(FlushLogsVerb arg)
        {
            try
            {
                // The timeout argument is in seconds; for example, 30 becomes a 30-second request
                // timeout for the flush call.
                var message = new Message { RequestTimeout = TimeSpan.FromSeconds(arg.Timeout) }; 
                await SettingsProxy.FlushLogs(message);
            }
            catch (Exception ex)
            {
                ex.Trace();
                Console.Error.WriteLine(ex.ToString());
                StopApplicationExecution(ExitCodes.Error);
            }

            StopApplicationExecution(ExitCodes.Success);
        }

        public async Task DoAction_FilterLogs(FilterLogsVerb args)
        {
            // Without an explicit directory, the default log folder is used and created if
            // missing.
            args.LogsDirectory ??= TraceUtils.EnsureLogFolderIsCreated();

            if (!Directory.Exists(args.LogsDirectory))
            {
                Console.WriteLine("Provided logs directory doesn't exist.");
                StopApplicationExecution(ExitCodes.Error);
            }
            
            // Missing bounds become DateTime.MinValue and MaxValue so the range is open on that
            // side; DateTime.Parse uses the current culture and throws FormatException on text it
            // cannot read.
            var startTime = args.StartTime != null ? DateTime.Parse(args.StartTime) : DateTime.MinValue;
            var endTime = args.EndTime != null ? DateTime.Parse(args.EndTime) : DateTime.MaxValue;

            if (startTime > endTime)
            {
                Console.WriteLine("A start-time greater than end-time can't be provided.");
                StopApplicationExecution(ExitCodes.Error);
            }

            // Turns a comma list into trimmed upper-case levels, for example "info, Error" into
            // INFO and ERROR; without the argument the list stays null.
            var logLevels = args.LogLevels?.Split(",").Select(logLevel => logLevel.Trim().ToUpper()).ToList();

            // File.Create creates the output file or overwrites it and writes UTF-8; otherwise
            // results go to standard output.
            var streamWriter = args.OutputFile != null
                ? new StreamWriter(File.Create(args.OutputFile), Encoding.UTF8)
                : new StreamWriter(Console.OpenStandardOutput());

            // Disposing the writer flushes buffered text and closes the stream under it once
            // filtering ends.
            using (streamWriter)
            {
                LogFilter.FilterLogs(new (
                    logsFolderPath: args.LogsDirectory,
                    outputFile: streamWriter,
                    logLevels: logLevels!,
                    startTime: startTime,
                    endTime: endTime,
                    includePattern: args.IncludePattern,
                    excludePattern: args.ExcludePattern,
                    useRegex: args.UseRegex));
            }
            
            StopApplicationExecution(ExitCodes.Success);
        }

        public async Task DoAction_Version(VersionVerb arg)
        {
            // Written without a trailing newline so scripts can capture the bare version string.
            Console.Write(AssemblyUtils.DeploymentVersion.ToString());
            StopApplicationExecution(ExitCodes.Success);
        }

        public async Task DoAction_Execute(ExecuteVerb argCommand)
        {
            switch (argCommand.ExecutionType)
            {
                case ExecuteVerb.Type.File:
                    // Quotes around the path are stripped before the existence check, so a quoted
                    // path is not reported as missing.
                    argCommand.JobFile = CommandLineAppHelpers.TrimFilePath(argCommand.JobFile);
                    if (!File.Exists(argCommand.JobFile))
                        throw new FileNotFoundException(string.Format(
                            Resources.ArgCommand_Execute_FileNotFound, argCommand.JobFile));
                    // Package sources are fetched from the service first because the file branch
                    // may need them to install or restore the project's dependencies.
                    var jobModel = await CommandLineAppHelpers.GenerateJobModel(argCommand, await ServicePackageSources.GetServiceActivitySources(RobotProxy, new StudioAgentMessage()));
                    await RunJob(jobModel);
                    break;
                case ExecuteVerb.Type.Process:
                    await InternalDoActionProcess(argCommand, usePackage: false);
                    break;
                case ExecuteVerb.Type.Package:
                    await InternalDoActionProcess(argCommand, usePackage: true);
                    break;
            }
        }

        internal async Task InternalDoActionProcess(ExecuteVerb args, bool usePackage)
        {
            // For packages, the package ID is looked up and only the latest package version is
            // accepted; for processes, the process name is looked up with that restriction off.
            var process = await RobotProxy.GetProcessForCommandLine(new GetProcessForCommandLineArgs(
                packageOrProcessName: usePackage ? args.PackageId : args.ProcessName,
                folderPath: args.FolderPath,
                onlyUseLatestPackageVersion: usePackage));
            var jobModel = CommandLineAppHelpers.GenerateJobModel(process, args, usePackage);
            await RunJob(jobModel);
        }

        /// <summary>
        /// Runs the job through the service and turns the result into console output plus an exit
        /// code: UiPathException on failure, Suspended with an ID, or Success with the serialized
        /// output.
        /// </summary>
        private async Task RunJob(JobModel jobModel)
        {
            // Setting Cancel keeps Ctrl+C from ending the process at once; instead a stop request
            // for this job is sent, and that task is not awaited, only traced on error.
            Console.CancelKeyPress += (_, args) =>
            {
                args.Cancel = true;
                RobotProxy.StopJob(jobModel.Id).TraceError();
            };
            TraceUtils.TracePerformanceEvent("CommandLine RunJob started. Client starting job.");
            var runJobResult = await RobotProxy.RunJob(new(jobModel));
            TraceUtils.TracePerformanceEvent("CommandLine RunJob finished. Client finished job.");

            if (runJobResult.Exception != null)
            {
                Trace.TraceError(runJobResult.Exception.ToString());
                // The exception text is prefixed with the project name so stderr shows which
                // project failed.
                Console.Error
                    .Write($"{jobModel.ProjectName}: {runJobResult.Exception}");
                StopApplicationExecution(ExitCodes.UiPathException);
            }
            else
            {
                // A non-default SuspendedId means the job paused; its ID is written as a JSON
                // object with one SuspendedID property so a caller can resume it later.
                if (runJobResult.SuspendedId != default)
                {
                    var serializedSuspendedAction =
                        JsonParser.SerializeObject(
                            new { SuspendedID = runJobResult.SuspendedId.ToString() });
                    Console.Write(serializedSuspendedAction);
                    StopApplicationExecution(ExitCodes.Suspended);
                }
                else
                {
                    // A null output becomes an empty string, so stdout stays empty rather than
                    // failing.
                    Console.Write(runJobResult.SerializedOutput ?? string.Empty);
                    StopApplicationExecution(ExitCodes.Success);
                }
            }
        }

        public async Task DoAction_InstallProcess(InstallProcessVerb arg)
        {
            try
            {
                // Installing can take longer than a normal request, so the timeout comes from the
                // configured install-package setting.
                var installProcessFromCommandLine = new InstallProcessFromCommandLineArgs(arg.ProcessName, arg.FolderPath)
                {
                    RequestTimeout = Settings.InstallPackageTimeout
                };
                await RobotProxy.InstallProcessFromCommandLine(installProcessFromCommandLine);
            }
            catch (Exception ex)
            {
                ex.Trace();
                Console.Error.WriteLine(ex.ToString());
                StopApplicationExecution(ExitCodes.Error);
            }
            StopApplicationExecution(ExitCodes.Success);
        }

        public async Task DoAction_InteractiveSignIn(SignInVerb arg)
        {
            try
            {
                var callback = new DummyUserOperationsCallback();
                var interactiveConnectFlow = InteractiveConnectFlowFactory.Create(callback);
                var userInfo = await interactiveConnectFlow.SignIn(new(arg.ServiceUrl) { RequestTimeout = TimeSpan.FromSeconds(arg.Timeout) });
                // A null user from the sign-in flow is treated as the sign-in timing out.
                if (userInfo == null)
                    throw new TimeoutException();

                Trace.TraceInformation($"Interactive signin for user: '{userInfo.Value.UserName}'.");

                // connect silently if there's only one available tenant.
                var emptyTenantFilter = arg.TenantName.IsNullOrEmpty();
                // With no tenant name, every tenant matches; otherwise names are compared
                // case-insensitively, so "a" matches tenant "A".
                var tenants = (await interactiveConnectFlow.GetTenants()).Where(t => emptyTenantFilter || t.Name.Equals(arg.TenantName, StringComparison.OrdinalIgnoreCase));
                if (!tenants.Any())
                {
                    throw new InvalidOperationException(emptyTenantFilter
                        ? "No tenant available."
                        : $"Invalid TenantName: '{arg.TenantName}'.");
                }

                // Exactly one tenant must remain; for example, tenants A and B with no name given
                // fail here, while naming one of them connects to it.
                if (tenants.Count() > 1)
                {
                    throw new InvalidOperationException("Multiple tenants available. Please specify the TenantName argument or provide an url that contains the tenant part.");
                }

                await interactiveConnectFlow.ConnectToOrchestrator(tenants.First());
            }
            catch(Exception ex)
            {
                ex.Trace();
                Console.Error.WriteLine(ex.ToString());
                StopApplicationExecution(ExitCodes.Error);
            }

            StopApplicationExecution(ExitCodes.Success);
        }

        /// <summary>
        /// Signs the current user out through the user-operations proxy and reports Error or
        /// Success in the same way as the other service actions.
        /// </summary>
        public async Task DoAction_SignOut(SignOutVerb _)
        {
            try
            {
                var callback = new DummyUserOperationsCallback();
                var signOutProxy = UserOperationsProxyFactory.Create(callback);
                await signOutProxy.SignOut();
            }
            catch (Exception ex)
            {
                ex.Trace();
                Console.Error.WriteLine(ex.ToString());
                StopApplicationExecution(ExitCodes.Error);
            }

            StopApplicationExecution(ExitCodes.Success);
        }

        /// <summary>
        /// Asks the service to send its buffered telemetry; the proxy is created on first use if
        /// nothing has used it yet.
        /// </summary>
        public async Task DoAction_FlushTelemetry(FlushServiceTelemetryVerb _)
        {
            try
            {
                await SettingsProxy.FlushTelemetry();
            }
            catch (Exception ex)
            {
                ex.Trace();
                Console.Error.WriteLine(ex.ToString());
                StopApplicationExecution(ExitCodes.Error);
            }

            StopApplicationExecution(ExitCodes.Success);
        }
    }
}
