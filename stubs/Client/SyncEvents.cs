/*
 * Stand-ins for the daemon client's sync cache, its event mediator and its operation context
 * manager: the description of the last computed pending changes and the events that the client
 * raises after each state change and around each scheduled update.
 */
using System;
using System.Diagnostics;

namespace com.ibm.team.filesystem.client
{
    public class FilesystemOperationContextManager
    {
        public static FilesystemOperationContextManager DefaultInstance { get; } = new FilesystemOperationContextManager();
    }

    public class SyncCache
    {
        public static SyncCache Instance { get; } = new SyncCache();

        private volatile string description = String.Empty;

        public string GetSyncViewDescription()
        {
            return description;
        }

        internal void SetSyncViewDescription(string text)
        {
            description = text;
        }

        public static void LOG(string message)
        {
            Trace.WriteLine(message);
        }
    }

    public class SyncEventsMediator
    {
        public static SyncEventsMediator DefaultInstance { get; } = new SyncEventsMediator();

        public class SyncViewEventArgs : EventArgs
        {
        }

        public class ScheduledUpdatesEventArgs : EventArgs
        {
            public ScheduledUpdatesEventArgs(bool syncView, bool lockedResources)
            {
                SyncView = syncView;
                LockedResources = lockedResources;
            }

            /// <summary>True while a scheduled update runs.</summary>
            public bool SyncView { get; private set; }
            public bool LockedResources { get; private set; }
        }

        public delegate void SyncViewHandler(object sender, SyncViewEventArgs e);
        public delegate void ScheduledUpdatesHandler(object sender, ScheduledUpdatesEventArgs e);

        public event SyncViewHandler SyncViewEvent;
        public event ScheduledUpdatesHandler ScheduledUpdatesEvent;

        internal void RaiseSyncView(object sender)
        {
            SyncViewHandler handler = SyncViewEvent;
            if (handler != null)
            {
                handler(sender, new SyncViewEventArgs());
            }
        }

        internal void RaiseScheduledUpdates(object sender, bool syncView, bool lockedResources)
        {
            ScheduledUpdatesHandler handler = ScheduledUpdatesEvent;
            if (handler != null)
            {
                handler(sender, new ScheduledUpdatesEventArgs(syncView, lockedResources));
            }
        }
    }
}
