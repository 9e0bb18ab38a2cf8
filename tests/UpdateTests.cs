using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;
using WindowsFormsApp1;
using Xunit;

public class UpdateTests
{
    private readonly List<string> statuses = new List<string>();
    private bool logoLoaded;

    // Runs the updater window as Program does and records each status line it shows.
    private void Run()
    {
        var thread = new Thread(() =>
        {
            var update = new Update();
            logoLoaded = ((PictureBox)update.Controls["logoPictureBox"]).Image != null;
            statuses.Add(update.Controls["statusLabel"].Text);
            var timer = new System.Windows.Forms.Timer { Interval = 20 };
            timer.Tick += (s, e) =>
            {
                string status = update.Controls["statusLabel"].Text;
                if (status != statuses[statuses.Count - 1]) statuses.Add(status);
            };
            timer.Start();
            Application.Run(update);
            timer.Dispose();
        });
        thread.SetApartmentState(ApartmentState.STA);
        thread.Start();
        Assert.True(thread.Join(30000), "the updater window did not close");
    }

    [Fact]
    public void StartShowsInitializingWithLogo()
    {
        Run();
        Assert.Equal("Initializing updater...", statuses[0]);
        Assert.True(logoLoaded);
    }
}
