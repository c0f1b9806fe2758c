/*
 * The WPF-free half of PendingChangesRefreshManager: asks the client for a sandbox's pending changes
 * and builds the tree items from its answer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using com.ibm.team.filesystem.client;
using com.ibm.team.filesystem.rest.client.resource;

namespace com.ibm.team.filesystem.ui
{
    public partial class PendingChangesRefreshManager
    {
        public static List<PCTreeItem> ComputeRoots(string sandbox, ComputeChanges computeChanges)
        {
            // An empty list makes Show hide the tree.
            if (String.IsNullOrEmpty(sandbox))
            {
                return new List<PCTreeItem>();
            }
            // Example: BOTH sets local and remote, LOCAL sets only local, and NONE leaves both
            // false.
            bool local = computeChanges == ComputeChanges.LOCAL || computeChanges == ComputeChanges.BOTH;
            bool remote = computeChanges == ComputeChanges.REMOTE || computeChanges == ComputeChanges.BOTH;
            return BuildTreeItems(FilesystemClient.DefaultInstance.GetPendingChanges(sandbox, local, remote, null));
        }

        /// <summary>
        /// One root per workspace; under it the outgoing, incoming and suspended change sets, each
        /// with its files, then the unresolved folder with the local changes.
        /// </summary>
        public static List<PCTreeItem> BuildTreeItems(List<WorkspaceDTO> workspaces)
        {
            List<PCTreeItem> roots = new List<PCTreeItem>();
            foreach (WorkspaceDTO workspace in workspaces)
            {
                // Workspace roots start expanded; every item below starts collapsed.
                PCTreeItem root = new PCTreeItem(PCTreeItemType.WorkspaceItem, workspace.Name, workspace, null) { Expanded = true };
                // Children appear in this order: outgoing, incoming and suspended change sets,
                // then the unresolved folder.
                AddChangeSets(root, PCTreeItemType.OutgoingChangeSet, "Outgoing: ", workspace.Outgoing);
                AddChangeSets(root, PCTreeItemType.IncomingChangeSet, "Incoming: ", workspace.Incoming);
                AddChangeSets(root, PCTreeItemType.SuspendedChangeSet, "Suspended: ", workspace.Suspended);
                if (workspace.Unresolved.Count > 0)
                {
                    // The folder wraps the workspace, so checking it in from the context menu
                    // checks in the whole sandbox.
                    AddFiles(new PCTreeItem(PCTreeItemType.UnresolvedFolder, "Unresolved", workspace, root), workspace.Unresolved);
                }
                roots.Add(root);
            }
            return roots;
        }

        private static void AddChangeSets(PCTreeItem root, PCTreeItemType type, string prefix, List<ChangeSetDTO> changeSets)
        {
            foreach (ChangeSetDTO changeSet in changeSets)
            {
                // Example: prefix "Outgoing: " with comment "Fix build" gives "Outgoing: Fix
                // build". A null or empty comment shows the id instead.
                AddFiles(new PCTreeItem(type, prefix + (String.IsNullOrEmpty(changeSet.Comment) ? changeSet.Id : changeSet.Comment), changeSet, root), changeSet.Changes);
            }
        }

        private static void AddFiles(PCTreeItem parent, List<ChangeDTO> changes)
        {
            foreach (ChangeDTO change in changes)
            {
                // Any kind other than Added, Deleted or Renamed is shown as a modified file.
                PCTreeItemType type = change.Kind == ChangeKind.Added ? PCTreeItemType.AddedItem
                    : change.Kind == ChangeKind.Deleted ? PCTreeItemType.DeletedItem
                    : change.Kind == ChangeKind.Renamed ? PCTreeItemType.RenamedItem : PCTreeItemType.ModifiedItem;
                // Example: "src/a/Main.cs" is shown as "Main.cs", and a path without a slash is
                // shown whole. The constructor links the item to its parent, so nothing needs to
                // be kept here.
                new PCTreeItem(type, change.Path.Split('/').Last(), change, parent);
            }
        }
    }
}
