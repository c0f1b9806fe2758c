/*
 * Stand-in for the daemon's REST data objects: resource properties and the pending changes of a
 * sandbox (one workspace, its change sets and its unresolved local changes).
 */
using System.Collections.Generic;

namespace com.ibm.team.filesystem.rest.client.resource
{
    public class ShareDTO
    {
        public string RepositoryId { get; set; }
    }

    public class ResourcePropertiesDTO
    {
        public bool Shared { get; set; }
        public ShareDTO Share { get; set; }
    }

    public enum ChangeKind
    {
        Added,
        Modified,
        Deleted,
        Renamed
    }

    public class ChangeDTO
    {
        public ChangeKind Kind { get; set; }
        public string Path { get; set; }
        /// <summary>The path before a rename; null otherwise.</summary>
        public string OldPath { get; set; }
    }

    public class ChangeSetDTO
    {
        public string Id { get; set; }
        public string Comment { get; set; }
        public List<ChangeDTO> Changes { get; set; } = new List<ChangeDTO>();
    }

    public class WorkspaceDTO
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string RepositoryId { get; set; }
        public bool OutOfSync { get; set; }
        public List<ChangeSetDTO> Outgoing { get; set; } = new List<ChangeSetDTO>();
        public List<ChangeSetDTO> Incoming { get; set; } = new List<ChangeSetDTO>();
        public List<ChangeSetDTO> Suspended { get; set; } = new List<ChangeSetDTO>();
        public List<ChangeDTO> Unresolved { get; set; } = new List<ChangeDTO>();
    }
}
