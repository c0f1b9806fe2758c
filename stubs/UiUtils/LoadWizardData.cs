/*
 * Stand-in for the load wizard: instead of asking, it reloads the workspace into its sandboxes
 * through the client.
 */
using com.ibm.team.filesystem.client;
using com.ibm.team.repository.client;

namespace com.ibm.team.scm.ui.wizards.loadrepositoryworkspace
{
    public class LoadWizardData
    {
        public enum LoadRepoOption
        {
            LOAD_WITH_OPTION_ONLY
        }

        private readonly string workspaceId;

        public LoadWizardData(object owner, ITeamRepository repository, string workspaceId, object components, LoadRepoOption option)
        {
            this.workspaceId = workspaceId;
        }

        public void Show()
        {
            FilesystemClient.DefaultInstance.ReloadWorkspace(workspaceId);
        }
    }
}
