/*
 * Runs the client operations check-in, deliver, accept, rename and reload against the
 * RefreshTests.Setup fixture, and also the tree's view filter, search and same-occurrence lookup.
 * Each test then checks the resulting pending-changes tree as text. Every test builds a new
 * Sandboxes folder, so repository and disk state are separate, but the client, the sync mediator
 * and the sync cache are process-wide instances. Trees are turned into text in two ways:
 * RefreshTests.Describe gives type, name and nested children, and Visible lists only the names
 * still visible after a filter.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using com.ibm.team.filesystem.client;
using com.ibm.team.filesystem.rest.client.resource;
using com.ibm.team.filesystem.ui.resources;
using Xunit;

// The client and the mediator are shared by all tests, and the event test counts every raise.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace com.ibm.team.filesystem.ui.tests
{
    public class OperationTests
    {
        /// <summary>
        /// Rebuilds the tree with a LOCAL refresh, so disk edits made since the last compute are
        /// included, and describes only the first root; in the Setup fixture that root is workspace
        /// Mine.
        /// </summary>
        private static string Tree(string sandbox)
        {
            return RefreshTests.Describe(PendingChangesRefreshManager.ComputeRoots(sandbox, ComputeChanges.LOCAL)[0]);
        }

        /// <summary>
        /// Collects every item whose Visible flag is set, across all roots and their descendants in
        /// the order SelfAndDescendants yields, and joins the names with a comma and a space.
        /// </summary>
        private static string Visible(List<PCTreeItem> roots)
        {
            return string.Join(", ", roots.SelectMany(r => r.SelfAndDescendants()).Where(i => i.Visible).Select(i => i.Name));
        }

        [Fact]
        public void CheckInMovesUnresolvedChangesIntoOutgoingChangeSetAndRaisesSyncViewOnce()
        {
            string sandbox = RefreshTests.Setup(new Sandboxes());
            int raised = 0;
            // The anonymous delegate ignores the handler's parameters and only counts raises; it
            // is unsubscribed right after CheckIn so no later raise reaches this counter.
            SyncEventsMediator.SyncViewHandler count = delegate { raised++; };
            SyncEventsMediator.DefaultInstance.SyncViewEvent += count;
            FilesystemClient.DefaultInstance.CheckIn(sandbox, null);
            SyncEventsMediator.DefaultInstance.SyncViewEvent -= count;

            // The check-in moves four unresolved changes but must raise the sync view event
            // exactly once.
            Assert.Equal(1, raised);
            Assert.StartsWith("Mine: 1 incoming, 1 outgoing change sets, 0 unresolved changes", SyncCache.Instance.GetSyncViewDescription());
            // The modified one.txt, deleted two.txt and added new.txt join change set second
            // beside its own four.txt, instead of forming a new set.
            Assert.StartsWith("WorkspaceItem Mine [OutgoingChangeSet Outgoing: second [ModifiedItem one.txt, DeletedItem two.txt, AddedItem four.txt, AddedItem new.txt]", Tree(sandbox));
            Assert.DoesNotContain("Unresolved", Tree(sandbox));
        }

        [Fact]
        public void DeliverShowsChangeSetIncomingInAnotherWorkspace()
        {
            Sandboxes s = new Sandboxes();
            string sandbox = RefreshTests.Setup(s);
            // The second sandbox loads ws2, which shares stream main and holds cs1 and cs3 but not
            // cs2.
            string other = s.Sandbox("other", "ws2", new[] { "a", "b" }, new[] { "cs1", "cs3" });
            FilesystemClient.DefaultInstance.Deliver(sandbox, null);

            Assert.DoesNotContain("Outgoing", Tree(sandbox));
            // After cs2 is delivered, ws2 is expected to show it as incoming once its remote state
            // is refreshed.
            Assert.Contains("IncomingChangeSet Incoming: second [AddedItem four.txt]", RefreshTests.Describe(PendingChangesRefreshManager.ComputeRoots(other, ComputeChanges.REMOTE)[0]));
        }

        [Fact]
        public void AcceptWritesIncomingChangeSetIntoSandbox()
        {
            string sandbox = RefreshTests.Setup(new Sandboxes());
            // Accepts only cs3 by its id; its single change writes a/five.txt with the content 5
            // from Setup.
            FilesystemClient.DefaultInstance.Accept(sandbox, new[] { "cs3" });

            Assert.DoesNotContain("Incoming", Tree(sandbox));
            Assert.Equal("5", File.ReadAllText(Path.Combine(sandbox, "a/five.txt")));
        }

        [Fact]
        public void ViewFiltersKeepTheirChangeSetsAndSearchFindsHitsInTreeOrder()
        {
            List<PCTreeItem> roots = PendingChangesRefreshManager.ComputeRoots(RefreshTests.Setup(new Sandboxes()), ComputeChanges.NONE);

            // Each filter keeps the workspace, the matching change set with its files and the
            // Unresolved folder, and hides the other two sets; under the Suspended filter, one.txt
            // appears twice, once from the paused set and once as unresolved.
            Assert.Equal("Mine, Outgoing: second, four.txt, Unresolved, one.txt, two.txt, new.txt", Visible(PCTreeItem.ApplyView(roots, PCTreeItemType.OutgoingChangeSet, null)));
            Assert.Equal("Mine, Incoming: third, five.txt, Unresolved, one.txt, two.txt, new.txt", Visible(PCTreeItem.ApplyView(roots, PCTreeItemType.IncomingChangeSet, null)));
            Assert.Equal("Mine, Suspended: paused, one.txt, Unresolved, one.txt, two.txt, new.txt", Visible(PCTreeItem.ApplyView(roots, PCTreeItemType.SuspendedChangeSet, null)));
            // Null for both the type and the hits clears the filter, so the search below runs over
            // the full tree.
            PCTreeItem.ApplyView(roots, null, null);

            // Uppercase F finds four.txt and five.txt, so matching ignores case, and the hits come
            // in tree order, outgoing set before incoming.
            List<PCTreeItem> hits = PCTreeItem.Search(roots, "F");
            Assert.Equal(new[] { "four.txt", "five.txt" }, hits.Select(h => h.Name));
            // With hits given, only the hits and their ancestors stay visible.
            Assert.Equal("Mine, Outgoing: second, four.txt, Incoming: third, five.txt", Visible(PCTreeItem.ApplyView(roots, null, hits)));
            // Empty text and the search box's initial placeholder both mean no search and give
            // null, not an empty list.
            Assert.Null(PCTreeItem.Search(roots, ""));
            Assert.Null(PCTreeItem.Search(roots, PendingChangesConstants.SearchFiles_TextBox_InitialInput));
        }

        [Fact]
        public void SameOccurrencesAreTheOtherItemsOfTheFile()
        {
            List<PCTreeItem> roots = PendingChangesRefreshManager.ComputeRoots(RefreshTests.Setup(new Sandboxes()), ComputeChanges.NONE);
            // The workspace's last child is the Unresolved folder, and its first child is the
            // locally modified one.txt.
            PCTreeItem unresolved = roots[0].Children.Last().Children[0];

            // The same file also appears under the suspended change set, and that must be its only
            // other occurrence.
            PCTreeItem other = Assert.Single(PCTreeItem.SameOccurrences(roots, unresolved));
            Assert.Equal(PCTreeItemType.SuspendedChangeSet, other.Parent.Type);
            // A workspace root matches no other item, so the result is an empty list rather than
            // null.
            Assert.Empty(PCTreeItem.SameOccurrences(roots, roots[0]));
        }

        [Fact]
        public void RenameShowsNewNameOnly()
        {
            string sandbox = RefreshTests.Setup(new Sandboxes());
            // Renames b/new.txt, an added file not yet in any change set, to renamed.txt in the
            // same folder.
            FilesystemClient.DefaultInstance.RenameFile(sandbox, "b/new.txt", "renamed.txt");

            Assert.Contains("AddedItem renamed.txt", Tree(sandbox));
            // The old name must disappear completely rather than show beside the new one.
            Assert.DoesNotContain("new.txt", Tree(sandbox));
        }

        [Fact]
        public void ReloadClearsOutOfSyncWorkspace()
        {
            Sandboxes s = new Sandboxes();
            RefreshTests.Setup(s);
            // The other sandbox lists only cs1 as loaded while ws2 also holds cs3, and the test
            // expects this to mark ws2 out of sync.
            string other = s.Sandbox("other", "ws2", new[] { "a" }, new[] { "cs1" });
            List<string> ids;

            Assert.True(((WorkspaceDTO)PendingChangesRefreshManager.ComputeRoots(other, ComputeChanges.BOTH)[0].Wrapper).OutOfSync);
            Assert.True(FilesystemClient.DefaultInstance.AreThereOutofSyncWorkspaces(out ids, null));
            Assert.Contains("ws2", ids);
            // After the reload, ws2 must no longer be out of sync, and cs3's file must be on disk.
            FilesystemClient.DefaultInstance.ReloadWorkspace("ws2");

            Assert.False(((WorkspaceDTO)PendingChangesRefreshManager.ComputeRoots(other, ComputeChanges.NONE)[0].Wrapper).OutOfSync);
            FilesystemClient.DefaultInstance.AreThereOutofSyncWorkspaces(out ids, null);
            Assert.DoesNotContain("ws2", ids);
            Assert.Equal("5", File.ReadAllText(Path.Combine(other, "a/five.txt")));
        }
    }
}
