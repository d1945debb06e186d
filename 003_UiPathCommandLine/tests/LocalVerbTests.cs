/*
 * Tests for the verbs that work without FakeService: parsing and help, version, pack, trace and
 * pip, filter-logs, and one run of the real program as a child process. State such as tracing, the
 * child session and the logs path is read back through RobotServiceStandIn, which keeps it under
 * the test's HOME folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using UiPath.Service.Api;
using UiPath.Shared;
using Xunit;

namespace UiPath.CommandLine.Tests;

public sealed class LocalVerbTests : CliTestBase
{
    /// <summary>
    /// Help counts as success. An unknown verb, an execute call with no job option, and a
    /// non-numeric timeout all end with exit code 1.
    /// </summary>
    [Theory]
    [InlineData(0, "--help")]
    [InlineData(1, "no-such-verb")]
    [InlineData(1, "execute", "-i", "{}")]
    [InlineData(1, "flush-logs", "-t", "soon")]
    public async Task Parsing_HelpIsSuccess_AndBadArgumentsAreErrors(int expected, params string[] args) =>
        Assert.Equal(expected, (await Run(new FakeService(), args)).Code);

    [Fact]
    public async Task Version_PrintsTheDeploymentVersion()
    {
        var (code, output, _) = await Run(null, "version");
        Assert.Equal((0, AssemblyUtils.DeploymentVersion.ToString()), (code, output));
    }

    [Fact]
    public async Task Pack_WritesTheNupkg()
    {
        // The path points at project.json itself and is wrapped in single quotes. The -v 2.0.0
        // option overrides the project's 1.2.0 in the file name.
        var (code, output, _) = await Run(null, "pack", "-p", $"'{WriteProject("Hello")}/project.json'", "-o", Path.Combine(Home, "out"), "-v", "2.0.0");
        Assert.Equal(0, code);
        Assert.True(File.Exists(Path.Combine(Home, "out", "Hello.2.0.0.nupkg")), output);
    }

    [Fact]
    public async Task TraceAndPiP_SetTheirSwitches()
    {
        var (code, output, _) = await Run(null, "trace", "--enable");
        Assert.Equal(0, code);
        Assert.Contains(Path.Combine(Home, ".robot-standin", "Logs"), output);
        Assert.Equal(Environment.IsPrivilegedProcess ? 0 : 1, (await Run(null, "pip", "--enable")).Code);
        Assert.Equal((true, Environment.IsPrivilegedProcess), RobotServiceStandIn.Update(s => (s.DriverTracing, s.ChildSession)));
    }

    /// <summary>
    /// The indented "at Somewhere()" line has no timestamp, so it belongs to the 11:00 ERROR entry.
    /// The entry in notes.txt never shows up in any result, so files without the log naming are not
    /// read.
    /// </summary>
    private string WriteLogs()
    {
        var folder = Directory.CreateDirectory(Path.Combine(Home, "logs")).FullName;
        File.WriteAllLines(Path.Combine(folder, "2026-01-02_Robot.log"),
        [
            "2026-01-02 10:00:00.000 INFO Connected to https://s.test/.",
            "2026-01-02 11:00:00.000 ERROR Job 1 faulted: boom",
            "   at Somewhere()",
            "2026-01-02 12:00:00.000 WARN Job 2 slow",
            "2026-01-02 13:00:00.000 INFO Job 3 finished",
        ]);
        File.WriteAllText(Path.Combine(folder, "notes.txt"), "2026-01-02 11:30:00.000 ERROR not a log file");
        return folder;
    }

    [Theory]
    [InlineData(new[] { "-l", " error,Warn" }, "11:00", "12:00")]
    [InlineData(new[] { "-s", "2026-01-02 10:30", "-e", "2026-01-02 12:30", "-x", "SLOW" }, "11:00")]
    [InlineData(new[] { "-r", "-i", @"Job \d (slow|finished)" }, "12:00", "13:00")]
    public async Task FilterLogs_KeepsTheMatchingEntries(string[] filters, params string[] expectedHours)
    {
        var outputFile = Path.Combine(Home, "out.log");
        Assert.Equal(0, (await Run(null, ["filter-logs", "-d", WriteLogs(), "-o", outputFile, .. filters])).Code);
        // The first eleven characters are the date and a space, so [11..16] is the hour and
        // minute, e.g. "11:00".
        var lines = File.ReadAllLines(outputFile).Where(l => l.StartsWith("2026")).Select(l => l[11..16]);
        Assert.Equal(expectedHours, lines);
        // The indented continuation line is written only when its ERROR entry is kept.
        Assert.Equal(expectedHours.Contains("11:00"), File.ReadAllLines(outputFile).Contains("   at Somewhere()"));
    }

    [Fact]
    public async Task FilterLogs_RefusesAMissingFolder_AReversedRange_AndABadTime()
    {
        Assert.Equal(1, (await Run(null, "filter-logs", "-d", Path.Combine(Home, "none"))).Code);
        Assert.Equal(1, (await Run(null, "filter-logs", "-d", WriteLogs(), "-s", "2026-01-03", "-e", "2026-01-02")).Code);
        await Assert.ThrowsAsync<FormatException>(() => Run(null, "filter-logs", "-d", WriteLogs(), "-s", "someday"));
    }

    [Fact]
    public void TheProgram_EndsWithTheExitCode()
    {
        var program = typeof(CommandLineAppBootstrapper).Assembly.Location;
        // This runs the built program as a separate dotnet process, so the real exit path ends the
        // process and ExitProcess is not replaced.
        var start = new ProcessStartInfo("dotnet", [program, "connect", "-u", "not-a-url", "-k", "key"]) { RedirectStandardError = true, Environment = { ["HOME"] = Home } };
        using var process = Process.Start(start);
        var error = process.StandardError.ReadToEnd();
        // The process is given up to 60 seconds to exit before the test fails.
        Assert.True(process.WaitForExit(60_000));
        Assert.Equal(1, process.ExitCode);
        Assert.Contains("not-a-url", error);
    }
}
