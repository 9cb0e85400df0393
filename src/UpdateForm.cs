/*
 * Shows a modal dialog that reports the app's version and license state and can download and
 * launch a newer installer. Entry is `ShowSingleInstance`, which reuses an open dialog or creates
 * one. Version data arrives through `UpdateChecker.CheckAsync`, whose callback `OnInfoReceived`
 * marshals to the UI thread and hands the result to `ShowInfo`. A one-second timer keeps the
 * expiry countdown current and redraws the panel when the expiry time passes. Downloads try each
 * candidate URL in turn, all writing to one temp file, until one yields a large enough file; the
 * user may then run it, which closes the dialog.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Net;
using System.Windows.Forms;
using System.Linq;

namespace App
{
    /// <summary>
    /// Every label, button and panel is built in code in `InitializeComponent`. The fields below
    /// hold the controls that later code must update.
    /// </summary>
    public class UpdateForm : System.Windows.Forms.Form
    {
        /// <summary>
        /// Keeps only one update dialog open. If one is open, it is brought forward and re-checked
        /// as a forced, user-started refresh, and no second dialog is made. Otherwise a new dialog
        /// is shown modally and disposed on close. Exceptions are swallowed, so a failure here
        /// shows nothing to the caller.
        /// </summary>
        public static void ShowSingleInstance(bool enforceBlock, System.Windows.Forms.IWin32Window owner = null)
        {
            try
            {
                // `Application.OpenForms` lists every open form, so this scan finds a dialog
                // opened from any other call path.
                foreach (System.Windows.Forms.Form form in System.Windows.Forms.Application.OpenForms)
                {
                    if (form is UpdateForm)
                    {
                        UpdateForm existing = (UpdateForm)form;
                        existing.BringToFront();
                        existing.Activate();
                        // A forced refresh replaces whatever data the open dialog was showing.
                        existing.RefreshInfo(true, true);
                        return;
                    }
                }

                // `ShowDialog` blocks until the dialog closes, and `using` disposes it afterwards,
                // so this method returns only once the dialog is gone.
                using (UpdateForm dialog = new UpdateForm(enforceBlock))
                {
                    // The owner is picked in order: the given owner, then the active form, and
                    // with neither, no owner and a centered window.
                    if (owner != null)
                    {
                        dialog.ShowDialog(owner);
                    }
                    else if (System.Windows.Forms.Form.ActiveForm != null)
                    {
                        dialog.ShowDialog(System.Windows.Forms.Form.ActiveForm);
                    }
                    else
                    {
                        dialog.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
                        dialog.ShowDialog();
                    }
                }
            }
            catch { }
        }
        private System.Windows.Forms.Panel headerPanel;
        private System.Windows.Forms.Label titleLabel;
        private System.Windows.Forms.Label subtitleLabel;
        private System.Windows.Forms.Label currentVersionLabel;
        private System.Windows.Forms.Label latestVersionLabel;
        private System.Windows.Forms.Label messageLabel;
        private System.Windows.Forms.Panel statusPanel;
        private System.Windows.Forms.Label statusTitleLabel;
        private System.Windows.Forms.Label statusValueLabel;
        private System.Windows.Forms.Label statusDetailLabel;
        private System.Windows.Forms.ProgressBar progressBar;
        private System.Windows.Forms.Label progressLabel;
        private System.Windows.Forms.Button downloadButton;
        private System.Windows.Forms.Button refreshButton;
        private System.Windows.Forms.Button closeButton;
        /// <summary>
        /// Ticks once a second from the moment the form is built, until `FormClosing` stops it.
        /// </summary>
        private System.Windows.Forms.Timer countdownTimer;
        /// <summary>
        /// Each download attempt gets a new client; the previous one is disposed at the start of
        /// the next attempt and again when the form closes.
        /// </summary>
        private System.Net.WebClient webClient;
        /// <summary>
        /// A private copy of the candidate URLs, taken when the download button is clicked, so that
        /// newer check results can't change the list in the middle of a chain of attempts.
        /// </summary>
        private List<string> downloadUrls = new List<string>();
        /// <summary>
        /// Reset on every attempt, so the speed shown covers only the current URL.
        /// </summary>
        private System.DateTime downloadStartTime;
        /// <summary>
        /// Read only in `CloseButton_Click`, where it decides whether a blocked user is warned
        /// before the dialog closes.
        /// </summary>
        private bool enforceBlock;
        /// <summary>
        /// The same temp path serves every attempt, so each attempt first deletes the file left by
        /// the one before.
        /// </summary>
        private string downloadPath;
        private int currentUrlIndex;

        /// <summary>
        /// The cached result from the last check is shown at once if there is one. A background
        /// check then runs that is neither forced nor user-started, and its result replaces the
        /// display when it arrives.
        /// </summary>
        public UpdateForm(bool enforceBlock)
        {
            this.enforceBlock = enforceBlock;
            this.InitializeComponent();
            UpdateInfo info = UpdateChecker.Current;
            if (info != null)
            {
                this.ShowInfo(info);
            }
            this.RefreshInfo(false, false);
        }

        /// <summary>
        /// Sets a flat style with a separate hover color. The pressed color equals the base color,
        /// so a click shows no extra shade. When no border color is given, a light default is used,
        /// but with the default border size of 0 no border is drawn.
        /// </summary>
        private static void StyleButton(System.Windows.Forms.Button button, System.Drawing.Color backColor, System.Drawing.Color hoverColor, System.Drawing.Color foreColor, int borderSize = 0, System.Drawing.Color? borderColor = null)
        { button.FlatStyle = System.Windows.Forms.FlatStyle.Flat; button.BackColor = backColor; button.ForeColor = foreColor; button.FlatAppearance.BorderSize = borderSize; button.FlatAppearance.BorderColor = borderColor ?? System.Drawing.Color.FromArgb(203, 213, 225); button.FlatAppearance.MouseOverBackColor = hoverColor; button.FlatAppearance.MouseDownBackColor = backColor; button.Cursor = System.Windows.Forms.Cursors.Hand; }

        /// <summary>
        /// Builds four stacked sections on a 564×538 fixed dialog: a dark header 84 px tall, then
        /// white cards at y 96, 210 and 340. Each card draws its own 1-px border in a Paint handler
        /// at width−1 and height−1, so the right and bottom edges fall inside the client area. The
        /// countdown timer starts here, before the constructor has shown any data; its tick reads
        /// `UpdateChecker.Current` directly, so it does not depend on that order.
        /// </summary>
        private void InitializeComponent()
        { this.Text = Resources.Strings.TO(); this.ClientSize = new System.Drawing.Size(564, 538); this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen; this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog; this.MaximizeBox = false; this.MinimizeBox = false; this.BackColor = System.Drawing.Color.FromArgb(248, 250, 252); this.Font = new System.Drawing.Font(Resources.Strings.G(), 9.5f, System.Drawing.FontStyle.Regular); this.headerPanel = new System.Windows.Forms.Panel { Dock = System.Windows.Forms.DockStyle.Top, Height = 84, BackColor = System.Drawing.Color.FromArgb(15, 23, 42) }; System.Windows.Forms.Label badgeLabel = new System.Windows.Forms.Label { Text = Resources.Strings.To(), Font = new System.Drawing.Font(Resources.Strings.G(), 7.5f, System.Drawing.FontStyle.Bold), ForeColor = System.Drawing.Color.FromArgb(56, 189, 248), BackColor = System.Drawing.Color.FromArgb(30, 41, 59), Location = new System.Drawing.Point(18, 9), Padding = new System.Windows.Forms.Padding(6, 2, 6, 2), AutoSize = true }; this.titleLabel = new System.Windows.Forms.Label { Text = Resources.Strings.TP(), Font = new System.Drawing.Font(Resources.Strings.G(), 12.5f, System.Drawing.FontStyle.Bold), ForeColor = System.Drawing.Color.White, Location = new System.Drawing.Point(18, 31), AutoSize = true }; this.subtitleLabel = new System.Windows.Forms.Label { Text = Resources.Strings.Tp(), Font = new System.Drawing.Font(Resources.Strings.G(), 8.8f, System.Drawing.FontStyle.Italic), ForeColor = System.Drawing.Color.FromArgb(148, 163, 184), Location = new System.Drawing.Point(19, 56), AutoSize = true }; this.headerPanel.Controls.Add(badgeLabel); this.headerPanel.Controls.Add(this.titleLabel); this.headerPanel.Controls.Add(this.subtitleLabel); this.Controls.Add(this.headerPanel); System.Windows.Forms.Panel infoPanel = new System.Windows.Forms.Panel { Location = new System.Drawing.Point(20, 96), Size = new System.Drawing.Size(524, 104), BackColor = System.Drawing.Color.White }; infoPanel.Paint += (sender, e) => { using (System.Drawing.Pen pen = new System.Drawing.Pen(System.Drawing.Color.FromArgb(226, 232, 240), 1)) { e.Graphics.DrawRectangle(pen, 0, 0, infoPanel.Width - 1, infoPanel.Height - 1); } }; System.Windows.Forms.Label infoHeaderLabel = new System.Windows.Forms.Label { Text = Resources.Strings.TQ(), Font = new System.Drawing.Font(Resources.Strings.G(), 9.5f, System.Drawing.FontStyle.Bold), ForeColor = System.Drawing.Color.FromArgb(30, 41, 59), Location = new System.Drawing.Point(14, 10), AutoSize = true }; infoPanel.Controls.Add(infoHeaderLabel); this.currentVersionLabel = new System.Windows.Forms.Label { Text = Resources.Strings.Tq(), Font = new System.Drawing.Font(Resources.Strings.G(), 9.5f, System.Drawing.FontStyle.Bold), ForeColor = System.Drawing.Color.FromArgb(2, 132, 199), Location = new System.Drawing.Point(14, 36), AutoSize = true }; infoPanel.Controls.Add(this.currentVersionLabel); this.latestVersionLabel = new System.Windows.Forms.Label { Text = Resources.Strings.TR(), Font = new System.Drawing.Font(Resources.Strings.G(), 9.5f, System.Drawing.FontStyle.Bold), ForeColor = System.Drawing.Color.FromArgb(217, 119, 6), Location = new System.Drawing.Point(275, 36), AutoSize = true }; infoPanel.Controls.Add(this.latestVersionLabel); this.messageLabel = new System.Windows.Forms.Label { Text = Resources.Strings.Tr(), Font = new System.Drawing.Font(Resources.Strings.G(), 8.8f, System.Drawing.FontStyle.Italic), ForeColor = System.Drawing.Color.FromArgb(71, 85, 105), Location = new System.Drawing.Point(14, 62), Size = new System.Drawing.Size(496, 38) }; infoPanel.Controls.Add(this.messageLabel); this.Controls.Add(infoPanel); System.Windows.Forms.Panel statusContainer = new System.Windows.Forms.Panel { Location = new System.Drawing.Point(20, 210), Size = new System.Drawing.Size(524, 120), BackColor = System.Drawing.Color.White }; statusContainer.Paint += (sender, e) => { using (System.Drawing.Pen pen = new System.Drawing.Pen(System.Drawing.Color.FromArgb(226, 232, 240), 1)) { e.Graphics.DrawRectangle(pen, 0, 0, statusContainer.Width - 1, statusContainer.Height - 1); } }; this.statusPanel = new System.Windows.Forms.Panel { Location = new System.Drawing.Point(14, 12), Size = new System.Drawing.Size(496, 98), BackColor = System.Drawing.Color.FromArgb(254, 243, 199) }; statusPanel.Paint += this.StatusPanel_Paint; this.statusTitleLabel = new System.Windows.Forms.Label { Text = Resources.Strings.TS(), Font = new System.Drawing.Font(Resources.Strings.G(), 9, System.Drawing.FontStyle.Bold), ForeColor = System.Drawing.Color.FromArgb(146, 64, 14), Location = new System.Drawing.Point(14, 10), AutoSize = true }; this.statusValueLabel = new System.Windows.Forms.Label { Text = Resources.Strings.Ts(), Font = new System.Drawing.Font(Resources.Strings.G(), 15.5f, System.Drawing.FontStyle.Bold), ForeColor = System.Drawing.Color.FromArgb(180, 83, 9), Location = new System.Drawing.Point(14, 34), AutoSize = true }; this.statusDetailLabel = new System.Windows.Forms.Label { Text = Resources.Strings.TT(), Font = new System.Drawing.Font(Resources.Strings.G(), 8.5f, System.Drawing.FontStyle.Italic), ForeColor = System.Drawing.Color.FromArgb(146, 64, 14), Location = new System.Drawing.Point(14, 70), AutoSize = true }; statusPanel.Controls.Add(this.statusTitleLabel); statusPanel.Controls.Add(this.statusValueLabel); statusPanel.Controls.Add(this.statusDetailLabel); statusContainer.Controls.Add(statusPanel); this.Controls.Add(statusContainer); System.Windows.Forms.Panel progressContainer = new System.Windows.Forms.Panel { Location = new System.Drawing.Point(20, 340), Size = new System.Drawing.Size(524, 172), BackColor = System.Drawing.Color.White }; progressContainer.Paint += (sender, e) => { using (System.Drawing.Pen pen = new System.Drawing.Pen(System.Drawing.Color.FromArgb(226, 232, 240), 1)) { e.Graphics.DrawRectangle(pen, 0, 0, progressContainer.Width - 1, progressContainer.Height - 1); } }; this.progressBar = new System.Windows.Forms.ProgressBar { Location = new System.Drawing.Point(14, 12), Size = new System.Drawing.Size(496, 16), Style = System.Windows.Forms.ProgressBarStyle.Continuous, Value = 0 }; progressContainer.Controls.Add(this.progressBar); this.progressLabel = new System.Windows.Forms.Label { Text = Resources.Strings.Tt(), Font = new System.Drawing.Font(Resources.Strings.G(), 8.8f, System.Drawing.FontStyle.Regular), ForeColor = System.Drawing.Color.FromArgb(71, 85, 105), Location = new System.Drawing.Point(14, 32), Size = new System.Drawing.Size(496, 20) }; progressContainer.Controls.Add(this.progressLabel); this.downloadButton = new System.Windows.Forms.Button { Text = Resources.Strings.TU(), Font = new System.Drawing.Font(Resources.Strings.G(), 10.5f, System.Drawing.FontStyle.Bold), Location = new System.Drawing.Point(14, 58), Size = new System.Drawing.Size(496, 42) }; StyleButton(this.downloadButton, System.Drawing.Color.FromArgb(16, 124, 65), System.Drawing.Color.FromArgb(12, 98, 52), System.Drawing.Color.White); this.downloadButton.Click += this.DownloadButton_Click; progressContainer.Controls.Add(this.downloadButton); this.refreshButton = new System.Windows.Forms.Button { Text = Resources.Strings.Tu(), Font = new System.Drawing.Font(Resources.Strings.G(), 9.5f, System.Drawing.FontStyle.Bold), Location = new System.Drawing.Point(14, 116), Size = new System.Drawing.Size(160, 38) }; StyleButton(this.refreshButton, System.Drawing.Color.FromArgb(2, 132, 199), System.Drawing.Color.FromArgb(3, 105, 161), System.Drawing.Color.White); this.refreshButton.Click += this.RefreshButton_Click; progressContainer.Controls.Add(this.refreshButton); this.closeButton = new System.Windows.Forms.Button { Text = Resources.Strings.Jw(), Font = new System.Drawing.Font(Resources.Strings.G(), 9.5f, System.Drawing.FontStyle.Bold), Location = new System.Drawing.Point(356, 116), Size = new System.Drawing.Size(154, 38) }; StyleButton(closeButton, System.Drawing.Color.FromArgb(100, 116, 139), System.Drawing.Color.FromArgb(71, 85, 105), System.Drawing.Color.White); closeButton.Click += this.CloseButton_Click; progressContainer.Controls.Add(closeButton); this.Controls.Add(progressContainer); countdownTimer = new System.Windows.Forms.Timer { Interval = 1000 }; countdownTimer.Tick += this.CountdownTimer_Tick; countdownTimer.Start(); FormClosing += this.UpdateForm_FormClosing; }

        /// <summary>
        /// The refresh button stays disabled until `ShowInfo` runs from the check callback, which
        /// blocks repeated clicks while a check is running.
        /// </summary>
        void RefreshInfo(bool forceRefresh = false, bool userInitiated = false) { this.messageLabel.Text = Resources.Strings.TV(); refreshButton.Enabled = false; UpdateChecker.CheckAsync(OnInfoReceived, forceRefresh, userInitiated); }
        /// <summary>
        /// Paints one of three states, checked in order: exempt (green, download disabled), blocked
        /// (red, download enabled), and otherwise a live countdown (amber, download enabled).
        /// Exempt is checked first, so it wins when a result is both exempt and blocked. A null
        /// result only turns the refresh button back on and leaves the old display in place.
        /// </summary>
        void ShowInfo(UpdateInfo info)
        {
            // Turned back on before the null check, so a failed check still lets the user try
            // again.
            refreshButton.Enabled = true;
            if (info == null) { return; }
            currentVersionLabel.Text = Resources.Strings.Tv() + info.CurrentVersion;
            latestVersionLabel.Text = Resources.Strings.TW() + info.LatestVersion;
            this.messageLabel.Text = info.Message ?? Resources.Strings.Tw();
            if (info.IsExempt)
            {
                statusPanel.BackColor = System.Drawing.Color.FromArgb(240, 253, 244);
                // Changing `BackColor` alone does not repaint the custom border. `Invalidate`
                // makes `StatusPanel_Paint` redraw it in a shade that matches the new color.
                statusPanel.Invalidate();
                this.statusTitleLabel.Text = Resources.Strings.TX();
                this.statusTitleLabel.ForeColor = System.Drawing.Color.FromArgb(22, 101, 52);
                this.statusValueLabel.Text = Resources.Strings.Tx() + info.CurrentVersion + Resources.Strings.aP();
                // The new font is assigned first and the old one is disposed when the `using`
                // ends, so the label never holds a disposed font. Each state sets its own size:
                // 13, 12 or 15.5 pt.
                using (System.Drawing.Font old = this.statusValueLabel.Font) this.statusValueLabel.Font = new System.Drawing.Font(Resources.Strings.G(), 13f, System.Drawing.FontStyle.Bold);
                this.statusValueLabel.ForeColor = System.Drawing.Color.FromArgb(22, 101, 52);
                this.statusDetailLabel.Text = Resources.Strings.TY();
                this.statusDetailLabel.ForeColor = System.Drawing.Color.FromArgb(21, 128, 61);
                downloadButton.Text = Resources.Strings.Ty() + info.CurrentVersion + Resources.Strings.aP();
                StyleButton(downloadButton, System.Drawing.Color.FromArgb(148, 163, 184), System.Drawing.Color.FromArgb(148, 163, 184), System.Drawing.Color.White);
                downloadButton.Enabled = false;
                this.progressLabel.Text = Resources.Strings.TZ() + info.CurrentVersion + Resources.Strings.Tz();
                return;
            }
            if (info.IsBlocked)
            {
                statusPanel.BackColor = System.Drawing.Color.FromArgb(254, 242, 242);
                statusPanel.Invalidate();
                this.statusTitleLabel.Text = Resources.Strings.tA();
                this.statusTitleLabel.ForeColor = System.Drawing.Color.FromArgb(153, 27, 27);
                // An expiry of `DateTime.MinValue`, or any year before 2000, is taken as "no real
                // date" and shown with fallback text instead. For example, a default `DateTime`
                // has year 1 and takes the fallback; 2030-06-01 is formatted.
                string expiry = info.ExpiryDate != System.DateTime.MinValue && info.ExpiryDate.Year >= 2000 ? info.ExpiryDate.ToString(Resources.Strings.Be()) : Resources.Strings.ta();
                this.statusValueLabel.Text = Resources.Strings.tB() + expiry + Resources.Strings.aP();
                using (System.Drawing.Font old = this.statusValueLabel.Font) this.statusValueLabel.Font = new System.Drawing.Font(Resources.Strings.G(), 12f, System.Drawing.FontStyle.Bold);
                this.statusValueLabel.ForeColor = System.Drawing.Color.FromArgb(185, 28, 28);
                this.statusDetailLabel.Text = Resources.Strings.tb() + info.LatestVersion + Resources.Strings.tC();
                this.statusDetailLabel.ForeColor = System.Drawing.Color.FromArgb(185, 28, 28);
                downloadButton.Text = Resources.Strings.tc() + info.LatestVersion;
                StyleButton(downloadButton, System.Drawing.Color.FromArgb(220, 38, 38), System.Drawing.Color.FromArgb(185, 28, 28), System.Drawing.Color.White);
                downloadButton.Enabled = true;
                this.progressLabel.Text = Resources.Strings.tD();
                return;
            }
            statusPanel.BackColor = System.Drawing.Color.FromArgb(254, 243, 199);
            statusPanel.Invalidate();
            this.statusTitleLabel.Text = Resources.Strings.td();
            this.statusTitleLabel.ForeColor = System.Drawing.Color.FromArgb(146, 64, 14);
            using (System.Drawing.Font old = this.statusValueLabel.Font) this.statusValueLabel.Font = new System.Drawing.Font(Resources.Strings.G(), 15.5f, System.Drawing.FontStyle.Bold);
            this.statusValueLabel.ForeColor = System.Drawing.Color.FromArgb(180, 83, 9);
            // Fills the large value label with the time left at once, so the display does not have
            // to wait up to a second for the first tick.
            this.UpdateCountdown(info.ExpiryDate);
            this.statusDetailLabel.Text = string.Format(Resources.Strings.tE(), info.ExpiryDate);
            this.statusDetailLabel.ForeColor = System.Drawing.Color.FromArgb(146, 64, 14);
            downloadButton.Text = Resources.Strings.tc() + info.LatestVersion;
            StyleButton(downloadButton, System.Drawing.Color.FromArgb(16, 124, 65), System.Drawing.Color.FromArgb(12, 98, 52), System.Drawing.Color.White);
            downloadButton.Enabled = true;
            this.progressLabel.Text = Resources.Strings.tD();
        }
        /// <summary>
        /// Runs once a second. It acts only for a licensed, non-exempt result. Before expiry it
        /// refreshes the countdown. After expiry it updates the result's status message and
        /// repaints, but only while the result is not yet blocked. Once blocked, ticks change
        /// nothing.
        /// </summary>
        private void CountdownTimer_Tick(object sender, System.EventArgs e)
        {
            UpdateInfo info = UpdateChecker.Current;
            if (info != null && info.IsLicensed && !info.IsExempt)
            {
                if (System.DateTime.Now > info.ExpiryDate)
                {
                    if (!info.IsBlocked)
                    {
                        UpdateChecker.UpdateStatusMessage(info);
                        this.ShowInfo(info);
                        return;
                    }
                }
                else
                {
                    this.UpdateCountdown(info.ExpiryDate);
                }
            }
        }
        /// <summary>
        /// Shows the days, hours, minutes and seconds parts of the time left, not their totals. For
        /// example, 26 h 3 min 4 s left gives Days=1, Hours=2, Minutes=3, Seconds=4. At zero or
        /// below it shows the fixed text used at startup.
        /// </summary>
        private void UpdateCountdown(System.DateTime expiry) { System.TimeSpan remaining = expiry - System.DateTime.Now; if (remaining.TotalSeconds <= 0) { this.statusValueLabel.Text = Resources.Strings.Ts(); return; } this.statusValueLabel.Text = string.Format(Resources.Strings.te(), remaining.Days, remaining.Hours, remaining.Minutes, remaining.Seconds); }
        /// <summary>
        /// Starts a chain of attempts at index 0, with both buttons disabled until the chain ends
        /// in success, cancellation or final failure. With no candidates, a single built-in URL is
        /// used.
        /// </summary>
        private void DownloadButton_Click(object sender, System.EventArgs e)
        {
            UpdateInfo info = UpdateChecker.Current;
            this.downloadUrls = (info != null && info.CandidateUrls != null && info.CandidateUrls.Count > 0) ? new List<string>(info.CandidateUrls) : new List<string> { Resources.Strings.tF() };
            currentUrlIndex = 0; downloadButton.Enabled = false; refreshButton.Enabled = false; this.StartDownload(currentUrlIndex);
        }
        /// <summary>
        /// Tries the URL at `index`. Failures move on to `index + 1`. These include an error in the
        /// completion event, a missing or too-small file, and an exception while starting. When the
        /// index passes the end of the list, the buttons come back and a warning is shown. Each
        /// call that moves on ends its own attempt before the next begins.
        /// </summary>
        private void StartDownload(int index)
        {
            if (index >= downloadUrls.Count) { downloadButton.Enabled = true; refreshButton.Enabled = true; this.progressLabel.Text = Resources.Strings.tf(); MessageBoxHelper.Show(this, Resources.Strings.tG(), Resources.Strings.tg(), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation); return; }
            string url = downloadUrls[index]; currentUrlIndex = index; progressBar.Value = 0; this.progressLabel.Text = Resources.Strings.tH();
            downloadPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Resources.Strings.th()); downloadStartTime = System.DateTime.Now;
            try
            {
                if (System.IO.File.Exists(downloadPath)) { try { System.IO.File.Delete(downloadPath); } catch { } }
                if (webClient != null) { try { webClient.Dispose(); } catch { } }
                // Adds the TLS 1.0, 1.1 and 1.2 flags with OR, keeping any already set. This
                // setting covers the whole process, not just this client.
                System.Net.ServicePointManager.SecurityProtocol |= System.Net.SecurityProtocolType.Tls | System.Net.SecurityProtocolType.Tls11 | System.Net.SecurityProtocolType.Tls12;
                webClient = new System.Net.WebClient(); webClient.Headers.Add(Resources.Strings.tI(), Resources.Strings.ti());
                webClient.DownloadProgressChanged += this.WebClient_DownloadProgressChanged;
                webClient.DownloadFileCompleted += (sender, e) =>
                {
                    // Handle completion on UI thread; a download cancelled by closing the form
                    // completes after the form is gone, and then there is nothing to update.
                    if (this.IsDisposed) return;
                    // `DownloadFileCompleted` may be raised off the UI thread, so every control
                    // update and every retry runs through `Invoke`.
                    this.Invoke(new System.Action(() => {
                        if (e.Error != null)
                        {
                            // A transport error moves on to the next URL. Only when none is left
                            // are the buttons restored and a warning shown.
                            int nextIndex = index + 1;
                            if (nextIndex < downloadUrls.Count) { this.progressLabel.Text = Resources.Strings.vL(); this.StartDownload(nextIndex); }
                            else { downloadButton.Enabled = true; refreshButton.Enabled = true; this.progressLabel.Text = Resources.Strings.vl(); MessageBoxHelper.Show(this, Resources.Strings.tG(), Resources.Strings.tg(), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation); }
                            return;
                        }
                        if (e.Cancelled) { downloadButton.Enabled = true; refreshButton.Enabled = true; this.progressLabel.Text = Resources.Strings.vM(); return; }
                        System.IO.FileInfo file = new System.IO.FileInfo(downloadPath);
                        // A file under 102400 bytes (100 KiB) counts as a failed download, even
                        // when the transfer itself reported no error. Such a result moves on to
                        // the next URL the same way an error does.
                        if (!file.Exists || file.Length < 102400)
                        {
                            int nextIndex = index + 1;
                            if (nextIndex < downloadUrls.Count) { this.StartDownload(nextIndex); return; }
                            downloadButton.Enabled = true; refreshButton.Enabled = true; this.progressLabel.Text = Resources.Strings.vl(); MessageBoxHelper.Show(this, Resources.Strings.tG(), Resources.Strings.tg(), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation); return;
                        }
                        progressBar.Value = 100; downloadButton.Enabled = true; refreshButton.Enabled = true; this.progressLabel.Text = Resources.Strings.vm();
                        System.Windows.Forms.DialogResult result = MessageBoxHelper.Show(this, Resources.Strings.vN(), Resources.Strings.vn(), System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Asterisk);
                        // Choosing Yes starts the downloaded file through the shell and closes
                        // this dialog. If the start fails, the dialog stays open and shows the
                        // exception message.
                        if (result == System.Windows.Forms.DialogResult.Yes) { try { System.Diagnostics.Process.Start(downloadPath); this.Close(); } catch (System.Exception ex) { MessageBoxHelper.Show(this, Resources.Strings.vO() + ex.Message, Resources.Strings.Ca(), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand); } }
                    }));
                };
                // Returns at once; the rest of the attempt happens in the progress and completion
                // handlers.
                webClient.DownloadFileAsync(new System.Uri(url), downloadPath);
            }
            catch (System.Exception ex)
            {
                // Exceptions thrown before the async call starts, such as from building the `Uri`,
                // also move on to the next URL, so a bad entry in the list does not end the chain.
                int nextIndex = index + 1;
                if (nextIndex < downloadUrls.Count) { this.StartDownload(nextIndex); }
                else { downloadButton.Enabled = true; refreshButton.Enabled = true; this.progressLabel.Text = Resources.Strings.tJ() + ex.Message; MessageBoxHelper.Show(this, Resources.Strings.tj() + ex.Message, Resources.Strings.Ca(), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand); }
            }
        }
        /// <summary>
        /// Derives the border from the panel's current back color, 10% darker, so the border
        /// follows the state colors set in `ShowInfo`.
        /// </summary>
        private void StatusPanel_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
        {
            System.Drawing.Color borderColor = System.Windows.Forms.ControlPaint.Dark(statusPanel.BackColor, 0.1f);
            using (System.Drawing.Pen pen = new System.Drawing.Pen(borderColor, 1))
                e.Graphics.DrawRectangle(pen, 0, 0, statusPanel.Width - 1, statusPanel.Height - 1);
        }
        private void RefreshButton_Click(object sender, System.EventArgs e) { this.RefreshInfo(true, true); }
        /// <summary>
        /// When the result is blocked, not exempt, and this dialog was opened with `enforceBlock`,
        /// a warning with the expiry date and latest version is shown first. The dialog closes in
        /// every case.
        /// </summary>
        private void CloseButton_Click(object sender, System.EventArgs e)
        {
            UpdateInfo info = UpdateChecker.Current;
            if (info != null && info.IsBlocked && !info.IsExempt && enforceBlock)
                MessageBoxHelper.Show(this, Resources.Strings.tK() + info.ExpiryDate.ToString(Resources.Strings.Be()) + Resources.Strings.tk() + info.LatestVersion + Resources.Strings.tL(), Resources.Strings.tl(), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
            this.Close();
        }
        /// <summary>
        /// Stops the timer, cancels any download still running, and disposes the client. The cancel
        /// makes `DownloadFileCompleted` fire later, which the handler's disposed check allows for.
        /// </summary>
        private void UpdateForm_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e) { if (countdownTimer != null) countdownTimer.Stop(); if (webClient != null && webClient.IsBusy) webClient.CancelAsync(); if (webClient != null) webClient.Dispose(); }

        /// <summary>
        /// Callback for `CheckAsync`, which may run on another thread. It hands the result to
        /// `ShowInfo` on the UI thread. It returns at once when the form is already disposed, and
        /// exceptions are swallowed, so a result that arrives after the form closes is dropped
        /// without effect.
        /// </summary>
        private void OnInfoReceived(UpdateInfo info)
        {
            try
            {
                if (this.IsDisposed) return;
                if (this.InvokeRequired)
                {
                    this.Invoke(new System.Action(() => this.ShowInfo(info)));
                }
                else
                {
                    this.ShowInfo(info);
                }
            }
            catch { }
        }

        /// <summary>
        /// `Invoke` is synchronous, so the download's event thread waits until the labels are
        /// updated.
        /// </summary>
        private void WebClient_DownloadProgressChanged(object sender, System.Net.DownloadProgressChangedEventArgs e)
        {
            if (this.IsDisposed) return;
            this.Invoke(new System.Action(() =>
            {
                progressBar.Value = e.ProgressPercentage;
                // 1048576 is the number of bytes in a MiB, so these values are in MB.
                double receivedMb = e.BytesReceived / 1048576.0;
                double totalMb = e.TotalBytesToReceive / 1048576.0;
                // Elapsed time is clamped to at least 0.1 s to avoid dividing by zero on an early
                // event. Speed is the average since this attempt began; for example, 5 MB received
                // after 2 s shows 2.5 MB/s.
                double elapsedSeconds = Math.Max(0.1, (System.DateTime.Now - downloadStartTime).TotalSeconds);
                double speed = receivedMb / elapsedSeconds;
                // When the server gives no total length, `TotalBytesToReceive` is not positive.
                // The label then uses the shorter format with only the amount received and the
                // speed.
                progressLabel.Text = totalMb > 0 ? string.Format(Resources.Strings.vb(), receivedMb, totalMb, e.ProgressPercentage, speed) : string.Format(Resources.Strings.vC(), receivedMb, speed);
            }));
        }
    }
}
