/*
 * The band's texts and constants (WPF-free).
 */
namespace com.ibm.team.filesystem.ui.resources
{
    /// <summary>
    /// Every property returns the same fixed English literal on each read; nothing is cached or
    /// chosen by culture, so a text changes only by editing its literal here.
    /// </summary>
    public static class PendingChangesBandResources
    {
        public static string PendingChangesUpdate { get { return "Updating pending changes..."; } }
        public static string SearchFiles_GoToNext { get { return "Go to the next match"; } }
        public static string SearchFiles_GoToPrevious { get { return "Go to the previous match"; } }
        /// <summary>
        /// A composite format string with one argument: String.Format with "abc" gives Go to the
        /// next occurrence of "abc"; used without formatting, the {0} shows as typed.
        /// </summary>
        public static string SearchFiles_GoToNextOccurenceOf { get { return "Go to the next occurrence of \"{0}\""; } }
        public static string SearchFiles_GoToPreviousOccurenceOf { get { return "Go to the previous occurrence of \"{0}\""; } }
        public static string Checking_outofsync_workspaces { get { return "Checking for out of sync workspaces..."; } }
        public static string PendingChangesBandHintNoSandbox { get { return "No sandbox is given, so there are no pending changes to show."; } }
        public static string PendingChangesBandHintNotShared { get { return "This folder is not shared in a repository workspace."; } }
        public static string FetchingRepositories { get { return "Fetching repositories..."; } }
        /// <summary>
        /// Also a format string: {0} takes one argument, and the braces stay in the text if it is
        /// shown unformatted.
        /// </summary>
        public static string PendingChangesBandHintNotLoggedIn { get { return "Log in to the repository {0} to see the pending changes."; } }
        public static string ReloadOutOfSyncInfo1 { get { return "A workspace of this sandbox is out of sync."; } }
        public static string ReloadOutOfSyncInfo2 { get { return "Reload it"; } }
    }

    public static class PendingChangesConstants
    {
        /// <summary>
        /// The same literal comes back on every read, so plain string equality matches a text
        /// against it.
        /// </summary>
        public static string SearchFiles_TextBox_InitialInput { get { return "Search files"; } }
    }
}
