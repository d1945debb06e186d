/*
 * Runs ClickOnceInvoker against a local HTTP server and a ClickOnce store in a temporary folder.
 * The constructor puts a stubs folder first on PATH and points XDG_DATA_HOME at the folder, so a
 * started rundll32 or installed copy writes a line to the log that started reads. answer makes the
 * server serve one request with a chosen status, and invoke confirms each message box while
 * recording its title and buttons. The three tests cover a reachable server, a failing one with
 * installed copies, and an unreachable one without any.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace de.ixvivia.Charis.Forms.Tools.Tests {
  public class ClickOnceInvokerTests : IDisposable {
    readonly string folder = Path.Combine(Path.GetTempPath(), "clickonce-" + Guid.NewGuid());
    readonly string log;
    readonly HttpListener server = new HttpListener();
    readonly string url;
    readonly List<string> methods = new List<string>();
    readonly string oldPath = Environment.GetEnvironmentVariable("PATH");
    readonly string oldDataHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME");

    public ClickOnceInvokerTests() {
      Directory.CreateDirectory(folder);
      log = Path.Combine(folder, "started.log");
      var stubs = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../stubs/rundll32"));
      Environment.SetEnvironmentVariable("PATH", stubs + ":" + oldPath);
      Environment.SetEnvironmentVariable("RUNDLL32_LOG", log);
      Environment.SetEnvironmentVariable("XDG_DATA_HOME", folder);
      // Port 0 lets the system pick a free port; the probe is stopped so HttpListener can listen
      // on that port.
      var probe = new TcpListener(IPAddress.Loopback, 0);
      probe.Start();
      url = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
      probe.Stop();
      server.Prefixes.Add(url);
      server.Start();
    }

    public void Dispose() {
      server.Close();
      Environment.SetEnvironmentVariable("PATH", oldPath);
      Environment.SetEnvironmentVariable("XDG_DATA_HOME", oldDataHome);
      Directory.Delete(folder, true);
    }

    /// <summary>
    /// Serves exactly one request on a pool thread, noting its HTTP method and answering with
    /// status.
    /// </summary>
    void answer(HttpStatusCode status) => ThreadPool.QueueUserWorkItem(_ => {
      var context = server.GetContext();
      methods.Add(context.Request.HttpMethod);
      context.Response.StatusCode = (int)status;
      context.Response.Close();
    });

    /// <summary>The ClickOnce store: the code names it "Apps\2.0", and Mono starts a file in it by the path with '/'.</summary>
    string store() {
      var store = Path.Combine(folder, "Apps", "2.0");
      if (!Directory.Exists(store)) {
        Directory.CreateDirectory(store);
        Process.Start("ln", $"-s '{store}' '{Path.Combine(folder, @"Apps\2.0")}'").WaitForExit();
      }
      return store;
    }

    void install(string name, DateTime written) {
      var file = Path.Combine(store(), name, "app.exe");
      Directory.CreateDirectory(Path.GetDirectoryName(file));
      // Each copy is a shell script that appends its own name to the log, so started shows which
      // copy ran.
      File.WriteAllText(file, $"#!/bin/sh\necho {name} >> {log}\n");
      Process.Start("chmod", "+x " + file).WaitForExit();
      // The write time decides which copy counts as the newest.
      File.SetLastWriteTime(file, written);
    }

    /// <summary>Runs the invoker, pressing OK in each message box; answers the buttons each box offered.</summary>
    List<string> invoke() {
      var boxes = new List<string>();
      using var timer = new System.Windows.Forms.Timer { Interval = 100 };
      // Message boxes are modal, so Invoke blocks until they close; this timer ticks inside their
      // message loop, records each box as title: buttons and presses OK.
      timer.Tick += (s, e) => {
        foreach (var box in System.Windows.Forms.Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToList()) {
          var buttons = box.Controls.OfType<Button>().ToList();
          boxes.Add(box.Text + ": " + string.Join(",", buttons.Select(b => b.Text)));
          buttons.First(b => b.Text == "OK").PerformClick();
        }
      };
      timer.Start();
      new ClickOnceInvoker(url + "app.application", "app.exe", "Charis").Invoke();
      return boxes;
    }

    string started() {
      // Waits up to five seconds for the log to appear, then a little longer so the started
      // process can finish writing.
      for (var i = 0; i < 50 && !File.Exists(log); i++)
        Thread.Sleep(100);
      Thread.Sleep(100);
      return File.Exists(log) ? File.ReadAllText(log).Trim() : null;
    }

    [Fact]
    public void ServerAnsweringHeadStartsOnlineThroughRundll32() {
      answer(HttpStatusCode.OK);
      Assert.Empty(invoke());
      Assert.Equal(new[] { "HEAD" }, methods);
      Assert.Equal($"rundll32.exe dfshim.dll,ShOpenVerbApplication {url}app.application", started());
    }

    [Fact]
    public void FailingServerOffersTheNewestInstalledCopy() {
      install("old", new DateTime(2020, 1, 1));
      // Copies are installed out of order, so only the write time can make new the one that gets
      // started.
      install("new", new DateTime(2025, 1, 1));
      install("older", new DateTime(2019, 1, 1));
      answer(HttpStatusCode.NotFound);
      Assert.Equal(new[] { "Charis: OK,Cancel" }, invoke());
      Assert.Equal("new", started());
    }

    [Fact]
    public void UnreachableServerWithoutInstalledCopyStartsNothing() {
      store();
      // With the listener stopped nothing answers; the empty store leads to a second box with only
      // OK, and nothing is started.
      server.Stop();
      Assert.Equal(new[] { "Charis: OK,Cancel", "Charis: OK" }, invoke());
      Assert.Null(started());
    }
  }
}
