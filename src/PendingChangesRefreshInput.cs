/*
 * What a refresh of the pending changes view works on (WPF-free).
 */
using System.Collections.Generic;
using com.ibm.team.filesystem.client;

namespace com.ibm.team.filesystem.ui
{
    /// <summary>What the client reads again before the view is rebuilt.</summary>
    public enum ComputeChanges
    {
        NONE,
        LOCAL,
        REMOTE,
        BOTH
    }

    public class PendingChangesRefreshInput
    {
        /// <param name="inBackground">true for the first fill and for sync events, false for user refreshes</param>
        public PendingChangesRefreshInput(List<PCTreeItem> treeItemRoots, ComputeChanges computeChanges, bool inBackground)
        {
            TreeItemRoots = treeItemRoots;
            ComputeChanges = computeChanges;
            InBackground = inBackground;
        }

        public List<PCTreeItem> TreeItemRoots { get; private set; }
        public ComputeChanges ComputeChanges { get; private set; }
        public bool InBackground { get; private set; }
        public SyncEventsMediator.SyncViewEventArgs SyncViewEvent { get; set; }
        public SyncEventsMediator.ScheduledUpdatesEventArgs ScheduledUpdatesEvent { get; set; }
    }
}
