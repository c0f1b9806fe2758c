/*
 * Stand-in for the repository server and its client library: a repository is a folder on this
 * machine holding one JSON file (repository.json) with the repository id, the logged-in flag, the
 * streams, the workspaces and the change sets. Its URI is the folder's file: URI.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace com.ibm.team.repository.client
{
    public enum TeamRepositoryState
    {
        TeamRepositoryLoggedIn,
        TeamRepositoryLoggedOut
    }

    public class ConnectionInfo
    {
        public ConnectionInfo(string repositoryURI)
        {
            RepositoryURI = repositoryURI;
        }

        public string RepositoryURI { get; private set; }
    }

    public interface ITeamRepository
    {
        TeamRepositoryState State { get; }
        ConnectionInfo ConnectionInfo { get; }
    }

    public class TeamRepository : ITeamRepository
    {
        public TeamRepository(string folder)
        {
            State = RepositoryFile.Load(folder).LoggedIn ? TeamRepositoryState.TeamRepositoryLoggedIn : TeamRepositoryState.TeamRepositoryLoggedOut;
            ConnectionInfo = new ConnectionInfo(new Uri(Path.GetFullPath(folder)).AbsoluteUri);
        }

        public TeamRepositoryState State { get; private set; }
        public ConnectionInfo ConnectionInfo { get; private set; }
    }

    public static class TeamPlatform
    {
        public static TeamRepositoryClient GetTeamRepositoryClient()
        {
            return TeamRepositoryClient.DefaultInstance;
        }
    }

    /// <summary>
    /// Knows the repository folders that the sandboxes read so far name, by repository id.
    /// </summary>
    public class TeamRepositoryClient
    {
        public static TeamRepositoryClient DefaultInstance { get; } = new TeamRepositoryClient();

        private readonly Dictionary<string, string> folders = new Dictionary<string, string>();

        public void Register(string repositoryId, string folder)
        {
            lock (folders)
            {
                folders[repositoryId] = folder;
            }
        }

        public ITeamRepository GetTeamRepositoryById(string repositoryId)
        {
            string folder;
            lock (folders)
            {
                if (repositoryId == null || !folders.TryGetValue(repositoryId, out folder))
                {
                    return null;
                }
            }
            return new TeamRepository(folder);
        }

        public ITeamRepository GetTeamRepository(string repositoryId)
        {
            return GetTeamRepositoryById(repositoryId);
        }
    }

    public class WorkspaceData
    {
        public string Name { get; set; }
        public string Stream { get; set; }
        public List<string> ChangeSets { get; set; } = new List<string>();
        public List<string> Suspended { get; set; } = new List<string>();
    }

    public class ChangeSetData
    {
        public string Comment { get; set; }
        /// <summary>Path in the sandbox → new content, or null for a delete.</summary>
        public Dictionary<string, string> Changes { get; set; } = new Dictionary<string, string>();
    }

    public class RepositoryFile
    {
        public const string FileName = "repository.json";
        internal static readonly JsonSerializerOptions Json = new JsonSerializerOptions { PropertyNamingPolicy = JsonNamingPolicy.CamelCase, PropertyNameCaseInsensitive = true, WriteIndented = true };

        public string Id { get; set; }
        public bool LoggedIn { get; set; }
        public Dictionary<string, List<string>> Streams { get; set; } = new Dictionary<string, List<string>>();
        public Dictionary<string, WorkspaceData> Workspaces { get; set; } = new Dictionary<string, WorkspaceData>();
        public Dictionary<string, ChangeSetData> ChangeSets { get; set; } = new Dictionary<string, ChangeSetData>();

        public static RepositoryFile Load(string folder)
        {
            RepositoryFile repository = JsonSerializer.Deserialize<RepositoryFile>(File.ReadAllText(Path.Combine(folder, FileName)), Json);
            TeamRepositoryClient.DefaultInstance.Register(repository.Id, folder);
            return repository;
        }

        public void Save(string folder)
        {
            File.WriteAllText(Path.Combine(folder, FileName), JsonSerializer.Serialize(this, Json));
        }
    }
}
