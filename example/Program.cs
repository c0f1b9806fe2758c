/*
 * The host: a window with the Pending Changes band over the sandbox folder given as the argument.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using com.ibm.team.filesystem.ui;

namespace example
{
    public static class Program
    {
        /// <summary>
        /// WPF windows need a single-threaded apartment on the UI thread, which STAThread gives
        /// Main.
        /// </summary>
        [STAThread]
        public static void Main(string[] args)
        {
            Application application = new Application();
            PendingChangesBandControl band = new PendingChangesBandControl(true);
            // Without an argument the sandbox stays null, and ComputeRoots answers a null or empty
            // sandbox with no roots.
            band.Sandbox = args.Length > 0 ? args[0] : null;
            band.SetHelpProvider(new HelpProvider());
            Window window = new Window { Title = "Pending Changes", Width = 800, Height = 500, Content = band };
            // In the base control, Cleanup unhooks the same-occurrence marking from the tree's
            // selection event.
            window.Closed += delegate { band.Cleanup(); };
            // Run keeps the dispatcher loop going until the application shuts down.
            application.Run(window);
        }

        private class HelpProvider : IPendingChangesHelpProvider
        {
            /// <summary>
            /// Each call opens another help window without waiting for it to close.
            /// </summary>
            public void NavigateToHelp()
            {
                TextBlock text = new TextBlock { Margin = new Thickness(10), TextWrapping = TextWrapping.Wrap, Text = "The band lists the sandbox's pending changes. Check In All, Accept All and Deliver All act on the whole sandbox; right click an item to act on it alone. F2 renames an added file. The View menu and the filter button narrow the tree; Search, Next and Previous find files by name." };
                new Window { Title = "Pending Changes Help", Width = 400, Height = 200, Content = text }.Show();
            }
        }
    }
}
