/*
 * Tests for the verbs that call the robot service: connect, disconnect, flush-logs,
 * flush-telemetry and install-process go through FakeService, while sign-in and sign-out go
 * through RobotServiceStandIn. They check which calls are sent, in what order and with what
 * parameters. They also check that a faulted call becomes exit code 1 with the message on stderr,
 * and that sign-in picks its tenant.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using UiPath.CoreIpc;
using UiPath.Robot.Core;
using UiPath.Service.Api;
using Xunit;

namespace UiPath.CommandLine.Tests;

public sealed class ServiceVerbTests : CliTestBase
{
    [Fact]
    public async Task Connect_UsesTheMachineKeyBeforeClientCredentials_AndForceDisconnectsFirst()
    {
        var fake = new FakeService();
        // The client id and secret are given as well, but the machine key wins. -f adds a
        // disconnect with RunningJobHandling.None, sent before the connect.
        Assert.Equal(0, (await Run(fake, "connect", "-u", "https://s.test", "-k", "key", "--client-id", "id", "--client-secret", "secret", "-f")).Code);
        Assert.Equal([new DisconnectFromServerParameters(RunningJobHandling.None), new ConnectToServerParameters("https://s.test", "key")], fake.Calls);

        fake.Calls.Clear();
        await Run(fake, "connect", "-u", "https://s.test", "--client-id", "id", "--client-secret", "secret");
        Assert.Equal([new ConnectWithClientCredentialsParameters("https://s.test", "id", "secret")], fake.Calls);

        fake.Calls.Clear();
        // With neither a key nor client credentials nothing is sent, and the exit code is still 0.
        Assert.Equal(0, (await Run(fake, "connect", "-u", "https://s.test")).Code);
        Assert.Empty(fake.Calls);
    }

    [Theory]
    [InlineData(RunningJobHandling.None)]
    [InlineData(RunningJobHandling.Wait, "--wait")]
    [InlineData(RunningJobHandling.Terminate, "--force")]
    [InlineData(RunningJobHandling.Terminate, "--wait", "--force")]
    public async Task Disconnect_ForceWinsOverWait(RunningJobHandling expected, params string[] flags)
    {
        var fake = new FakeService();
        Assert.Equal(0, (await Run(fake, ["disconnect", .. flags])).Code);
        Assert.Equal([new DisconnectFromServerParameters(expected)], fake.Calls);
    }

    [Fact]
    public async Task FlushLogs_PassesTheTimeout_AndAFailureIsAnError()
    {
        var fake = new FakeService();
        Assert.Equal(0, (await Run(fake, "flush-logs", "-t", "5")).Code);
        // The -t value in seconds becomes the message's RequestTimeout, e.g. 5 gives 00:00:05.
        Assert.Equal(TimeSpan.FromSeconds(5), Assert.IsType<Message>(Assert.Single(fake.Calls)).RequestTimeout);

        // Every FakeService call now faults with this exception, and its message must appear on
        // stderr.
        fake.Failure = new TimeoutException("too slow");
        var (code, _, error) = await Run(fake, "flush-logs");
        Assert.Equal(1, code);
        Assert.Contains("too slow", error);
    }

    [Fact]
    public async Task FlushTelemetry_AFailureIsAnError()
    {
        var fake = new FakeService();
        Assert.Equal(0, (await Run(fake, "flush-telemetry")).Code);
        fake.Failure = new InvalidOperationException("down");
        Assert.Equal(1, (await Run(fake, "flush-telemetry")).Code);
    }

    [Fact]
    public async Task InstallProcess_SendsNameFolderAndTimeout()
    {
        var fake = new FakeService();
        Assert.Equal(0, (await Run(fake, "install-process", "-p", "Invoices", "--folder", "Finance")).Code);
        var args = Assert.IsType<InstallProcessFromCommandLineArgs>(Assert.Single(fake.Calls));
        // The timeout does not come from any option; it is always Settings.InstallPackageTimeout.
        Assert.Equal(("Invoices", "Finance", Settings.InstallPackageTimeout), (args.ProcessName, args.FolderPath, args.RequestTimeout));
    }

    [Theory]
    [InlineData(new string[0], null, 1, "No tenant available.")]
    [InlineData(new[] { "Default" }, null, 0, null)]
    [InlineData(new[] { "Default", "Test" }, null, 1, "Multiple tenants")]
    [InlineData(new[] { "Default", "Test" }, "test", 0, null)]
    [InlineData(new[] { "Default" }, "Other", 1, "Invalid TenantName: 'Other'")]
    public async Task SignIn_ConnectsOnlyToExactlyOneMatchingTenant(string[] tenants, string tenant, int expectedCode, string expectedError)
    {
        // This seeds the tenants in RobotServiceStandIn before sign-in reads them.
        await RobotServiceStandIn.Update(s => s.Tenants.AddRange(tenants));
        string[] args = ["sign-in", "-u", "https://s.test/org"];
        var (code, _, error) = await Run(null, tenant == null ? args : [.. args, "--tenant", tenant]);
        Assert.Equal(expectedCode, code);
        var server = RobotServiceStandIn.Update(s => s.ServerUrl);
        if (expectedError == null)
            Assert.Equal($"https://s.test/org/{tenants.First(t => tenant == null || t.Equals(tenant, StringComparison.OrdinalIgnoreCase))}", server);
        else
            Assert.Contains(expectedError, error);
    }

    [Fact]
    public async Task SignOut_NeedsASignedInUser()
    {
        Assert.Equal(1, (await Run(null, "sign-out")).Code);
        // This address already includes the tenant, and no --tenant is passed; sign-out succeeds
        // only after this sign-in.
        Assert.Equal(0, (await Run(null, "sign-in", "-u", "https://s.test/org/Default")).Code);
        Assert.Equal(0, (await Run(null, "sign-out")).Code);
    }
}
