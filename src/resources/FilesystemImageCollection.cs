/*
 * The images shipped in src/images.
 */
using System;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace com.ibm.team.filesystem.ui.resources
{
    public static class FilesystemImageCollection
    {
        /// <summary>
        /// Both images are built once, when the class is first used, and are shared by every
        /// control.
        /// </summary>
        public static readonly ImageSource FILTER_BUTTON_ENABLED = Load("filter_enabled.png");
        public static readonly ImageSource FILTER_BUTTON_DISABLED = Load("filter_disabled.png");

        private static ImageSource Load(string name)
        {
            // A pack URI into the images folder of the FilesystemUILibrary assembly.
            return new BitmapImage(new Uri("pack://application:,,,/FilesystemUILibrary;component/images/" + name));
        }
    }
}
