/*
 * Stand-in for the local daemon's client. A sandbox is a folder with a JSON metadata file
 * (.sandbox.json) at its root naming the repository folder, the workspace, the shared top-level
 * folders and the change sets loaded. Unresolved changes are the files under the shared folders that
 * differ from the loaded change sets. The client keeps what it last read of each sandbox: the disk
 * and metadata are read again on a local refresh, the repository file on a remote one.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading;
using com.ibm.team.filesystem.rest.client.resource;
using com.ibm.team.foundation.core.operationrunner;
using com.ibm.team.repository.client;
using com.ibm.team.RTC.NET.diagnostic;

namespace com.ibm.team.filesystem.client
{
    public class SandboxData
    {
        public const string FileName = ".sandbox.json";

        /// <summary>The repository folder, absolute or relative to the sandbox.</summary>
        public string Repository { get; set; }
        public string Workspace { get; set; }
        public List<string> Shared { get; set; } = new List<string>();
        public List<string> Loaded { get; set; } = new List<string>();
    }

    public class FilesystemClient
    {
        /// <summary>Seconds between scheduled updates; 0 turns them off.</summary>
        public const string UpdateIntervalSetting = "PENDING_CHANGES_UPDATE_SECONDS";

        private class SandboxState
        {
            public string Root;
            public SandboxData Data;
            public string RepositoryFolder;
            public RepositoryFile Repository;
            public Dictionary<string, string> Disk = new Dictionary<string, string>();
        }

        public static FilesystemClient DefaultInstance { get; } = new FilesystemClient();

        private readonly Dictionary<string, SandboxState> sandboxes = new Dictionary<string, SandboxState>();
        private readonly Timer scheduledUpdates;

        private FilesystemClient()
        {
            int seconds;
            if (!Int32.TryParse(Environment.GetEnvironmentVariable(UpdateIntervalSetting), out seconds))
            {
                seconds = 300;
            }
            if (seconds > 0)
            {
                scheduledUpdates = new Timer(ScheduledUpdate, null, seconds * 1000, seconds * 1000);
            }
        }

        /// <summary>
        /// The sandbox's workspace with its pending changes; empty when the folder is no sandbox or
        /// its repository is logged out.
        /// </summary>
        public List<WorkspaceDTO> GetPendingChanges(string sandbox, bool local, bool remote, IProgressMonitor monitor)
        {
            lock (sandboxes)
            {
                WorkspaceDTO workspace = Describe(GetState(sandbox, local, remote));
                UpdateDescription(workspace);
                return workspace == null ? new List<WorkspaceDTO>() : new List<WorkspaceDTO> { workspace };
            }
        }

        public bool AreThereOutofSyncWorkspaces(out List<string> workspaceIds, IProgressMonitor monitor)
        {
            lock (sandboxes)
            {
                workspaceIds = sandboxes.Values.Select(Describe).Where(w => w != null && w.OutOfSync).Select(w => w.Id).Distinct().ToList();
            }
            return workspaceIds.Count > 0;
        }

        public ResourcePropertiesDTO GetResourceProperties(string sandbox, string path, IProgressMonitor monitor)
        {
            string root = Path.GetFullPath(sandbox);
            SandboxData data = ReadData(root);
            string top = Path.GetRelativePath(root, Path.Combine(root, path)).Split('/', '\\')[0];
            ResourcePropertiesDTO properties = new ResourcePropertiesDTO { Shared = data != null && data.Shared.Contains(top) };
            if (properties.Shared)
            {
                properties.Share = new ShareDTO { RepositoryId = RepositoryFile.Load(RepositoryFolder(root, data)).Id };
            }
            return properties;
        }

        /// <summary>
        /// Records the unresolved changes (all, or those of the given paths) into the workspace's
        /// newest outgoing change set, or a new one.
        /// </summary>
        public void CheckIn(string sandbox, ICollection<string> paths)
        {
            Change(sandbox, delegate(SandboxState s, WorkspaceDTO dto, WorkspaceData workspace)
            {
                List<ChangeDTO> changes = dto.Unresolved.Where(c => paths == null || paths.Contains(c.Path)).ToList();
                if (changes.Count == 0)
                {
                    return;
                }
                ChangeSetDTO open = dto.Outgoing.LastOrDefault();
                string id = open != null ? open.Id : "cs-" + Guid.NewGuid().ToString("N").Substring(0, 8);
                if (open == null)
                {
                    s.Repository.ChangeSets[id] = new ChangeSetData { Comment = "Checked in " + DateTime.Now.ToString("g") };
                    workspace.ChangeSets.Add(id);
                    s.Data.Loaded.Add(id);
                }
                foreach (ChangeDTO change in changes)
                {
                    if (change.OldPath != null)
                    {
                        s.Repository.ChangeSets[id].Changes[change.OldPath] = null;
                    }
                    s.Repository.ChangeSets[id].Changes[change.Path] = change.Kind == ChangeKind.Deleted ? null : s.Disk[change.Path];
                }
            });
        }

        /// <summary>Appends the outgoing change sets (all, or the given ones) to the workspace's stream.</summary>
        public void Deliver(string sandbox, ICollection<string> changeSetIds)
        {
            Change(sandbox, delegate(SandboxState s, WorkspaceDTO dto, WorkspaceData workspace)
            {
                List<string> stream;
                if (!s.Repository.Streams.TryGetValue(workspace.Stream, out stream))
                {
                    s.Repository.Streams[workspace.Stream] = stream = new List<string>();
                }
                stream.AddRange(dto.Outgoing.Select(c => c.Id).Where(id => changeSetIds == null || changeSetIds.Contains(id)));
            });
        }

        /// <summary>Adds the incoming change sets (all, or the given ones) to the workspace and the sandbox.</summary>
        public void Accept(string sandbox, ICollection<string> changeSetIds)
        {
            Change(sandbox, delegate(SandboxState s, WorkspaceDTO dto, WorkspaceData workspace)
            {
                List<string> ids = dto.Incoming.Select(c => c.Id).Where(id => changeSetIds == null || changeSetIds.Contains(id)).ToList();
                workspace.ChangeSets.AddRange(ids);
                Load(s, s.Data.Loaded.Concat(ids).ToList());
            });
        }

        /// <summary>Gives the file a new name in its folder.</summary>
        public void RenameFile(string sandbox, string path, string newName)
        {
            Change(sandbox, delegate(SandboxState s, WorkspaceDTO dto, WorkspaceData workspace)
            {
                string file = Path.Combine(s.Root, path);
                File.Move(file, Path.Combine(Path.GetDirectoryName(file), newName));
            });
        }

        /// <summary>Loads the workspace's change sets into every known sandbox of the workspace.</summary>
        public void ReloadWorkspace(string workspaceId)
        {
            List<string> roots;
            lock (sandboxes)
            {
                roots = sandboxes.Values.Where(s => s.Data != null && s.Data.Workspace == workspaceId).Select(s => s.Root).ToList();
            }
            foreach (string root in roots)
            {
                Change(root, delegate(SandboxState s, WorkspaceDTO dto, WorkspaceData workspace)
                {
                    Load(s, new List<string>(workspace.ChangeSets));
                });
            }
        }

        private void Change(string sandbox, Action<SandboxState, WorkspaceDTO, WorkspaceData> change)
        {
            lock (sandboxes)
            {
                SandboxState s = GetState(sandbox, true, true);
                WorkspaceDTO dto = Describe(s);
                if (dto == null)
                {
                    throw new InvalidOperationException(sandbox + " is not a sandbox of a logged-in repository");
                }
                change(s, dto, s.Repository.Workspaces[dto.Id]);
                s.Repository.Save(s.RepositoryFolder);
                File.WriteAllText(Path.Combine(s.Root, SandboxData.FileName), JsonSerializer.Serialize(s.Data, RepositoryFile.Json));
                UpdateDescription(Describe(GetState(sandbox, true, true)));
            }
            SyncEventsMediator.DefaultInstance.RaiseSyncView(this);
        }

        /// <summary>Writes into the sandbox what differs between the loaded and the given change sets.</summary>
        private static void Load(SandboxState s, List<string> changeSetIds)
        {
            Dictionary<string, string> after = Apply(s.Repository, changeSetIds);
            foreach (ChangeDTO change in Diff(Apply(s.Repository, s.Data.Loaded), after))
            {
                string old = Path.Combine(s.Root, change.OldPath ?? change.Path);
                if (File.Exists(old))
                {
                    File.Delete(old);
                }
                if (change.Kind != ChangeKind.Deleted)
                {
                    string file = Path.Combine(s.Root, change.Path);
                    Directory.CreateDirectory(Path.GetDirectoryName(file));
                    File.WriteAllText(file, after[change.Path]);
                }
            }
            s.Data.Loaded = changeSetIds;
        }

        private SandboxState GetState(string sandbox, bool local, bool remote)
        {
            string root = Path.GetFullPath(sandbox);
            SandboxState s;
            if (!sandboxes.TryGetValue(root, out s))
            {
                sandboxes[root] = s = new SandboxState { Root = root };
                local = remote = true;
            }
            if (local)
            {
                s.Data = ReadData(root);
                s.Disk.Clear();
                foreach (string shared in s.Data != null ? s.Data.Shared : new List<string>())
                {
                    string folder = Path.Combine(root, shared);
                    foreach (string file in Directory.Exists(folder) ? Directory.GetFiles(folder, "*", SearchOption.AllDirectories) : new string[0])
                    {
                        s.Disk[Path.GetRelativePath(root, file).Replace('\\', '/')] = File.ReadAllText(file);
                    }
                }
            }
            if (s.Data != null && (remote || s.Repository == null))
            {
                s.RepositoryFolder = RepositoryFolder(root, s.Data);
                s.Repository = RepositoryFile.Load(s.RepositoryFolder);
            }
            return s;
        }

        private static SandboxData ReadData(string root)
        {
            string file = Path.Combine(root, SandboxData.FileName);
            return File.Exists(file) ? JsonSerializer.Deserialize<SandboxData>(File.ReadAllText(file), RepositoryFile.Json) : null;
        }

        private static string RepositoryFolder(string root, SandboxData data)
        {
            return Path.GetFullPath(Path.Combine(root, data.Repository));
        }

        private static WorkspaceDTO Describe(SandboxState s)
        {
            WorkspaceData workspace;
            if (s.Data == null || s.Repository == null || !s.Repository.LoggedIn || !s.Repository.Workspaces.TryGetValue(s.Data.Workspace, out workspace))
            {
                return null;
            }
            List<string> stream;
            s.Repository.Streams.TryGetValue(workspace.Stream, out stream);
            stream = stream ?? new List<string>();
            WorkspaceDTO dto = new WorkspaceDTO { Id = s.Data.Workspace, Name = workspace.Name, RepositoryId = s.Repository.Id };
            dto.OutOfSync = !new HashSet<string>(s.Data.Loaded).SetEquals(workspace.ChangeSets);
            dto.Outgoing = workspace.ChangeSets.Except(stream).Select(id => DescribeChangeSet(s, id)).ToList();
            dto.Incoming = stream.Except(workspace.ChangeSets).Select(id => DescribeChangeSet(s, id)).ToList();
            dto.Suspended = workspace.Suspended.Select(id => DescribeChangeSet(s, id)).ToList();
            Dictionary<string, string> loaded = Apply(s.Repository, s.Data.Loaded);
            dto.Unresolved = Diff(loaded.Where(f => s.Data.Shared.Contains(f.Key.Split('/')[0])).ToDictionary(f => f.Key, f => f.Value), s.Disk);
            return dto;
        }

        /// <summary>The change set's files, against the loaded change sets without it.</summary>
        private static ChangeSetDTO DescribeChangeSet(SandboxState s, string id)
        {
            ChangeSetData data;
            s.Repository.ChangeSets.TryGetValue(id, out data);
            List<string> others = s.Data.Loaded.Where(other => other != id).ToList();
            others.Add(id);
            return new ChangeSetDTO
            {
                Id = id,
                Comment = data != null ? data.Comment : null,
                Changes = Diff(Apply(s.Repository, others.Take(others.Count - 1)), Apply(s.Repository, others))
            };
        }

        private static Dictionary<string, string> Apply(RepositoryFile repository, IEnumerable<string> changeSetIds)
        {
            Dictionary<string, string> files = new Dictionary<string, string>();
            foreach (string id in changeSetIds)
            {
                ChangeSetData changeSet;
                foreach (KeyValuePair<string, string> change in repository.ChangeSets.TryGetValue(id, out changeSet) ? changeSet.Changes : new Dictionary<string, string>())
                {
                    if (change.Value == null)
                    {
                        files.Remove(change.Key);
                    }
                    else
                    {
                        files[change.Key] = change.Value;
                    }
                }
            }
            return files;
        }

        /// <summary>Added, modified and deleted files; a deleted and an added file of equal content are a rename.</summary>
        private static List<ChangeDTO> Diff(Dictionary<string, string> before, Dictionary<string, string> after)
        {
            List<ChangeDTO> changes = new List<ChangeDTO>();
            List<string> deleted = before.Keys.Where(path => !after.ContainsKey(path)).ToList();
            foreach (KeyValuePair<string, string> file in after.OrderBy(f => f.Key, StringComparer.Ordinal))
            {
                string old;
                if (before.TryGetValue(file.Key, out old))
                {
                    if (old != file.Value)
                    {
                        changes.Add(new ChangeDTO { Kind = ChangeKind.Modified, Path = file.Key });
                    }
                    continue;
                }
                string from = deleted.FirstOrDefault(path => before[path] == file.Value);
                deleted.Remove(from);
                changes.Add(new ChangeDTO { Kind = from != null ? ChangeKind.Renamed : ChangeKind.Added, Path = file.Key, OldPath = from });
            }
            changes.AddRange(deleted.Select(path => new ChangeDTO { Kind = ChangeKind.Deleted, Path = path }));
            return changes.OrderBy(c => c.Path, StringComparer.Ordinal).ToList();
        }

        private static void UpdateDescription(WorkspaceDTO workspace)
        {
            if (workspace != null)
            {
                SyncCache.Instance.SetSyncViewDescription(String.Format("{0}: {1} incoming, {2} outgoing change sets, {3} unresolved changes ({4:t})",
                    workspace.Name, workspace.Incoming.Count, workspace.Outgoing.Count, workspace.Unresolved.Count, DateTime.Now));
            }
        }

        /// <summary>
        /// Reads every known sandbox and its repository again; reports locked resources when that
        /// found a changed state, so the views refresh.
        /// </summary>
        private void ScheduledUpdate(object unused)
        {
            SyncEventsMediator.DefaultInstance.RaiseScheduledUpdates(this, true, false);
            bool found = false;
            try
            {
                lock (sandboxes)
                {
                    foreach (string root in sandboxes.Keys.ToList())
                    {
                        string before = JsonSerializer.Serialize(Describe(sandboxes[root]));
                        WorkspaceDTO workspace = Describe(GetState(root, true, true));
                        UpdateDescription(workspace);
                        found |= before != JsonSerializer.Serialize(workspace);
                    }
                }
            }
            catch (Exception e)
            {
                RTCTrace.Msg(TraceLevel.Warning, "Scheduled update failed " + e);
            }
            SyncEventsMediator.DefaultInstance.RaiseScheduledUpdates(this, false, found);
        }
    }
}
