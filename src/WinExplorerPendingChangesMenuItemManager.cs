/*
 * The context menu items that fit the types of the selected tree items.
 */
using System.Collections.Generic;
using com.ibm.team.filesystem.client;
using com.ibm.team.filesystem.ui.handlers;
using com.ibm.team.foundation.ui.registry;

namespace com.ibm.team.filesystem.ui
{
    public class WinExplorerPendingChangesMenuItemManager
    {
        /// <summary>
        /// The leaf kinds. Each of these wraps a ChangeDTO.
        /// </summary>
        private static readonly PCTreeItemType[] Files = { PCTreeItemType.AddedItem, PCTreeItemType.ModifiedItem, PCTreeItemType.DeletedItem, PCTreeItemType.RenamedItem };

        private readonly AbstractPendingChangesControl control;

        public WinExplorerPendingChangesMenuItemManager(AbstractPendingChangesControl control)
        {
            this.control = control;
        }

        public List<ContributedMenuItem> GetMenuItems(HashSet<PCTreeItemType> types)
        {
            List<ContributedMenuItem> items = new List<ContributedMenuItem>();
            // Example: {OutgoingChangeSet, ModifiedItem} gives Check In, Deliver and Expand.
            if (types.Contains(PCTreeItemType.UnresolvedFolder) || types.Overlaps(Files))
            {
                items.Add(new ContributedMenuItem("Check In", new CheckInAllHandler(control)));
            }
            if (types.Contains(PCTreeItemType.OutgoingChangeSet))
            {
                items.Add(new ContributedMenuItem("Deliver", new DeliverHandler(control)));
            }
            if (types.Contains(PCTreeItemType.IncomingChangeSet))
            {
                items.Add(new ContributedMenuItem("Accept", new AcceptHandler(control, FilesystemOperationContextManager.DefaultInstance)));
            }
            // Expand is offered unless every selected type is a file, since files have no
            // children. An empty set counts as a subset, so no types give an empty menu.
            if (!types.IsSubsetOf(Files))
            {
                items.Add(new ContributedMenuItem("Expand", new ExpandChildrenHandler(control)));
            }
            return items;
        }
    }
}
