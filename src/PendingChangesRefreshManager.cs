/*
 * The WPF half of PendingChangesRefreshManager: computes the roots through an OperationRunner and
 * hands them to the control on its dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using com.ibm.team.filesystem.rest.client.resource;
using com.ibm.team.foundation.core.operationrunner;
using com.ibm.team.RTC.NET.diagnostic;

namespace com.ibm.team.filesystem.ui
{
    public partial class PendingChangesRefreshManager
    {
        private readonly AbstractPendingChangesControl control;

        public PendingChangesRefreshManager(AbstractPendingChangesControl control)
        {
            this.control = control;
        }

        public void Update(PendingChangesRefreshInput input)
        {
            // The sandbox is read once here, so the background work and Show use the same folder
            // even if Sandbox changes in between.
            string sandbox = control.Sandbox;
            OperationRunner<PendingChangesRefreshInput, List<PCTreeItem>> runner = new OperationRunner<PendingChangesRefreshInput, List<PCTreeItem>>(null);
            // User refreshes block, while the first fill and sync events do not.
            runner.IsBlocking = !input.InBackground;
            runner.Run(
                delegate(PendingChangesRefreshInput refreshInput, IProgressMonitor monitor)
                {
                    return ComputeRoots(sandbox, refreshInput.ComputeChanges);
                }, input,
                delegate(PendingChangesRefreshInput refreshInput, List<PCTreeItem> roots, bool isCanceled, Exception exp)
                {
                    // After a failure, roots is null and becomes an empty list, so Show treats it
                    // as a sandbox with no items.
                    if (exp != null)
                    {
                        RTCTrace.Msg(TraceLevel.Error, "Could not compute pending changes " + exp);
                    }
                    control.Dispatcher.BeginInvoke(new Action(delegate { Show(refreshInput, roots ?? new List<PCTreeItem>(), sandbox); }));
                });
        }

        private void Show(PendingChangesRefreshInput input, List<PCTreeItem> roots, string sandbox)
        {
            // Refilled in place rather than replaced, because this is normally the control's own
            // treeItemRoots list, which others also hold.
            input.TreeItemRoots.Clear();
            input.TreeItemRoots.AddRange(roots);
            // With no roots the tree is hidden and WkspRepoSet keeps its old entries, since the
            // method returns before it is rebuilt.
            if (roots.Count == 0)
            {
                control.InformUserNoItemsToShowForSandbox(sandbox);
                return;
            }
            control.UpdateView();
            control.ShowPendingChanges();
            // Readers that also lock the set see either the whole old set or the whole new one.
            lock (control.WkspRepoSet)
            {
                control.WkspRepoSet.Clear();
                // Only out-of-sync workspace roots are recorded. A repeated workspace id
                // overwrites its entry.
                foreach (WorkspaceDTO workspace in roots.Select(r => r.Wrapper).OfType<WorkspaceDTO>().Where(w => w.OutOfSync))
                {
                    control.WkspRepoSet[workspace.Id] = workspace.RepositoryId;
                }
            }
            if (control.WkspRepoSet.Count > 0)
            {
                control.ShowInformationMessage();
            }
        }
    }
}
