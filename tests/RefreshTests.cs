/*
 * Builds the fixture shared by both test classes and checks how a sandbox on disk becomes the
 * pending-changes tree. Setup writes a repository description and a sandbox for workspace Mine,
 * then edits files on disk. Describe flattens a tree item into one string, so a whole tree can be
 * compared in a single assertion. The tests cover the tree's shape, which refresh kinds pick up
 * later disk edits, renames, and the hints for an unshared folder and a logged-out repository.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using com.ibm.team.filesystem.client;
using com.ibm.team.filesystem.rest.client.resource;
using com.ibm.team.filesystem.ui.util;
using com.ibm.team.repository.client;
using Xunit;

namespace com.ibm.team.filesystem.ui.tests
{
    public class RefreshTests
    {
        /// <summary>
        /// Two shared folders; cs2 is outgoing, cs3 incoming, cs4 suspended; on disk one file modified, one
        /// deleted, one added.
        /// </summary>
        public static string Setup(Sandboxes s, bool loggedIn = true)
        {
            // The anonymous object is serialised as repository.json, so its property names become
            // the JSON keys. Stream main holds cs1 and cs3 while ws1 holds cs1 and cs2, which
            // makes cs2 outgoing and cs3 incoming.
            s.Repository(new
            {
                id = "repo-1",
                loggedIn,
                streams = new Dictionary<string, string[]> { { "main", new[] { "cs1", "cs3" } } },
                workspaces = new Dictionary<string, object> { { "ws1", new { name = "Mine", stream = "main", changeSets = new[] { "cs1", "cs2" }, suspended = new[] { "cs4" } } }, { "ws2", new { name = "Other", stream = "main", changeSets = new[] { "cs1", "cs3" } } } },
                changeSets = new Dictionary<string, object>
                {
                    { "cs1", new { comment = "first", changes = new Dictionary<string, string> { { "a/one.txt", "1" }, { "a/two.txt", "2" }, { "b/three.txt", "3" } } } },
                    { "cs2", new { comment = "second", changes = new Dictionary<string, string> { { "b/four.txt", "4" } } } },
                    { "cs3", new { comment = "third", changes = new Dictionary<string, string> { { "a/five.txt", "5" } } } },
                    { "cs4", new { comment = "paused", changes = new Dictionary<string, string> { { "a/one.txt", "1 paused" } } } }
                }
            });
            // The sandbox for ws1 shares folders a and b and lists cs1 and cs2 as loaded.
            string sandbox = s.Sandbox("sandbox", "ws1", new[] { "a", "b" }, new[] { "cs1", "cs2" });
            // a/two.txt is never written, so it shows as deleted. three.txt and four.txt match
            // their change-set content and do not show as unresolved. one.txt differs from 1, and
            // new.txt belongs to no change set.
            s.Write(sandbox, "a/one.txt", "1 edited");
            s.Write(sandbox, "b/three.txt", "3");
            s.Write(sandbox, "b/four.txt", "4");
            s.Write(sandbox, "b/new.txt", "n");
            return sandbox;
        }

        public static string Describe(PCTreeItem item)
        {
            // Recursive: a leaf prints as Type Name, and any other item adds its children in
            // brackets, for example OutgoingChangeSet Outgoing: second [AddedItem four.txt].
            return item.Type + " " + item.Name + (item.Children.Count == 0 ? "" : " [" + string.Join(", ", item.Children.Select(Describe)) + "]");
        }

        [Fact]
        public void SandboxGivesTreeOfChangeSetsAndUnresolvedChanges()
        {
            List<PCTreeItem> roots = PendingChangesRefreshManager.ComputeRoots(Setup(new Sandboxes()), ComputeChanges.NONE);

            // Children come in the order outgoing, incoming, suspended, Unresolved, and change-set
            // names are prefixed with their kind.
            Assert.Equal("WorkspaceItem Mine [OutgoingChangeSet Outgoing: second [AddedItem four.txt], IncomingChangeSet Incoming: third [AddedItem five.txt], "
                + "SuspendedChangeSet Suspended: paused [ModifiedItem one.txt], "
                + "UnresolvedFolder Unresolved [ModifiedItem one.txt, DeletedItem two.txt, AddedItem new.txt]]", Describe(Assert.Single(roots)));
        }

        [Fact]
        public void LocalEditAppearsAfterLocalRefreshOnly()
        {
            Sandboxes s = new Sandboxes();
            string sandbox = Setup(s);
            // The first compute with BOTH comes before the edit; the edit must then stay hidden
            // from NONE and REMOTE computes and show only after a LOCAL one.
            PendingChangesRefreshManager.ComputeRoots(sandbox, ComputeChanges.BOTH);
            s.Write(sandbox, "b/three.txt", "3 edited");

            Assert.DoesNotContain("three.txt", Describe(PendingChangesRefreshManager.ComputeRoots(sandbox, ComputeChanges.NONE)[0]));
            Assert.DoesNotContain("three.txt", Describe(PendingChangesRefreshManager.ComputeRoots(sandbox, ComputeChanges.REMOTE)[0]));
            Assert.Contains("ModifiedItem three.txt", Describe(PendingChangesRefreshManager.ComputeRoots(sandbox, ComputeChanges.LOCAL)[0]));
        }

        [Fact]
        public void RenamedFileIsOneRenamedItem()
        {
            Sandboxes s = new Sandboxes();
            string sandbox = Setup(s);
            // The file is moved directly on disk, outside the client, and must still appear as one
            // RenamedItem, not as a delete plus an add.
            File.Move(Path.Combine(sandbox, "b/three.txt"), Path.Combine(sandbox, "b/moved.txt"));

            Assert.Contains("RenamedItem moved.txt", Describe(PendingChangesRefreshManager.ComputeRoots(sandbox, ComputeChanges.LOCAL)[0]));
        }

        [Fact]
        public void HintsTellNotSharedAndLoggedOut()
        {
            Sandboxes s = new Sandboxes();
            // This folder has no .sandbox.json: its top-level folder docs is still found, but it
            // reports as not shared.
            string plain = Path.Combine(s.Folder, "plain");
            Directory.CreateDirectory(Path.Combine(plain, "docs"));
            Assert.Equal("docs", SandboxUtil.GetATopLevelFolderInTheSandbox(plain));
            Assert.False(FilesystemClient.DefaultInstance.GetResourceProperties(plain, "docs", null).Shared);
            // A path that does not exist gives null.
            Assert.Null(SandboxUtil.GetATopLevelFolderInTheSandbox(Path.Combine(s.Folder, "missing")));

            string sandbox = Setup(s, loggedIn: false);
            // With the repository logged out, ComputeRoots returns no roots at all, but the folder
            // still reports as shared and its repository can be looked up by id.
            Assert.Empty(PendingChangesRefreshManager.ComputeRoots(sandbox, ComputeChanges.BOTH));
            ResourcePropertiesDTO properties = FilesystemClient.DefaultInstance.GetResourceProperties(sandbox, SandboxUtil.GetATopLevelFolderInTheSandbox(sandbox), null);
            Assert.True(properties.Shared);
            ITeamRepository repository = TeamPlatform.GetTeamRepositoryClient().GetTeamRepositoryById(properties.Share.RepositoryId);
            Assert.Equal(TeamRepositoryState.TeamRepositoryLoggedOut, repository.State);
            // The repository, reached through the sandbox's relative ../repo path, is expected to
            // have a file: URI.
            Assert.StartsWith("file:", repository.ConnectionInfo.RepositoryURI);
        }
    }
}
