using System.Diagnostics;
using System.Drawing;
using System.IO;
using Xunit;

namespace ZalvoBex.Tests
{
    public class MainTests
    {
        private static int RunScreenshot(string dir, string step)
        {
            var start = new ProcessStartInfo("mono", "\"" + typeof(InstallerForm).Assembly.Location + "\" --screenshot " + step)
            {
                WorkingDirectory = dir,
                UseShellExecute = false
            };
            using (Process p = Process.Start(start))
            {
                Assert.True(p.WaitForExit(60000));
                return p.ExitCode;
            }
        }

        [Fact]
        public void ScreenshotModeWritesTheStepPictureIntoTheWorkingDirectory()
        {
            string dir = InstallerFormTests.FreshFolders();
            Assert.Equal(0, RunScreenshot(dir, "guide"));
            using (Image png = Image.FromFile(Path.Combine(dir, "v1.3.2_installer_step4.png")))
            {
                Assert.Equal(new Size(610, 680), png.Size);
            }
            Assert.Contains("v1.3.2_installer_step4.png", File.ReadAllText(Path.Combine(dir, "debug.txt")));

            Assert.Equal(0, RunScreenshot(dir, "later"));
            Assert.True(File.Exists(Path.Combine(dir, "v1.3.2_installer_step1.png")));
        }
    }
}
