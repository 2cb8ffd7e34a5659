/*
 * Runs a five-step desktop wizard that unpacks an embedded zip of a browser extension into two
 * folders and then walks the user through loading it into Chrome by hand. The constructor fixes
 * the order of work: it locates Chrome and its user-data folder, extracts the archive, builds the
 * fixed layout, renders the current step and starts a two-second timer that scans Chrome profile
 * preference files for the extension. CurrentStep is the only navigation state. The Back, Next and
 * pill buttons change it and then call UpdateStepUI, which rebuilds the pills and the step's
 * action controls from scratch. Main either runs the form normally or, given a --screenshot
 * argument, renders one step to a PNG file and exits.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace ZalvoBex
{
    /// <summary>
    /// Holds the wizard's state and controls; the public step field and controls let Main set a
    /// step and render it without any clicks.
    /// </summary>
    public class InstallerForm : Form
    {
        /// <summary>
        /// Per-user copy of the unpacked extension under the local application data folder; only
        /// ExtractExtension writes to or reads this path.
        /// </summary>
        private string extensionDir;
        /// <summary>
        /// Desktop copy of the extension; steps 1 and 4 show this folder, copy it to the clipboard
        /// and open it in Explorer, so this is the copy the user picks in the browser.
        /// </summary>
        private string desktopFolder;
        /// <summary>
        /// Set once by DetectBrowsers before BuildUI reads its Name; the install check reads its
        /// UserDataDir to find profiles.
        /// </summary>
        private BrowserOption selectedBrowser;
        // Null when the extension was unpacked; otherwise why it was not, shown on step 1.
        private string extractError;
        /// <summary>
        /// Polls for the extension every two seconds while the form is open; see the constructor
        /// for what each tick does.
        /// </summary>
        private System.Windows.Forms.Timer monitorTimer;

        /// <summary>
        /// Step shown, kept between 1 and 5 by the buttons; code that sets it directly, as Main
        /// does, must then call UpdateStepUI or the screen will not follow.
        /// </summary>
        public int CurrentStep = 1;

        /// <summary>
        /// Assigned in BuildUI, so these stay null until the constructor has run it.
        /// </summary>
        public StepIllustrationPanel Illustration;
        public Label LblStepHeader;
        public Label LblStepTitle;
        public Label LblStepDesc;
        public Panel PnlStepActions;
        public Button BtnBack;
        public Button BtnNext;
        public Label LblStatusPill;

        /// <summary>
        /// Its children are rebuilt on every step change by BuildStepPills.
        /// </summary>
        public Panel PnlStepPills;

        /// <summary>
        /// Set to true on the first successful detection and never reset, so the status pill turns
        /// green once and stays green even if the extension is later removed.
        /// </summary>
        private bool isInstalledVerified = false;

        public InstallerForm()
        {
            this.Text = "AlriDor Connect Setup — Step-by-Step Guide";
            this.Size = new Size(610, 680);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.BackColor = Color.FromArgb(248, 250, 252);
            this.Font = new Font("Segoe UI", 9F);

            // Set form icon
            try
            {
                // When the icon resource is missing the default icon remains, and any error while
                // loading it is ignored so the form still opens.
                using (Stream iconStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("app_icon"))
                {
                    if (iconStream != null)
                    {
                        this.Icon = new Icon(iconStream);
                    }
                }
            }
            catch { }

            // Folders
            string localAppData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            // Both paths are set here, before ExtractExtension writes to them and before step 1
            // shows the desktop one.
            this.extensionDir = Path.Combine(localAppData, "ZalvoBex", "Extension");
            string desktop = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
            this.desktopFolder = Path.Combine(desktop, "AlriDor Connect Extension");

            // Detect Browsers
            DetectBrowsers();

            // Extract bundled extension
            ExtractExtension();

            // Setup UI
            BuildUI();
            // Order matters: BuildUI reads selectedBrowser.Name, so DetectBrowsers must run first;
            // the step 1 text reads extractError, so extraction must finish before this first
            // render; and this render needs the controls that BuildUI creates.
            UpdateStepUI();

            // Active monitor timer (checks every 2s if installed in Chrome)
            monitorTimer = new System.Windows.Forms.Timer();
            // 2000 ms between checks; each check can read every profile's preference files, so a
            // shorter interval means more disk reads. The first check runs two seconds after
            // start, not immediately.
            monitorTimer.Interval = 2000;
            monitorTimer.Tick += (s, e) =>
            {
                // Once isInstalledVerified is true the short-circuit skips the file scan, although
                // the timer itself keeps ticking.
                if (!isInstalledVerified && CheckIfInstalledInSelectedBrowser())
                {
                    isInstalledVerified = true;
                    // Only the footer pill changes. The current step is left as it is, and later
                    // step changes do not reset this text.
                    LblStatusPill.Text = "OK - AlriDor extension detected in Chrome!";
                    LblStatusPill.ForeColor = Color.FromArgb(22, 101, 52);
                    LblStatusPill.BackColor = Color.FromArgb(220, 252, 231);
                }
            };
            monitorTimer.Start();
        }

        private void DetectBrowsers()
        {
            // UserDataDir is filled whether or not chrome.exe is found, because the install check
            // only needs this folder.
            string localAppData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            string chromeUserDataDir = Path.Combine(localAppData, "Google", "Chrome", "User Data");
            
            // Tries the Program Files folder first; the x86 folder is checked only when the
            // executable is not found there.
            string chromeExe = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "Google", "Chrome", "Application", "chrome.exe");
            // Falls back to the 32-bit Program Files folder. If neither path exists, Path keeps
            // the x86 path and Installed is false.
            if (!File.Exists(chromeExe))
            {
                chromeExe = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), "Google", "Chrome", "Application", "chrome.exe");
            }

            // ExtensionUrl is the same address that step 2 shows and copies.
            this.selectedBrowser = new BrowserOption
            {
                Name = "Google Chrome",
                Path = chromeExe,
                ExtensionUrl = "chrome://extensions",
                UserDataDir = chromeUserDataDir,
                Installed = File.Exists(chromeExe)
            };
        }

        /// <summary>
        /// Copies every bundled entry twice, into extensionDir and into desktopFolder, overwriting
        /// existing files. Any exception stops the remaining entries, can leave a partial copy, and
        /// is kept in extractError for step 1 to tell the user.
        /// </summary>
        private void ExtractExtension()
        {
            // The try wraps every step, so a failure becomes extractError for step 1 instead of an
            // exception escaping the constructor into Main.
            try
            {
                // Both roots are created first, so files at the archive's top level have a folder
                // to land in even when the archive holds no folder entries.
                if (!Directory.Exists(extensionDir)) Directory.CreateDirectory(extensionDir);
                if (!Directory.Exists(desktopFolder)) Directory.CreateDirectory(desktopFolder);

                using (Stream zipStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("extension_zip"))
                {
                    // If the resource is absent, both folders have already been created but stay
                    // empty, and step 1 says so.
                    if (zipStream == null) throw new FileNotFoundException("The bundled extension is missing.");
                    // The nested usings dispose the archive before the resource stream it reads
                    // from.
                    using (ZipArchive archive = new ZipArchive(zipStream, ZipArchiveMode.Read))
                    {
                        // Each entry is written to the per-user folder and then to the desktop
                        // folder before the next entry starts, so after a failure the two copies
                        // differ by at most one entry.
                        foreach (ZipArchiveEntry entry in archive.Entries)
                        {
                            // FullName keeps the archive's relative folders, so an entry such as
                            // icons/a.png lands in an icons subfolder under extensionDir.
                            string destPathLocal = Path.Combine(extensionDir, entry.FullName);
                            string destDirLocal = Path.GetDirectoryName(destPathLocal);
                            // The parent folder is created before each file, so a file entry still
                            // works when it comes before its folder entry or has none; the guard
                            // skips a null or empty parent.
                            if (!string.IsNullOrEmpty(destDirLocal) && !Directory.Exists(destDirLocal))
                            {
                                Directory.CreateDirectory(destDirLocal);
                            }
                            // Folder entries such as icons/ have an empty Name, so they only
                            // create the folder above and write no file. The true flag overwrites
                            // files left by an earlier run.
                            if (!string.IsNullOrEmpty(entry.Name))
                            {
                                entry.ExtractToFile(destPathLocal, true);
                            }

                            // The same steps are repeated for the desktop copy, extracting the
                            // entry a second time rather than copying the file just written.
                            string destPathDesktop = Path.Combine(desktopFolder, entry.FullName);
                            string destDirDesktop = Path.GetDirectoryName(destPathDesktop);
                            if (!string.IsNullOrEmpty(destDirDesktop) && !Directory.Exists(destDirDesktop))
                            {
                                Directory.CreateDirectory(destDirDesktop);
                            }
                            if (!string.IsNullOrEmpty(entry.Name))
                            {
                                entry.ExtractToFile(destPathDesktop, true);
                            }
                        }
                    }
                }
            }
            catch (Exception ex) { extractError = ex.Message; }
        }

        /// <summary>
        /// Creates every fixed control once, at absolute coordinates; later only the pills and the
        /// step actions are replaced, by BuildStepPills and UpdateStepUI.
        /// </summary>
        private void BuildUI()
        {
            // Header with logo
            Panel pnlHeader = new Panel
            {
                Location = new Point(0, 0),
                Size = new Size(610, 75),
                BackColor = Color.White
            };
            // The border is drawn on the panel's last pixel row, y 74 of a 75-pixel-high panel, so
            // it sits directly above the pills bar at y 75.
            pnlHeader.Paint += (s, e) => {
                using (Pen p = new Pen(Color.FromArgb(226, 232, 240), 1)) {
                    e.Graphics.DrawLine(p, 0, 74, 610, 74);
                }
            };

            PictureBox logo = new PictureBox
            {
                Location = new Point(18, 14),
                Size = new Size(46, 46),
                SizeMode = PictureBoxSizeMode.Zoom
            };

            try
            {
                using (Stream logoStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("logo_png"))
                {
                    // A missing or unreadable logo leaves the picture box empty and does not stop
                    // setup.
                    if (logoStream != null) logo.Image = Image.FromStream(logoStream);
                }
            }
            catch { }
            pnlHeader.Controls.Add(logo);

            Label lblMainTitle = new Label
            {
                Text = "AlriDor Connect Setup",
                Font = new Font("Segoe UI", 13.5F, FontStyle.Bold),
                ForeColor = Color.FromArgb(15, 23, 42),
                Location = new Point(72, 14),
                AutoSize = true
            };
            pnlHeader.Controls.Add(lblMainTitle);

            Label lblSubtitle = new Label
            {
                Text = "Interactive Manual Installation Assistant • v1.3.2",
                Font = new Font("Segoe UI", 8.8F),
                ForeColor = Color.FromArgb(100, 116, 139),
                Location = new Point(74, 40),
                AutoSize = true
            };
            pnlHeader.Controls.Add(lblSubtitle);

            this.Controls.Add(pnlHeader);

            // Progress Pills bar
            PnlStepPills = new Panel
            {
                Location = new Point(0, 75),
                Size = new Size(610, 42),
                BackColor = Color.FromArgb(241, 245, 249)
            };
            // Same bottom border as the header, on row 41 of the 42-pixel-high bar.
            PnlStepPills.Paint += (s, e) => {
                using (Pen p = new Pen(Color.FromArgb(226, 232, 240), 1)) {
                    e.Graphics.DrawLine(p, 0, 41, 610, 41);
                }
            };

            // At this point CurrentStep is 1, so the first pill is highlighted; UpdateStepUI
            // rebuilds all the pills again straight afterwards.
            BuildStepPills();
            this.Controls.Add(PnlStepPills);

            // Main Step Panel
            Panel pnlStepCard = new Panel
            {
                Location = new Point(18, 126),
                Size = new Size(560, 440),
                BackColor = Color.White
            };
            // DrawRectangle with a one-pixel pen covers width plus one pixels, so 559 by 439 puts
            // the frame exactly on the edge of the 560 by 440 card.
            pnlStepCard.Paint += (s, e) => {
                using (Pen p = new Pen(Color.FromArgb(226, 232, 240), 1)) {
                    e.Graphics.DrawRectangle(p, 0, 0, 559, 439);
                }
            };

            // These placeholder texts are replaced by the first UpdateStepUI call.
            LblStepHeader = new Label
            {
                Text = "STEP 1 OF 5",
                Font = new Font("Segoe UI", 8.5F, FontStyle.Bold),
                ForeColor = Color.FromArgb(37, 99, 235),
                Location = new Point(18, 12),
                AutoSize = true,
                UseMnemonic = false
            };
            pnlStepCard.Controls.Add(LblStepHeader);

            // UseMnemonic is off so that an ampersand, as in step 4's title "'Load Unpacked' &
            // Select Folder", is shown as written instead of underlining the next character.
            LblStepTitle = new Label
            {
                Text = "Step Title",
                Font = new Font("Segoe UI", 12F, FontStyle.Bold),
                ForeColor = Color.FromArgb(15, 23, 42),
                Location = new Point(18, 30),
                Size = new Size(520, 26),
                UseMnemonic = false
            };
            pnlStepCard.Controls.Add(LblStepTitle);

            LblStepDesc = new Label
            {
                Text = "Step Description...",
                Font = new Font("Segoe UI", 9F),
                ForeColor = Color.FromArgb(71, 85, 105),
                Location = new Point(18, 56),
                Size = new Size(520, 36),
                UseMnemonic = false
            };
            pnlStepCard.Controls.Add(LblStepDesc);

            // Dynamic Illustration Panel
            Illustration = new StepIllustrationPanel
            {
                StepIndex = 1,
                BrowserName = this.selectedBrowser.Name,
                Location = new Point(18, 96),
                Size = new Size(524, 215)
            };
            pnlStepCard.Controls.Add(Illustration);

            // Dynamic Actions panel below illustration
            PnlStepActions = new Panel
            {
                Location = new Point(18, 320),
                Size = new Size(524, 110),
                BackColor = Color.Transparent
            };
            pnlStepCard.Controls.Add(PnlStepActions);

            this.Controls.Add(pnlStepCard);

            // Navigation Footer
            Panel pnlFooter = new Panel
            {
                Location = new Point(0, 576),
                Size = new Size(610, 65),
                BackColor = Color.White
            };
            // Border on row 0 separates the footer from the card above it.
            pnlFooter.Paint += (s, e) => {
                using (Pen p = new Pen(Color.FromArgb(226, 232, 240), 1)) {
                    e.Graphics.DrawLine(p, 0, 0, 610, 0);
                }
            };

            BtnBack = new Button
            {
                Text = "← Previous Step",
                Font = new Font("Segoe UI", 9.5F, FontStyle.Bold),
                ForeColor = Color.FromArgb(71, 85, 105),
                BackColor = Color.FromArgb(241, 245, 249),
                FlatStyle = FlatStyle.Flat,
                Location = new Point(18, 12),
                Size = new Size(130, 40),
                Cursor = Cursors.Hand,
                UseMnemonic = false
            };
            BtnBack.FlatAppearance.BorderColor = Color.FromArgb(203, 213, 225);
            BtnBack.Click += (s, e) => {
                // The guard keeps CurrentStep at 1 or above, in addition to the button being
                // disabled on step 1.
                if (CurrentStep > 1) {
                    CurrentStep--;
                    UpdateStepUI();
                }
            };
            pnlFooter.Controls.Add(BtnBack);

            // Starting footer text; only the install check replaces it.
            LblStatusPill = new Label
            {
                Text = "No windows are forced open • Proceed at your own pace",
                Font = new Font("Segoe UI", 8.2F),
                ForeColor = Color.FromArgb(100, 116, 139),
                Location = new Point(155, 14),
                Size = new Size(270, 36),
                TextAlign = ContentAlignment.MiddleCenter,
                UseMnemonic = false
            };
            pnlFooter.Controls.Add(LblStatusPill);

            BtnNext = new Button
            {
                Text = "Next Step  →",
                Font = new Font("Segoe UI", 9.5F, FontStyle.Bold),
                ForeColor = Color.White,
                BackColor = Color.FromArgb(37, 99, 235),
                FlatStyle = FlatStyle.Flat,
                Location = new Point(440, 12),
                Size = new Size(138, 40),
                Cursor = Cursors.Hand,
                UseMnemonic = false
            };
            BtnNext.FlatAppearance.BorderSize = 0;
            BtnNext.Click += (s, e) => {
                // Steps 1 to 4 advance by one. On step 5 the same button launches WhatsApp Web and
                // closes the form.
                if (CurrentStep < 5) {
                    CurrentStep++;
                    UpdateStepUI();
                } else {
                    // The launch goes through the shell's default handler. A failure is ignored
                    // and the form still closes.
                    try { Process.Start(new ProcessStartInfo("https://web.whatsapp.com") { UseShellExecute = true }); } catch { }
                    this.Close();
                }
            };
            pnlFooter.Controls.Add(BtnNext);

            this.Controls.Add(pnlFooter);
        }

        /// <summary>
        /// Rebuilds all five pills so their colours follow CurrentStep: the current pill is bold
        /// blue with a border, earlier ones are green and later ones are grey.
        /// </summary>
        private void BuildStepPills()
        {
            // The old pills and their fonts are released before the new ones are built.
            DisposeControls(PnlStepPills);
            // Clear removes anything DisposeControls left behind, so the new pills never stack on
            // the old ones.
            PnlStepPills.Controls.Clear();
            string[] headers = { "1. Extract", "2. Extensions", "3. Dev Mode", "4. Load Folder", "5. Ready" };
            // Pills are 104 wide and placed 110 apart, leaving 6-pixel gaps; the fifth starts at
            // 20 + 4 × 110 = 460 and ends at 564, inside the 610-wide bar.
            int pillWidth = 110;
            int startX = 20;

            for (int i = 0; i < headers.Length; i++)
            {
                // stepNum is declared inside the loop, so each click handler captures its own
                // value. Clicking the third pill sets CurrentStep to 3, not to the loop's final
                // count.
                int stepNum = i + 1;
                Button btnPill = new Button
                {
                    Text = headers[i],
                    Font = new Font("Segoe UI", 8.2F, (stepNum == CurrentStep) ? FontStyle.Bold : FontStyle.Regular),
                    ForeColor = (stepNum == CurrentStep) ? Color.FromArgb(37, 99, 235) : (stepNum < CurrentStep ? Color.FromArgb(22, 101, 52) : Color.FromArgb(100, 116, 139)),
                    BackColor = (stepNum == CurrentStep) ? Color.FromArgb(239, 246, 255) : Color.FromArgb(241, 245, 249),
                    FlatStyle = FlatStyle.Flat,
                    Location = new Point(startX + (i * pillWidth), 6),
                    Size = new Size(104, 30),
                    Cursor = Cursors.Hand
                };
                btnPill.FlatAppearance.BorderSize = (stepNum == CurrentStep) ? 1 : 0;
                btnPill.FlatAppearance.BorderColor = Color.FromArgb(191, 219, 254);
                // Pills allow a jump to any step in either direction, unlike Back and Next, which
                // move one step at a time.
                btnPill.Click += (s, e) => {
                    CurrentStep = stepNum;
                    UpdateStepUI();
                };
                PnlStepPills.Controls.Add(btnPill);
            }
        }

        /// <summary>
        /// Disposes every control in the panel and the font each one was given.
        /// </summary>
        private static void DisposeControls(Panel panel)
        {
            // ToArray takes a snapshot first, because disposing a child removes it from
            // panel.Controls, which would otherwise change the collection while it is being
            // walked.
            foreach (Control old in panel.Controls.Cast<Control>().ToArray())
            {
                // The font is read before the control is disposed and released after it, since
                // each control built here gets a Font of its own.
                Font oldFont = old.Font;
                old.Dispose();
                oldFont.Dispose();
            }
        }

        /// <summary>
        /// Assumes BuildUI has run. With a CurrentStep outside 1 to 5 no case matches, so the
        /// actions panel stays empty and the title and description keep their previous text.
        /// </summary>
        public void UpdateStepUI()
        {
            BuildStepPills();
            Illustration.StepIndex = CurrentStep;
            // Invalidate makes the illustration repaint with the new StepIndex.
            Illustration.Invalidate();

            // For example, step 3 produces STEP 3 OF 5.
            LblStepHeader.Text = "STEP " + CurrentStep + " OF 5";
            BtnBack.Enabled = (CurrentStep > 1);
            // On the last step Next becomes the launch button, matching the else branch of its
            // Click handler.
            BtnNext.Text = (CurrentStep == 5) ? "Launch WhatsApp ✔" : "Next Step  →";

            // Clearing first ensures only the current step's action controls are shown. The old
            // controls and their fonts are released.
            DisposeControls(PnlStepActions);
            PnlStepActions.Controls.Clear();

            switch (CurrentStep)
            {
                case 1:
                    LblStepTitle.Text = "Step 1: Extension Files Unpacked";
                    // extractError selects the text, so a failed unpack is reported here instead
                    // of saying the files are ready.
                    LblStepDesc.Text = extractError == null ? "Your AlriDor extension files are unpacked to your Desktop. No auto-setup is run." : "The extension files could not be unpacked: " + extractError;

                    // Read-only so the user can still select and copy the path by hand.
                    TextBox txtFolderPath = new TextBox
                    {
                        Text = desktopFolder,
                        ReadOnly = true,
                        Font = new Font("Segoe UI", 9F),
                        Location = new Point(0, 10),
                        Size = new Size(360, 26)
                    };
                    PnlStepActions.Controls.Add(txtFolderPath);

                    Button btnCopy = new Button
                    {
                        Text = "Copy Folder Path",
                        Font = new Font("Segoe UI", 8.8F, FontStyle.Bold),
                        ForeColor = Color.FromArgb(37, 99, 235),
                        BackColor = Color.FromArgb(239, 246, 255),
                        FlatStyle = FlatStyle.Flat,
                        Location = new Point(370, 8),
                        Size = new Size(140, 30),
                        Cursor = Cursors.Hand
                    };
                    btnCopy.FlatAppearance.BorderColor = Color.FromArgb(191, 219, 254);
                    btnCopy.Click += (s, e) => {
                        // If the clipboard call throws, for example while another process holds
                        // the clipboard, the button keeps its text and no error appears. "Copied!"
                        // lasts until the step is rebuilt.
                        try { Clipboard.SetText(desktopFolder); btnCopy.Text = "Copied!  ✔"; btnCopy.ForeColor = Color.FromArgb(22, 101, 52); } catch { }
                    };
                    PnlStepActions.Controls.Add(btnCopy);

                    Label lblTip = new Label
                    {
                        Text = "Click 'Next Step' to see how to open Extensions in Google Chrome.",
                        Font = new Font("Segoe UI", 8.2F, FontStyle.Italic),
                        ForeColor = Color.FromArgb(100, 116, 139),
                        Location = new Point(0, 48),
                        Size = new Size(500, 20)
                    };
                    PnlStepActions.Controls.Add(lblTip);
                    break;

                case 2:
                    LblStepTitle.Text = "Step 2: Open Extensions in Chrome";
                    LblStepDesc.Text = "Open Google Chrome and go to the extensions screen (chrome://extensions).";

                    TextBox txtUrl = new TextBox
                    {
                        Text = "chrome://extensions",
                        ReadOnly = true,
                        Font = new Font("Segoe UI", 9.5F, FontStyle.Bold),
                        Location = new Point(0, 10),
                        Size = new Size(220, 26)
                    };
                    PnlStepActions.Controls.Add(txtUrl);

                    Button btnCopyUrl = new Button
                    {
                        Text = "Copy URL",
                        Font = new Font("Segoe UI", 8.8F, FontStyle.Bold),
                        ForeColor = Color.FromArgb(71, 85, 105),
                        BackColor = Color.FromArgb(241, 245, 249),
                        FlatStyle = FlatStyle.Flat,
                        Location = new Point(230, 8),
                        Size = new Size(110, 30),
                        Cursor = Cursors.Hand
                    };
                    btnCopyUrl.FlatAppearance.BorderColor = Color.FromArgb(203, 213, 225);
                    btnCopyUrl.Click += (s, e) => {
                        try { Clipboard.SetText("chrome://extensions"); btnCopyUrl.Text = "Copied! ✔"; } catch { }
                    };
                    PnlStepActions.Controls.Add(btnCopyUrl);

                    Button btnOpenUrl = new Button
                    {
                        Text = "Open Tab in Chrome",
                        Font = new Font("Segoe UI", 8.8F, FontStyle.Bold),
                        ForeColor = Color.FromArgb(37, 99, 235),
                        BackColor = Color.FromArgb(239, 246, 255),
                        FlatStyle = FlatStyle.Flat,
                        Location = new Point(350, 8),
                        Size = new Size(160, 30),
                        Cursor = Cursors.Hand
                    };
                    btnOpenUrl.FlatAppearance.BorderColor = Color.FromArgb(191, 219, 254);
                    btnOpenUrl.Click += (s, e) => {
                        try { 
                            // Tries to start the browser executable by name; if that throws, the
                            // URL is handed to the shell instead, and a second failure is ignored.
                            Process.Start(new ProcessStartInfo("chrome.exe", "--new-window chrome://extensions") { UseShellExecute = true }); 
                        } catch {
                            try { Process.Start(new ProcessStartInfo("chrome://extensions") { UseShellExecute = true }); } catch { }
                        }
                    };
                    PnlStepActions.Controls.Add(btnOpenUrl);

                    Label lblOpNote = new Label
                    {
                        Text = "Note: Opening the tab is purely optional and manual — nothing opens without your click.",
                        Font = new Font("Segoe UI", 8.2F, FontStyle.Italic),
                        ForeColor = Color.FromArgb(100, 116, 139),
                        Location = new Point(0, 48),
                        Size = new Size(500, 20)
                    };
                    PnlStepActions.Controls.Add(lblOpNote);
                    break;

                case 3:
                    LblStepTitle.Text = "Step 3: Turn ON Developer Mode";
                    LblStepDesc.Text = "In the upper-right corner of the Extensions page, switch 'Developer mode' to ON.";

                    // One label holds three lines separated by \n, and its 60-pixel height fits
                    // them.
                    Label lblDevInfo = new Label
                    {
                        Text = "• Look at the top right of your Chrome screen\n• Click the toggle switch so it becomes blue\n• The 'Load unpacked' button will now appear on the top-left toolbar",
                        Font = new Font("Segoe UI", 9F),
                        ForeColor = Color.FromArgb(51, 65, 85),
                        Location = new Point(0, 6),
                        Size = new Size(500, 60)
                    };
                    PnlStepActions.Controls.Add(lblDevInfo);
                    break;

                case 4:
                    LblStepTitle.Text = "Step 4: Click 'Load Unpacked' & Select Folder";
                    LblStepDesc.Text = "Click 'Load unpacked' in Chrome, then pick the AlriDor folder on your Desktop.";

                    Button btnCopyPath = new Button
                    {
                        Text = "Copy Desktop Folder Path",
                        Font = new Font("Segoe UI", 8.8F, FontStyle.Bold),
                        ForeColor = Color.FromArgb(37, 99, 235),
                        BackColor = Color.FromArgb(239, 246, 255),
                        FlatStyle = FlatStyle.Flat,
                        Location = new Point(0, 8),
                        Size = new Size(220, 32),
                        Cursor = Cursors.Hand
                    };
                    btnCopyPath.FlatAppearance.BorderColor = Color.FromArgb(191, 219, 254);
                    // Copies the same desktopFolder shown on step 1, which is the folder to choose
                    // in the browser's dialog.
                    btnCopyPath.Click += (s, e) => {
                        try { Clipboard.SetText(desktopFolder); btnCopyPath.Text = "Copied! ✔"; } catch { }
                    };
                    PnlStepActions.Controls.Add(btnCopyPath);

                    Button btnOpen = new Button
                    {
                        Text = "Reveal Folder in Explorer",
                        Font = new Font("Segoe UI", 8.8F, FontStyle.Bold),
                        ForeColor = Color.FromArgb(71, 85, 105),
                        BackColor = Color.FromArgb(241, 245, 249),
                        FlatStyle = FlatStyle.Flat,
                        Location = new Point(230, 8),
                        Size = new Size(200, 32),
                        Cursor = Cursors.Hand
                    };
                    btnOpen.FlatAppearance.BorderColor = Color.FromArgb(203, 213, 225);
                    btnOpen.Click += (s, e) => {
                        // Opens Explorer on the desktop copy; if the start fails, nothing visible
                        // happens.
                        try { Process.Start(new ProcessStartInfo("explorer.exe", desktopFolder) { UseShellExecute = true }); } catch { }
                    };
                    PnlStepActions.Controls.Add(btnOpen);

                    Label lblDlgInfo = new Label
                    {
                        Text = "In the Chrome folder selection dialog, choose 'AlriDor Connect Extension' and click 'Select Folder'.",
                        Font = new Font("Segoe UI", 8.2F, FontStyle.Italic),
                        ForeColor = Color.FromArgb(100, 116, 139),
                        Location = new Point(0, 48),
                        Size = new Size(520, 20)
                    };
                    PnlStepActions.Controls.Add(lblDlgInfo);
                    break;

                case 5:
                    LblStepTitle.Text = "Step 5: Pin Extension & Launch WhatsApp Web";
                    LblStepDesc.Text = "Installation complete! Pin AlriDor to your Chrome toolbar and open WhatsApp Web.";

                    Button btnOpenWa = new Button
                    {
                        Text = "Open WhatsApp Web",
                        Font = new Font("Segoe UI", 9.2F, FontStyle.Bold),
                        ForeColor = Color.White,
                        BackColor = Color.FromArgb(16, 185, 129),
                        FlatStyle = FlatStyle.Flat,
                        Location = new Point(0, 8),
                        Size = new Size(240, 34),
                        Cursor = Cursors.Hand,
                        UseMnemonic = false
                    };
                    btnOpenWa.FlatAppearance.BorderSize = 0;
                    // Launches the site but, unlike Next on this step, leaves the wizard open.
                    btnOpenWa.Click += (s, e) => {
                        try { Process.Start(new ProcessStartInfo("https://web.whatsapp.com") { UseShellExecute = true }); } catch { }
                    };
                    PnlStepActions.Controls.Add(btnOpenWa);

                    Button btnOpenCrm = new Button
                    {
                        Text = "Open Cloud CRM",
                        Font = new Font("Segoe UI", 8.8F, FontStyle.Bold),
                        ForeColor = Color.FromArgb(37, 99, 235),
                        BackColor = Color.FromArgb(239, 246, 255),
                        FlatStyle = FlatStyle.Flat,
                        Location = new Point(250, 8),
                        Size = new Size(150, 34),
                        Cursor = Cursors.Hand,
                        UseMnemonic = false
                    };
                    btnOpenCrm.FlatAppearance.BorderColor = Color.FromArgb(191, 219, 254);
                    // Opens a second site the same way; launch errors are ignored.
                    btnOpenCrm.Click += (s, e) => {
                        try { Process.Start(new ProcessStartInfo("https://connect.salesdesk.example") { UseShellExecute = true }); } catch { }
                    };
                    PnlStepActions.Controls.Add(btnOpenCrm);

                    Label lblReady = new Label
                    {
                        Text = "The AlriDor sidebar will appear on the right side of WhatsApp Web automatically.",
                        Font = new Font("Segoe UI", 8.2F, FontStyle.Italic),
                        ForeColor = Color.FromArgb(100, 116, 139),
                        Location = new Point(0, 50),
                        Size = new Size(520, 20)
                    };
                    PnlStepActions.Controls.Add(lblReady);
                    break;
            }
        }

        /// <summary>
        /// Reads Secure Preferences and then Preferences in each matching profile and returns true
        /// on the first file whose text holds both the literal location string and the extension's
        /// name string. Both are plain substring tests over the whole file, so the two can match in
        /// different parts of it. Any exception ends the whole scan with false, including profiles
        /// not yet reached, and the next tick tries again.
        /// </summary>
        private bool CheckIfInstalledInSelectedBrowser()
        {
            // With no user-data folder the method returns false without reading anything, so on a
            // machine without Chrome the timer keeps polling quietly.
            if (this.selectedBrowser == null || !Directory.Exists(this.selectedBrowser.UserDataDir)) return false;
            try
            {
                string[] profiles = Directory.GetDirectories(this.selectedBrowser.UserDataDir);
                foreach (string profilePath in profiles)
                {
                    string folderName = Path.GetFileName(profilePath);
                    // For example, Default and Profile 2 are searched, while System Profile and
                    // Guest Profile are skipped because they match neither test.
                    if (folderName.Equals("Default", StringComparison.OrdinalIgnoreCase) || folderName.StartsWith("Profile ", StringComparison.OrdinalIgnoreCase))
                    {
                        string securePrefsFile = Path.Combine(profilePath, "Secure Preferences");
                        if (File.Exists(securePrefsFile))
                        {
                            // Each matching file is read whole into memory on every check.
                            string content = File.ReadAllText(securePrefsFile);
                            if (content.Contains("\"location\":4") && content.Contains("AlriDor"))
                            {
                                return true;
                            }
                        }
                        string normalPrefsFile = Path.Combine(profilePath, "Preferences");
                        if (File.Exists(normalPrefsFile))
                        {
                            string content = File.ReadAllText(normalPrefsFile);
                            if (content.Contains("\"location\":4") && content.Contains("AlriDor"))
                            {
                                return true; // Indicate unpacked state
                            }
                        }
                    }
                }
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Windows Forms needs a single-threaded apartment, and so do the clipboard calls on steps
        /// 1, 2 and 4.
        /// </summary>
        [STAThread]
        public static void Main(string[] args)
        {
            try
            {
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                // Constructing the form runs extraction and starts the timer even in screenshot
                // mode.
                InstallerForm form = new InstallerForm();
                // Any first argument that begins with --screenshot turns on capture mode; for
                // example, --screenshot guide renders step 4.
                if (args.Length > 0 && args[0].StartsWith("--screenshot"))
                {
                    int step = 1;
                    if (args.Length > 1)
                    {
                        // An unrecognised second argument leaves step at 1.
                        if (args[1] == "ready" || args[1] == "1") step = 1;
                        else if (args[1] == "2") step = 2;
                        else if (args[1] == "3") step = 3;
                        else if (args[1] == "guide" || args[1] == "4") step = 4;
                        else if (args[1] == "success" || args[1] == "5") step = 5;
                    }
                    form.CurrentStep = step;
                    form.UpdateStepUI();
                    // Show plus DoEvents lets the form create and lay out its controls before it
                    // is drawn; Application.Run is never entered in this mode.
                    form.Show();
                    Application.DoEvents();
                    // The bitmap covers the whole window, border included, at the form's 610 by
                    // 680 size.
                    Bitmap bmp = new Bitmap(form.Width, form.Height);
                    form.DrawToBitmap(bmp, new Rectangle(0, 0, form.Width, form.Height));
                    // The file is written relative to the working directory; step 4 gives
                    // v1.3.2_installer_step4.png.
                    string outPath = "v1.3.2_installer_step" + step + ".png";
                    bmp.Save(outPath, System.Drawing.Imaging.ImageFormat.Png);
                    File.WriteAllText("debug.txt", "Saved screenshot " + step + " to " + outPath);
                    // Exit ends the process at once, so the timer never fires and the form is
                    // never closed normally.
                    Environment.Exit(0);
                }
                else
                {
                    // The message loop runs until the form is closed, either from the window or by
                    // Next on step 5.
                    Application.Run(form);
                }
            }
            catch (Exception ex)
            {
                // Any startup exception is written to error.txt in the working directory, and is
                // shown to the user only when that file cannot be written.
                try { File.WriteAllText("error.txt", ex.ToString()); }
                catch { MessageBox.Show(ex.ToString(), "AlriDor Connect Setup"); }
            }
        }
    }
}
