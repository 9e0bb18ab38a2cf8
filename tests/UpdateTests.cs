/*
 * xUnit tests that drive the Update window end to end. Run picks a free loopback port, serves
 * canned HTTP answers from a background thread and queues the window onto one shared STA thread.
 * It then waits up to 30 seconds for the window to close. The tests assert on the recorded status
 * texts, the files left in the temp folder and ver.dll beside the test binaries, which the tests
 * write or delete to set the installed version.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using WindowsFormsApp1;
using Xunit;

public class UpdateTests
{
    /// <summary>
    /// Served as build.exe; the download test expects the temp file to hold exactly these bytes.
    /// </summary>
    private static readonly byte[] build = { 77, 90, 0, 1, 2, 3 };
    private static readonly string versionFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ver.dll");
    // Mono's Windows Forms posts every await's continuation to the first thread that ran a window,
    // so every updater window runs on that one thread, one at a time.
    private static readonly BlockingCollection<Action> windows = StartWindowThread();
    /// <summary>
    /// Holds the label text right after construction, then each text that differs from the last one
    /// recorded, so a text held over many ticks is kept once.
    /// </summary>
    private readonly List<string> statuses = new List<string>();
    private bool logoLoaded;

    // Serves version.txt (when given) and build.exe on 127.0.0.1, or lets nothing listen, points the
    // updater at them, runs its window as Program does and records each status line it shows.
    private void Run(bool listen, string version = null, Action<Update> onTick = null)
    {
        // Port 0 lets the system choose a free port; the probe is stopped at once so the
        // HttpListener can bind the same number.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        string server = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
        probe.Stop();
        Environment.SetEnvironmentVariable("UPDATE_VERSION_URL", server + "version.txt");
        Environment.SetEnvironmentVariable("UPDATE_EXECUTABLE_URL", server + "build.exe");
        var listener = new HttpListener();
        listener.Prefixes.Add(server);
        // Unstarted, nothing accepts connections, and GetContext throws on the serving thread,
        // which then ends.
        if (listen) listener.Start();
        new Thread(() =>
        {
            try
            {
                while (true)
                {
                    HttpListenerContext context = listener.GetContext();
                    // With no version every path gets 404; otherwise version.txt gets the version
                    // text and any other path gets the build bytes.
                    byte[] body = version == null ? null
                        : context.Request.Url.AbsolutePath == "/version.txt" ? Encoding.UTF8.GetBytes(version) : build;
                    context.Response.StatusCode = body == null ? 404 : 200;
                    if (body != null) context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                }
            }
            catch (Exception) { } // the listener was closed
        }) { IsBackground = true }.Start();

        var done = new ManualResetEventSlim();
        windows.Add(() =>
        {
            var update = new Update();
            logoLoaded = ((PictureBox)update.Controls["logoPictureBox"]).Image != null;
            statuses.Add(update.Controls["statusLabel"].Text);
            // The timer ticks on the window's own thread, so reading the label is safe there, but
            // a status shown for under about 20 ms can be missed.
            var timer = new System.Windows.Forms.Timer { Interval = 20 };
            timer.Tick += (s, e) =>
            {
                string status = update.Controls["statusLabel"].Text;
                if (status != statuses.Last()) statuses.Add(status);
                onTick?.Invoke(update);
            };
            timer.Start();
            Application.Run(update);
            timer.Dispose();
            done.Set();
        });
        bool closed = done.Wait(30000);
        // Closing the listener makes GetContext throw, which ends the serving thread.
        listener.Close();
        Assert.True(closed, "the updater window did not close: " + string.Join(" | ", statuses));
    }

    private static BlockingCollection<Action> StartWindowThread()
    {
        var queue = new BlockingCollection<Action>();
        var thread = new Thread(() =>
        {
            // Each queued action blocks in Application.Run until its window closes, so windows run
            // strictly in queue order.
            foreach (Action run in queue.GetConsumingEnumerable()) run();
        }) { IsBackground = true };
        // Windows Forms needs a single-threaded apartment.
        thread.SetApartmentState(ApartmentState.STA);
        thread.Start();
        return queue;
    }

    [Fact]
    public void StartShowsInitializingWithLogo()
    {
        Run(listen: false);
        Assert.Equal("Initializing updater...", statuses[0]);
        Assert.True(logoLoaded);
    }

    [Fact]
    public void UpToDateOpensMainWindowAndClosingItEndsProgram()
    {
        File.WriteAllText(versionFile, "1.2.3");
        bool hidden = false;
        int progress = 0;
        // The served text " 1.2.3\r\n" still matches ver.dll's "1.2.3", so the updater compares
        // the version after trimming whitespace.
        Run(true, " 1.2.3\r\n", update =>
        {
            // The callback runs on every tick and does nothing until Form1 is open. Then it
            // records whether Update is hidden and its progress value, and closes Form1. Run only
            // returns once that ends Update's message loop.
            Form1 main = Application.OpenForms.OfType<Form1>().FirstOrDefault();
            if (main == null) return;
            hidden = !update.Visible;
            progress = ((ProgressBar)update.Controls["progressBar"]).Value;
            main.Close();
        });
        Assert.Contains("✓ Latest version already installed: v1.2.3", statuses);
        Assert.True(hidden);
        Assert.Equal(100, progress);
    }

    [Theory]
    [InlineData(null)]
    [InlineData("1.0.0")]
    public void UpdateDownloadsBuildAndWritesScript(string current)
    {
        string download = Path.Combine(Path.GetTempPath(), "NeonXUpdate_temp.exe");
        string script = Path.Combine(Path.GetTempPath(), "NeonXUpdate.bat");
        string version = Path.Combine(Path.GetTempPath(), "NeonXUpdate_version.txt");
        File.Delete(download);
        File.Delete(script);
        File.Delete(version);
        File.Delete(versionFile);
        // With no ver.dll the current version is reported as v0.0.0.
        if (current != null) File.WriteAllText(versionFile, current);

        Run(true, "2.0.0");

        Assert.Contains($"Update available: v2.0.0 (Current: v{current ?? "0.0.0"})", statuses);
        Assert.Contains(statuses, s => s.StartsWith("Downloading update... ") && s.EndsWith("%"));
        Assert.Equal(build, File.ReadAllBytes(download));
        // the script, which can't start here, installs the new version only after the build
        Assert.Equal(current, File.Exists(versionFile) ? File.ReadAllText(versionFile) : null);
        // The script's first move must overwrite the running executable, which here is the test
        // host.
        string exe = Process.GetCurrentProcess().MainModule.FileName;
        Assert.Equal("2.0.0", File.ReadAllText(version));
        Assert.Contains($"move /y \"{download}\" \"{exe}\" >nul && move /y \"{version}\" \"{versionFile}\"", File.ReadAllText(script));
        Assert.StartsWith("Update failed: ", statuses.Last());
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void FailedCheckClosesWindow(bool listen)
    {
        // Both an unreachable server and a 404 for version.txt must end in the check-failed status
        // and a window that closes itself.
        Run(listen);
        Assert.StartsWith("Update check failed: ", statuses.Last());
    }
}
