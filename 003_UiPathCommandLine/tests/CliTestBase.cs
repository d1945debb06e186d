/*
 * Test harness for the command-line verbs. Each test gets its own temporary HOME folder. The
 * bootstrapper's exit hook is swapped for one that throws ExitException, so Run can catch that
 * exception and return the exit code together with everything written to stdout and stderr.
 * FakeService records every service call in order, and it can make all of them fail. Parallel test
 * runs are turned off because HOME and the console writers are shared by the whole process.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using UiPath.CoreIpc;
using UiPath.Models;
using UiPath.Robot.Core;
using UiPath.Service.Api;
using UiPath.Service.Api.Communication;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace UiPath.CommandLine.Tests;

public sealed class ExitException(int code) : Exception($"exit {code}")
{
    public int Code { get; } = code;
}

/// <summary>Runs the verbs in a fresh home folder; the stop methods throw instead of ending the process.</summary>
public abstract class CliTestBase : IDisposable
{
    /// <summary>
    /// This is read when the instance is created, before the constructor changes HOME, so Dispose
    /// can put the old value back.
    /// </summary>
    private readonly string _oldHome = Environment.GetEnvironmentVariable("HOME");
    /// <summary>
    /// xUnit creates a new instance for each test, so every test gets an empty folder of its own.
    /// </summary>
    protected readonly string Home = Directory.CreateTempSubdirectory("cli-tests").FullName;

    /// <summary>
    /// The static constructor runs once for all derived test classes, so no verb can end the test
    /// process.
    /// </summary>
    static CliTestBase() => AppBootstrapper.ExitProcess = code => throw new ExitException(code);

    protected CliTestBase() => Environment.SetEnvironmentVariable("HOME", Home);

    public void Dispose()
    {
        Environment.SetEnvironmentVariable("HOME", _oldHome);
        Directory.Delete(Home, true);
    }

    /// <summary>
    /// Any exception other than ExitException, such as FileNotFoundException, passes through to the
    /// test unchanged. A null fake builds the bootstrapper with its default services.
    /// </summary>
    protected static async Task<(int Code, string Out, string Error)> Run(FakeService fake, params string[] args)
    {
        var (oldOut, oldError) = (Console.Out, Console.Error);
        var (output, error) = (new StringWriter(), new StringWriter());
        Console.SetOut(output);
        Console.SetError(error);
        try
        {
            // Both lazy factories return the same fake, so one call list records both the studio
            // and the settings operations.
            var app = fake == null ? new CommandLineAppBootstrapper() : new CommandLineAppBootstrapper(new(() => fake), new(() => fake));
            // A null callback means parsing ended with help or an error; the exit code then comes
            // back through the out parameter.
            var callback = CommandLineParser.DetermineCallback(args, app, out var exitCode);
            if (callback == null)
                return (exitCode, output.ToString(), error.ToString());
            // Every verb is expected to end through ExitProcess, which throws. A callback that
            // returns normally is therefore treated as a test failure.
            await callback();
            throw new InvalidOperationException("The verb did not stop the application.");
        }
        catch (ExitException exit)
        {
            return (exit.Code, output.ToString(), error.ToString());
        }
        finally
        {
            // This runs in finally so later tests write to the real console again even after a
            // failure.
            Console.SetOut(oldOut);
            Console.SetError(oldError);
        }
    }

    /// <summary>
    /// The projectVersion of 1.2.0 is what gives the packed file its name Hello.1.2.0.nupkg in the
    /// execute tests.
    /// </summary>
    protected string WriteProject(string name, string targetFramework = "Windows")
    {
        var folder = Directory.CreateDirectory(Path.Combine(Home, name)).FullName;
        File.WriteAllText(Path.Combine(folder, "project.json"),
            $$"""{ "name": "{{name}}", "main": "Main.xaml", "projectVersion": "1.2.0", "targetFramework": "{{targetFramework}}" }""");
        File.WriteAllText(Path.Combine(folder, "Main.xaml"), "<Activity />");
        return folder;
    }
}

public sealed class FakeService : IStudioOperations, ISettingsOperations
{
    public readonly List<object> Calls = [];
    /// <summary>
    /// When this is set, each call is still recorded, but the task it returns is faulted with this
    /// exception.
    /// </summary>
    public Exception Failure;
    public RunJobResult Result = new() { SerializedOutput = "{}" };
    public PublishedProcess Process = new() { Name = "Proc", PackageId = "Proc", PackageVersion = "1.0.0" };

    private Task<T> Record<T>(object call, T result)
    {
        Calls.Add(call);
        return Failure == null ? Task.FromResult(result) : Task.FromException<T>(Failure);
    }

    public Task<string[]> GetPackageSources(StudioAgentMessage message) => Record<string[]>(message, []);
    public Task<PublishedProcess> GetProcessForCommandLine(GetProcessForCommandLineArgs args) => Record(args, Process);
    public Task InstallProcessFromCommandLine(InstallProcessFromCommandLineArgs args) => Record(args, 0);
    /// <summary>
    /// Only request.Job is recorded, so tests can cast the last call straight to JobModel.
    /// </summary>
    public Task<RunJobResult> RunJob(RunJobRequest request) => Record(request.Job, Result);
    public Task StopJob(Guid jobId) => Record(jobId, 0);
    public Task ConnectToServer(ConnectToServerParameters parameters) => Record(parameters, 0);
    public Task ConnectWithClientCredentials(ConnectWithClientCredentialsParameters parameters) => Record(parameters, 0);
    public Task DisconnectFromServer(DisconnectFromServerParameters parameters) => Record(parameters, 0);
    public Task FlushLogs(Message message) => Record(message, 0);
    /// <summary>
    /// The method has no argument, so the string "telemetry" is recorded in its place.
    /// </summary>
    public Task FlushTelemetry() => Record("telemetry", 0);
}
