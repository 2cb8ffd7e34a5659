using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZalvoBex.Tests
{
    public class InstallerFormTests
    {
        public static readonly string Stubs = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs"));

        /// <summary>
        /// Points the Desktop and local application data folders at a fresh temporary folder
        /// (Mono reads XDG_DESKTOP_DIR and XDG_DATA_HOME at each call) and returns that folder.
        /// </summary>
        public static string FreshFolders()
        {
            string root = Path.Combine(Path.GetTempPath(), "zalvobex-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("XDG_DESKTOP_DIR", Path.Combine(root, "Desktop"));
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(root, "data"));
            Directory.CreateDirectory(root);
            return root;
        }

        private static InstallerForm Start(out string root)
        {
            root = FreshFolders();
            InstallerForm form = new InstallerForm();
            form.Show();
            Application.DoEvents();
            return form;
        }

        private static void Click(Control parent, string text)
        {
            parent.Controls.OfType<Button>().First(b => b.Text == text).PerformClick();
            Application.DoEvents();
        }

        private static bool PumpUntil(Func<bool> done, int seconds)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!done() && DateTime.Now < end)
            {
                Application.DoEvents();
                Thread.Sleep(50);
            }
            return done();
        }

        [Fact]
        public void NextBackAndPillsStepThroughTheWizard()
        {
            using (InstallerForm form = Start(out _))
            {
                Assert.False(form.BtnBack.Enabled);
                for (int n = 1; n <= 5; n++)
                {
                    Assert.Equal("STEP " + n + " OF 5", form.LblStepHeader.Text);
                    Assert.StartsWith("Step " + n + ":", form.LblStepTitle.Text);
                    if (n < 5) form.BtnNext.PerformClick();
                }
                Assert.Equal("Launch WhatsApp ✔", form.BtnNext.Text);

                form.BtnBack.PerformClick();
                Assert.Equal("STEP 4 OF 5", form.LblStepHeader.Text);
                Click(form.PnlStepPills, "2. Extensions");
                Assert.Equal("Step 2: Open Extensions in Chrome", form.LblStepTitle.Text);
                Click(form.PnlStepPills, "5. Ready");
                Assert.Equal("STEP 5 OF 5", form.LblStepHeader.Text);

                form.BtnNext.PerformClick();
                Application.DoEvents();
                Assert.True(form.IsDisposed || !form.Visible);
            }
        }

        [Fact]
        public void CopyButtonsPutFolderPathAndUrlOnTheClipboard()
        {
            using (InstallerForm form = Start(out string root))
            {
                Click(form.PnlStepActions, "Copy Folder Path");
                Assert.Equal(Path.Combine(root, "Desktop", "AlriDor Connect Extension"), Clipboard.GetText());
                form.BtnNext.PerformClick();
                Click(form.PnlStepActions, "Copy URL");
                Assert.Equal("chrome://extensions", Clipboard.GetText());
            }
        }

        [Fact]
        public void StartUnpacksTheExtensionToBothFolders()
        {
            string expected = File.ReadAllText(Path.Combine(Stubs, "extension", "manifest.json"));
            using (Start(out string root))
            {
                Assert.Equal(expected, File.ReadAllText(Path.Combine(root, "Desktop", "AlriDor Connect Extension", "manifest.json")));
                Assert.Equal(expected, File.ReadAllText(Path.Combine(root, "data", "ZalvoBex", "Extension", "manifest.json")));
            }
        }

        [Fact]
        public void MonitorDetectsOnlyAnUnpackedAlriDorExtensionInAProfile()
        {
            using (InstallerForm form = Start(out string root))
            {
                string userData = Path.Combine(root, "data", "Google", "Chrome", "User Data");
                string before = form.LblStatusPill.Text;
                Directory.CreateDirectory(Path.Combine(userData, "Default"));
                Directory.CreateDirectory(Path.Combine(userData, "Profile 1"));
                Directory.CreateDirectory(Path.Combine(userData, "System Profile"));
                File.WriteAllText(Path.Combine(userData, "Default", "Preferences"), "{\"location\":4}");
                File.WriteAllText(Path.Combine(userData, "Profile 1", "Secure Preferences"), "{\"name\":\"AlriDor Connect\"}");
                File.WriteAllText(Path.Combine(userData, "System Profile", "Preferences"), "{\"location\":4,\"name\":\"AlriDor Connect\"}");
                Assert.False(PumpUntil(() => form.LblStatusPill.Text != before, 5));

                File.WriteAllText(Path.Combine(userData, "Default", "Preferences"), "{\"location\":4,\"name\":\"AlriDor Connect\"}");
                Assert.True(PumpUntil(() => form.LblStatusPill.Text != before, 7));
                Assert.Equal("OK - AlriDor extension detected in Chrome!", form.LblStatusPill.Text);
            }
        }

        [Fact]
        public void OpenTabAndRevealFolderStartChromeAndExplorer()
        {
            string oldPath = Environment.GetEnvironmentVariable("PATH");
            using (InstallerForm form = Start(out string root))
            {
                string log = Path.Combine(root, "stubs.log");
                Environment.SetEnvironmentVariable("PATH", Stubs + Path.PathSeparator + oldPath);
                Environment.SetEnvironmentVariable("STUBS_LOG", log);
                try
                {
                    form.BtnNext.PerformClick();
                    Click(form.PnlStepActions, "Open Tab in Chrome");
                    Click(form.PnlStepPills, "4. Load Folder");
                    Click(form.PnlStepActions, "Reveal Folder in Explorer");
                    string[] expected =
                    {
                        "chrome.exe --new-window chrome://extensions",
                        "explorer.exe " + Path.Combine(root, "Desktop", "AlriDor Connect Extension")
                    };
                    PumpUntil(() => File.Exists(log) && File.ReadAllLines(log).Length >= 2, 10);
                    Assert.Equal(expected, File.ReadAllLines(log).OrderBy(l => l));
                }
                finally
                {
                    Environment.SetEnvironmentVariable("PATH", oldPath);
                    Environment.SetEnvironmentVariable("STUBS_LOG", null);
                }
            }
        }

        [Fact]
        public void EachStepHasItsOwnIllustration()
        {
            using (InstallerForm form = Start(out _))
            {
                HashSet<string> pictures = new HashSet<string>();
                for (int n = 1; n <= 5; n++)
                {
                    form.CurrentStep = n;
                    form.UpdateStepUI();
                    using (var bmp = new System.Drawing.Bitmap(form.Illustration.Width, form.Illustration.Height))
                    using (var png = new MemoryStream())
                    {
                        form.Illustration.DrawToBitmap(bmp, new System.Drawing.Rectangle(0, 0, bmp.Width, bmp.Height));
                        bmp.Save(png, ImageFormat.Png);
                        pictures.Add(Convert.ToBase64String(png.ToArray()));
                    }
                }
                Assert.Equal(5, pictures.Count);
            }
        }
    }
}
