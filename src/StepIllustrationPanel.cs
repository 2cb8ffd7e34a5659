/*
 * The picture above each wizard step: plain shapes and text showing what step StepIndex asks of
 * the user, in the form's palette.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace ZalvoBex
{
    public class StepIllustrationPanel : Panel
    {
        public int StepIndex { get; set; }
        public string BrowserName { get; set; }

        private static readonly Color Dark = Color.FromArgb(15, 23, 42);
        private static readonly Color Slate = Color.FromArgb(71, 85, 105);
        private static readonly Color Line = Color.FromArgb(203, 213, 225);
        private static readonly Color Pale = Color.FromArgb(241, 245, 249);
        private static readonly Color Blue = Color.FromArgb(37, 99, 235);
        private static readonly Color PaleBlue = Color.FromArgb(239, 246, 255);
        private static readonly Color Green = Color.FromArgb(22, 101, 52);
        private static readonly Color PaleGreen = Color.FromArgb(220, 252, 231);

        private Graphics g;
        private Font font;
        private Font bold;

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            g = e.Graphics;
            g.SmoothingMode = SmoothingMode.AntiAlias;
            using (font = new Font("Segoe UI", 8.5F))
            using (bold = new Font("Segoe UI", 8.5F, FontStyle.Bold))
            {
                g.Clear(Pale);
                if (StepIndex == 1)
                {
                    // A Desktop with the unpacked extension folder on it.
                    Box(Slate, Color.Empty, 0, 0, Width, Height - 24);
                    Box(Dark, Color.Empty, 0, Height - 24, Width, 24);
                    Caption("Desktop", bold, Color.White, 10, 8);
                    Box(Slate, PaleBlue, Width / 2 - 95, 44, 190, 110);
                    Folder(Width / 2 - 28, 58, 56);
                    Caption("AlriDor Connect Extension", bold, Color.White, Width / 2 - 84, 124);
                    return;
                }

                // Steps 2 to 5 happen in the browser window.
                Box(Color.White, Line, 8, 6, Width - 16, Height - 12);
                Box(Pale, Line, 8, 6, Width - 16, 24);
                Caption(BrowserName, bold, Dark, 16, 10);
                Box(Color.White, StepIndex == 2 ? Blue : Line, 16, 36, 360, 20);
                Caption(StepIndex == 5 ? "web.whatsapp.com" : "chrome://extensions", StepIndex == 2 ? bold : font, Dark, 22, 39);

                if (StepIndex == 2)
                {
                    Caption("Type chrome://extensions in the address bar and press Enter", font, Blue, 22, 70);
                }
                else if (StepIndex == 3 || StepIndex == 4)
                {
                    Caption("Extensions", bold, Dark, 22, 68);
                    Caption("Developer mode", StepIndex == 3 ? bold : font, Dark, Width - 170, 68);
                    Box(Blue, Color.Empty, Width - 58, 68, 30, 16);
                    Box(Color.White, Color.Empty, Width - 44, 70, 12, 12);
                    if (StepIndex == 3) Box(Color.Empty, Blue, Width - 176, 62, 158, 28);

                    Box(StepIndex == 4 ? Blue : Color.White, Blue, 22, 92, 110, 22);
                    Caption("Load unpacked", bold, StepIndex == 4 ? Color.White : Blue, 28, 96);
                    if (StepIndex == 4)
                    {
                        // The folder dialog, with the extension folder selected.
                        Box(Color.White, Line, 150, 96, 260, 98);
                        Caption("Select the extension directory", bold, Dark, 158, 101);
                        Box(PaleBlue, Blue, 158, 122, 244, 24);
                        Folder(164, 127, 18);
                        Caption("AlriDor Connect Extension", font, Dark, 188, 127);
                        Box(Blue, Color.Empty, 306, 164, 96, 22);
                        Caption("Select Folder", bold, Color.White, 312, 168);
                    }
                }
                else
                {
                    // The extension pinned beside the address bar, and its sidebar on WhatsApp Web.
                    Box(Green, Color.Empty, 384, 36, 20, 20);
                    Caption("A", bold, Color.White, 389, 39);
                    Caption("pinned", font, Green, 408, 39);
                    for (int y = 70; y < 180; y += 22)
                    {
                        Box(Pale, Color.Empty, 22, y, 200, 14);
                    }
                    Box(PaleGreen, Green, Width - 150, 62, 134, Height - 76);
                    Caption("AlriDor", bold, Green, Width - 142, 68);
                    Caption("sidebar", font, Green, Width - 142, 86);
                }
            }
        }

        private void Box(Color fill, Color border, int x, int y, int w, int h)
        {
            if (!fill.IsEmpty) using (Brush b = new SolidBrush(fill)) g.FillRectangle(b, x, y, w, h);
            if (!border.IsEmpty) using (Pen p = new Pen(border, 1.5F)) g.DrawRectangle(p, x, y, w, h);
        }

        private void Folder(int x, int y, int size)
        {
            Box(Blue, Color.Empty, x, y, size * 2 / 5, size / 6);
            Box(Blue, Color.Empty, x, y + size / 8, size, size * 3 / 4);
        }

        private void Caption(string text, Font f, Color color, int x, int y)
        {
            using (Brush b = new SolidBrush(color)) g.DrawString(text, f, b, x, y);
        }
    }
}
