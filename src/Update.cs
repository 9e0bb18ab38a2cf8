/*
 * Shows a borderless splash form that starts the update check as soon as it is constructed. It
 * downloads a remote version string to a temp file and compares it, after trimming, with the text
 * of a local version file, treating a missing local file as "0.0.0". If the strings match, it
 * shows a confirmation and opens Form1, then hides itself until Form1 closes. If they differ, it
 * downloads the new executable and a second copy of the version text to temp, writes a batch
 * script that swaps both into place and restarts, runs the script and exits. Any failure shows the
 * exception message for two seconds, then closes the form.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Windows.Forms;
using System.IO;
using System.Threading.Tasks;

namespace WindowsFormsApp1
{
    public class Update : Form
    {
        // HTTP Settings
        private readonly string versionUrl = Environment.GetEnvironmentVariable("UPDATE_VERSION_URL") ?? "https://updates.example/API/raw/refs/heads/main/version.txt";
        private readonly string executableUrl = Environment.GetEnvironmentVariable("UPDATE_EXECUTABLE_URL") ?? "https://updates.example/API/raw/refs/heads/main/Neon%20X%20Executor.exe";

        // File Settings
        private readonly string currentVersionFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ver.dll");        
        private readonly string newVersionFile = Path.Combine(Path.GetTempPath(), "nversion_temp.txt");
        // Status Flag
        private bool isUpdating = false;

        private System.ComponentModel.IContainer components = null;
        private Guna.UI2.WinForms.Guna2PictureBox logoPictureBox;
        private Guna.UI2.WinForms.Guna2Transition transition;
        private Guna.UI2.WinForms.Guna2DragControl formDragControl;
        private Guna.UI2.WinForms.Guna2DragControl logoDragControl;
        private Label statusLabel;
        private Guna.UI2.WinForms.Guna2ProgressBar progressBar;

        public Update()
        {
            InitializeComponent();
            // StartUpdateProcess is async void, so the constructor returns at its first await and
            // the rest of the flow resumes on the UI thread once the message loop runs.
            StartUpdateProcess();
        }

        private async void StartUpdateProcess()
        {
            if (isUpdating) return;
            isUpdating = true;

            try
            {
                await ShowLoadingAnimationAsync();
                await CheckForUpdateAsync();
            }
            finally
            {
                isUpdating = false;
            }
        }

        private async Task ShowLoadingAnimationAsync()
        {
            // Loading Animation
            statusLabel.Text = "Initializing updater...";
            await Task.Delay(500);
            transition.Show(logoPictureBox);

            // Logo Fade-in
            for (int i = 0; i <= 100; i += 10)
            {
                // Sets the label's alpha in eleven steps from 0 to 255 while keeping its RGB; for
                // example, i = 30 gives 30*255/100 = 76.
                statusLabel.ForeColor = System.Drawing.Color.FromArgb(i * 255 / 100, statusLabel.ForeColor);
                await Task.Delay(30);
            }
        }

        private async Task CheckForUpdateAsync()
        {
            try
            {
                statusLabel.Text = "Checking for updates...";
                await Task.Delay(800); // Kurze Wartezeit für bessere UX

                // Neue Version herunterladen
                await DownloadFileAsync(versionUrl, newVersionFile);

                // Versionen asynchron einlesen
                string newVersion = (await Task.Run(() => ReadNewVersion())).Trim();

                // A missing local file counts as "0.0.0", so any other remote text starts an
                // update.
                string currentVersion = File.Exists(currentVersionFile)
                    ? (await Task.Run(() => ReadCurrentVersion())).Trim()
                    : "0.0.0";

                // Versionen vergleichen
                if (currentVersion != newVersion)
                {
                    statusLabel.Text = $"Update available: v{newVersion} (Current: v{currentVersion})";
                    await Task.Delay(1500);
                    await DownloadAndUpdateAsync();
                }
                else
                {
                    statusLabel.Text = $"✓ Latest version already installed: v{currentVersion}";
                    progressBar.Value = 100;
                    await Task.Delay(2000);

                    Form1 main = new Form1();
                    // Form1 owns the visible session from here; closing it also closes this hidden
                    // form.
                    main.FormClosed += (s, e) => this.Close();
                    main.Show();
                    this.Hide();
                }
            }
            catch (Exception ex)
            {
                statusLabel.Text = $"Update check failed: {ex.Message}";
                await Task.Delay(2000);
                this.Close();
            }
            finally
            {
                // Runs after both success and failure, so the downloaded version text is removed
                // from temp either way.
                if (File.Exists(newVersionFile)) File.Delete(newVersionFile);
            }
        }

        private async Task DownloadAndUpdateAsync()
        {
            try
            {
                statusLabel.Text = "Downloading update...";

                // Pfade vorbereiten
                string downloadPath = Path.Combine(Path.GetTempPath(), "NeonXUpdate_temp.exe");
                string currentExePath = Process.GetCurrentProcess().MainModule.FileName;
                string currentDir = Path.GetDirectoryName(currentExePath);
                // Rebuilding the path from its directory and file name gives the running
                // executable's own path, so the new build replaces it in place.
                string finalExePath = Path.Combine(currentDir, Path.GetFileName(currentExePath));
                string batchFile = Path.Combine(Path.GetTempPath(), "NeonXUpdate.bat");
                string versionPath = Path.Combine(Path.GetTempPath(), "NeonXUpdate_version.txt");

                // Datei herunterladen
                using (WebClient client = new WebClient())
                {
                    // Only the executable download reports progress to the bar; the version
                    // download that follows has no handler.
                    client.DownloadProgressChanged += OnDownloadProgressChanged;
                    await client.DownloadFileTaskAsync(new Uri(executableUrl), downloadPath);
                }

                // Neue Version zwischenspeichern, das Skript übernimmt sie nach dem Austausch
                await DownloadFileAsync(versionUrl, versionPath);

                // Update-Skript erstellen
                statusLabel.Text = "Preparing update...";
                progressBar.Value = 100;
                await Task.Delay(1000);

                // The script waits one second, force-kills processes with this executable's name,
                // and deletes and replaces the executable. It moves the version file only if that
                // move succeeded (&&), then starts the new build and deletes itself through %~f0.
                string batchScript = $@"
@echo off
timeout /t 1 /nobreak >nul
taskkill /f /im ""{Path.GetFileName(currentExePath)}"" >nul 2>&1
del ""{finalExePath}"" >nul 2>&1
move /y ""{downloadPath}"" ""{finalExePath}"" >nul && move /y ""{versionPath}"" ""{currentVersionFile}"" >nul
start """" ""{finalExePath}""
del ""%~f0""";

                await Task.Run(() => File.WriteAllText(batchFile, batchScript));

                // App vorbereiten und starten
                statusLabel.Text = "Launching new version...";
                await Task.Delay(800);

                Process.Start(new ProcessStartInfo
                {
                    FileName = batchFile,
                    CreateNoWindow = true,
                    UseShellExecute = false,
                    WindowStyle = ProcessWindowStyle.Hidden
                });

                // Exiting after the script starts releases the running executable so the script's
                // del and move can replace it.
                Application.Exit();
            }
            catch (Exception ex)
            {
                statusLabel.Text = $"Update failed: {ex.Message}";
                await Task.Delay(2000);
                this.Close();
            }
        }

        /// <summary>
        /// Each call creates and disposes its own WebClient; download exceptions propagate to the
        /// caller's catch block.
        /// </summary>
        private async Task DownloadFileAsync(string url, string destinationPath)
        {
            using (WebClient client = new WebClient())
            {
                await client.DownloadFileTaskAsync(new Uri(url), destinationPath);
            }
        }

        private string ReadCurrentVersion() => File.ReadAllText(currentVersionFile);

        private string ReadNewVersion() => File.ReadAllText(newVersionFile);

        private void OnDownloadProgressChanged(object s, System.Net.DownloadProgressChangedEventArgs e)
        {
            progressBar.Value = e.ProgressPercentage;
            statusLabel.Text = $"Downloading update... {e.ProgressPercentage}%";
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The transition's default animation uses TransparencyCoeff 1 with the Transparent
        /// animation type, which is what transition.Show applies when it fades in the logo.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            Guna.UI2.AnimatorNS.Animation animation1 = new Guna.UI2.AnimatorNS.Animation();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Update));
            this.logoPictureBox = new Guna.UI2.WinForms.Guna2PictureBox();
            this.transition = new Guna.UI2.WinForms.Guna2Transition();
            this.statusLabel = new Label();
            this.progressBar = new Guna.UI2.WinForms.Guna2ProgressBar();
            this.formDragControl = new Guna.UI2.WinForms.Guna2DragControl(this.components);
            this.logoDragControl = new Guna.UI2.WinForms.Guna2DragControl(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.logoPictureBox)).BeginInit();
            this.SuspendLayout();
            // 
            // logoPictureBox
            // 
            this.logoPictureBox.BackColor = System.Drawing.Color.Transparent;
            this.transition.SetDecoration(this.logoPictureBox, Guna.UI2.AnimatorNS.DecorationType.None);
            this.logoPictureBox.Image = WindowsFormsApp1.Properties.Resources.qv;
            this.logoPictureBox.ImageRotate = 0F;
            this.logoPictureBox.Location = new System.Drawing.Point(234, 103);
            this.logoPictureBox.Name = "logoPictureBox";
            this.logoPictureBox.Size = new System.Drawing.Size(135, 135);
            this.logoPictureBox.SizeMode = PictureBoxSizeMode.StretchImage;
            this.logoPictureBox.TabIndex = 0;
            this.logoPictureBox.TabStop = false;
            this.logoPictureBox.UseTransparentBackground = true;
            // 
            // transition
            // 
            this.transition.AnimationType = Guna.UI2.AnimatorNS.AnimationType.Transparent;
            this.transition.Cursor = null;
            animation1.AnimateOnlyDifferences = true;
            animation1.BlindCoeff = ((System.Drawing.PointF)(resources.GetObject("animation1.BlindCoeff")));
            animation1.LeafCoeff = 0F;
            animation1.MaxTime = 1F;
            animation1.MinTime = 0F;
            animation1.MosaicCoeff = ((System.Drawing.PointF)(resources.GetObject("animation1.MosaicCoeff")));
            animation1.MosaicShift = ((System.Drawing.PointF)(resources.GetObject("animation1.MosaicShift")));
            animation1.MosaicSize = 0;
            animation1.Padding = new Padding(0);
            animation1.RotateCoeff = 0F;
            animation1.RotateLimit = 0F;
            animation1.ScaleCoeff = ((System.Drawing.PointF)(resources.GetObject("animation1.ScaleCoeff")));
            animation1.SlideCoeff = ((System.Drawing.PointF)(resources.GetObject("animation1.SlideCoeff")));
            animation1.TimeCoeff = 0F;
            animation1.TransparencyCoeff = 1F;
            this.transition.DefaultAnimation = animation1;
            this.transition.Interval = 20;
            // 
            // statusLabel
            // 
            this.statusLabel.AutoSize = true;
            this.statusLabel.BackColor = System.Drawing.Color.Transparent;
            this.transition.SetDecoration(this.statusLabel, Guna.UI2.AnimatorNS.DecorationType.None);
            this.statusLabel.FlatStyle = FlatStyle.Flat;
            this.statusLabel.Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.statusLabel.ForeColor = System.Drawing.Color.White;
            this.statusLabel.Location = new System.Drawing.Point(236, 256);
            this.statusLabel.Name = "statusLabel";
            this.statusLabel.Size = new System.Drawing.Size(130, 17);
            this.statusLabel.TabIndex = 1;
            this.statusLabel.Text = "";
            this.statusLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // progressBar
            // 
            this.transition.SetDecoration(this.progressBar, Guna.UI2.AnimatorNS.DecorationType.None);
            this.progressBar.FillColor = System.Drawing.Color.Transparent;
            this.progressBar.Location = new System.Drawing.Point(151, 282);
            this.progressBar.Name = "progressBar";
            this.progressBar.ProgressColor = System.Drawing.Color.FromArgb(16, 17, 24);
            this.progressBar.ProgressColor2 = System.Drawing.Color.FromArgb(45, 48, 65);
            this.progressBar.Size = new System.Drawing.Size(300, 30);
            this.progressBar.TabIndex = 2;
            this.progressBar.Text = "";
            this.progressBar.TextRenderingHint = System.Drawing.Text.TextRenderingHint.SystemDefault;
            // 
            // formDragControl
            // 
            this.formDragControl.DockIndicatorTransparencyValue = 0.6D;
            this.formDragControl.TargetControl = this;
            this.formDragControl.TransparentWhileDrag = false;
            // 
            // logoDragControl
            // 
            this.logoDragControl.DockIndicatorTransparencyValue = 0.6D;
            this.logoDragControl.TargetControl = this.logoPictureBox;
            this.logoDragControl.TransparentWhileDrag = false;
            // 
            // Update
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.FromArgb(16, 17, 24);
            this.ClientSize = new System.Drawing.Size(602, 415);
            this.Controls.Add(this.progressBar);
            this.Controls.Add(this.statusLabel);
            this.Controls.Add(this.logoPictureBox);
            this.transition.SetDecoration(this, Guna.UI2.AnimatorNS.DecorationType.None);
            this.FormBorderStyle = FormBorderStyle.None;
            this.Name = "Update";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Update";
            ((System.ComponentModel.ISupportInitialize)(this.logoPictureBox)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
