/*
 * Tests for the execute verb. They check how a workflow file, a packed .nupkg, an installed
 * process or a package id turns into a JobModel sent to the service, and how the job's outcome
 * becomes an exit code and printed output. Success gives 0 with the serialized output, a suspended
 * job gives 3 with its id, and a failed job gives 2 with its error. Some tests use FakeService;
 * the others pass null and run against RobotServiceStandIn.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using UiPath.Models;
using UiPath.Service.Api;
using UiPath.Service.Api.Communication;
using Xunit;

namespace UiPath.CommandLine.Tests;

public sealed class ExecuteTests : CliTestBase
{
    [Fact]
    public async Task ExecuteFile_RunsTheWorkflowOfAProjectFolder_WithRelaxedInputArguments()
    {
        var fake = new FakeService { Result = new RunJobResult { SerializedOutput = "{\"out\":1}" } };
        var folder = WriteProject("Hello");
        // The file path is wrapped in double quotes, and the input uses single quotes and unquoted
        // keys, to show that both are accepted.
        var (code, output, _) = await Run(fake, "execute", "-f", $"\"{folder}/Main.xaml\"", "-i", "{name:'Ada', n: 2}", "--internal-arguments", "{\"k\":\"v\"}");
        Assert.Equal((0, "{\"out\":1}"), (code, output));
        var job = Assert.IsType<JobModel>(fake.Calls[^1]);
        Assert.Equal(("Hello", "Main.xaml", folder, JobSource.CommandLine), (job.ProjectName, job.WorkflowFile.RelativePath, job.RootProjectDirectory, job.InitiatedBy));
        Assert.Equal(("Ada", "2", "v"), (job.InputArguments["name"], job.InputArguments["n"], job.InternalArguments["k"]));
    }

    [Fact]
    public async Task ExecuteFile_RefusesAMissingFile_AndAProjectThatIsNotForWindows()
    {
        // A missing file is not turned into an exit code; the exception escapes from Run.
        await Assert.ThrowsAsync<FileNotFoundException>(() => Run(new FakeService(), "execute", "-f", Path.Combine(Home, "none.xaml")));
        var folder = WriteProject("Portable", "Portable");
        // The project's targetFramework is "Portable", which execute refuses with a message that
        // mentions Windows.
        var error = await Assert.ThrowsAsync<Exception>(() => Run(new FakeService(), "execute", "-f", Path.Combine(folder, "Main.xaml")));
        Assert.Contains("Windows", error.Message);
    }

    [Fact]
    public async Task ExecuteFile_InstallsANupkgAndRunsItsProject()
    {
        var output = Path.Combine(Home, "out");
        // Packing the project first produces Hello.1.2.0.nupkg from the project's version of
        // 1.2.0.
        Assert.Equal(0, (await Run(null, "pack", "-p", WriteProject("Hello"), "-o", output)).Code);
        var fake = new FakeService();
        Assert.Equal(0, (await Run(fake, "execute", "-f", Path.Combine(output, "Hello.1.2.0.nupkg"), "--entry-point", "Main.xaml")).Code);
        var job = Assert.IsType<JobModel>(fake.Calls[^1]);
        // For a package the workflow file is project.json and the chosen workflow travels as
        // EntryPointPath. The root directory is the folder the package was unpacked into, which is
        // why Main.xaml must exist there.
        Assert.Equal(("project.json", "Main.xaml"), (job.WorkflowFile.RelativePath, job.EntryPointPath));
        Assert.True(File.Exists(Path.Combine(job.RootProjectDirectory, "Main.xaml")));
    }

    [Fact]
    public async Task ExecuteFile_AgainstTheRobotStandIn_PrintsTheInputArgumentsAsOutput()
    {
        var folder = WriteProject("Hello");
        var (code, output, _) = await Run(null, "execute", "-f", Path.Combine(folder, "Main.xaml"), "-i", "{\"name\":\"Ada\"}");
        Assert.Equal((0, "{\"name\":\"Ada\"}"), (code, output));
    }

    [Fact]
    public async Task ExecuteFile_AgainstTheRobotStandIn_SuspendsAPersistingWorkflow_AndResumesItOnce()
    {
        var wait = Path.Combine(WriteProject("Hello"), "Wait.xaml");
        // A workflow containing a Persist element suspends when it runs.
        File.WriteAllText(wait, "<Activity><Persist /></Activity>");
        var (code, output, _) = await Run(null, "execute", "-f", wait);
        Assert.Equal(3, code);
        // The output has the form {"SuspendedID":"id"}. Splitting it on double quotes gives "{",
        // "SuspendedID", ":", the id, "}", so the id is at index 3.
        var id = output.Split('"')[3];
        (code, output, _) = await Run(null, "execute", "-f", wait, "--resume", id, "-i", "{\"a\":\"b\"}");
        Assert.Equal((0, "{\"a\":\"b\"}"), (code, output));
        Assert.Equal(2, (await Run(null, "execute", "-f", wait, "--resume", id)).Code);
    }

    [Fact]
    public async Task ExecuteFile_ASuspendedJobPrintsItsId_AndAFailedJobIsAnException()
    {
        var folder = WriteProject("Hello");
        var id = Guid.NewGuid();
        var fake = new FakeService { Result = new RunJobResult { SuspendedId = id } };
        var (code, output, _) = await Run(fake, "execute", "-f", Path.Combine(folder, "Main.xaml"));
        Assert.Equal((3, $"{{\"SuspendedID\":\"{id}\"}}"), (code, output));

        fake.Result = new RunJobResult { Exception = new InvalidOperationException("broken") };
        (code, _, var error) = await Run(fake, "execute", "-f", Path.Combine(folder, "Main.xaml"));
        Assert.Equal(2, code);
        // Errors are written as the project name, a colon and the exception text.
        Assert.StartsWith("Hello: System.InvalidOperationException: broken", error);
    }

    [Theory]
    [InlineData("-p", false)]
    [InlineData("--package", true)]
    public async Task ExecuteProcessOrPackage_AsksTheServiceForTheProcess(string option, bool latestOnly)
    {
        var fake = new FakeService();
        Assert.Equal(0, (await Run(fake, "execute", option, "Proc", "--folder", "Shared", "-i", "{\"a\":\"b\"}")).Code);
        // The process lookup comes first, as Calls[0], and the job that runs the returned process
        // comes second.
        var args = Assert.IsType<GetProcessForCommandLineArgs>(fake.Calls[0]);
        Assert.Equal(("Proc", "Shared", latestOnly), (args.PackageOrProcessName, args.FolderPath, args.OnlyUseLatestPackageVersion));
        Assert.Equal("b", Assert.IsType<JobModel>(fake.Calls[1]).InputArguments["a"]);
    }
}
