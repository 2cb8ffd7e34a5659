/*
 * Plain data holder for one browser entry, with no logic beyond its properties.
 */
using System.Windows.Forms;

namespace ZalvoBex
{
    public class BrowserOption
    {
        public string Name { get; set; }
        public string ExeName { get; set; }
        public string Path { get; set; }
        public string ExtensionUrl { get; set; }
        public bool Installed { get; set; }
        public string UserDataDir { get; set; }
        /// <summary>
        /// A Windows Forms panel; this class never creates or updates it.
        /// </summary>
        public Panel Card { get; set; }
    }
}
