/*
 * The toolbar and context menu commands of the pending changes control. From the toolbar they act
 * on the whole sandbox, from the context menu (a Selection parameter) on the selected items.
 */
using System.Collections.Generic;
using System.Linq;
using com.ibm.team.filesystem.client;
using com.ibm.team.filesystem.rest.client.resource;
using com.ibm.team.foundation.ui.handlers;
using com.ibm.team.foundation.ui.util;

namespace com.ibm.team.filesystem.ui.handlers
{
    /// <summary>
    /// Commands hold the control, so they can read Sandbox and refresh after running.
    /// </summary>
    public abstract class PendingChangesHandler : CommandHandler
    {
        protected readonly AbstractPendingChangesControl control;

        protected PendingChangesHandler(AbstractPendingChangesControl control)
        {
            this.control = control;
        }

        /// <summary>The selected client objects, or null when the command comes from the toolbar.</summary>
        protected static List<object> Selected(object parameter)
        {
            Selection selection = parameter as Selection;
            // Anything that is not a Selection, null included, means the whole sandbox.
            return selection == null ? null : selection.Items;
        }

        protected static List<string> ChangeSetIds(object parameter)
        {
            List<object> items = Selected(parameter);
            // A selection without change sets gives an empty list rather than null, so it is not
            // taken as a toolbar call.
            return items == null ? null : items.OfType<ChangeSetDTO>().Select(c => c.Id).ToList();
        }
    }

    public class CheckInAllHandler : PendingChangesHandler
    {
        public CheckInAllHandler(AbstractPendingChangesControl control) : base(control)
        {
        }

        /// <summary>A selected workspace or unresolved folder checks in all its changes.</summary>
        public override void Execute(object parameter)
        {
            List<object> items = Selected(parameter);
            // Example: selecting a workspace together with a file gives null, which means the
            // whole sandbox. Selecting file a and a change set gives only a's path, because change
            // sets are dropped here.
            List<string> paths = items == null || items.OfType<WorkspaceDTO>().Any() ? null : items.OfType<ChangeDTO>().Select(c => c.Path).ToList();
            // Sandbox is read on the UI thread before the background operation captures it.
            string sandbox = control.Sandbox;
            // NONE rebuilds the tree without making the client read state again.
            control.RunThenRefresh("Check in", delegate { FilesystemClient.DefaultInstance.CheckIn(sandbox, paths); }, ComputeChanges.NONE);
        }
    }

    public class DeliverHandler : PendingChangesHandler
    {
        public DeliverHandler(AbstractPendingChangesControl control) : base(control)
        {
        }

        public override void Execute(object parameter)
        {
            List<string> ids = ChangeSetIds(parameter);
            string sandbox = control.Sandbox;
            // With null ids, Deliver acts on the whole sandbox.
            control.RunThenRefresh("Deliver", delegate { FilesystemClient.DefaultInstance.Deliver(sandbox, ids); }, ComputeChanges.NONE);
        }
    }

    public class AcceptHandler : PendingChangesHandler
    {
        public AcceptHandler(AbstractPendingChangesControl control, FilesystemOperationContextManager contextManager) : base(control)
        {
        }

        public override void Execute(object parameter)
        {
            List<string> ids = ChangeSetIds(parameter);
            string sandbox = control.Sandbox;
            // With null ids, Accept acts on the whole sandbox.
            control.RunThenRefresh("Accept", delegate { FilesystemClient.DefaultInstance.Accept(sandbox, ids); }, ComputeChanges.NONE);
        }
    }

    /// <summary>Expands the selected items and all below them; every root when nothing is selected.</summary>
    public class ExpandChildrenHandler : PendingChangesHandler
    {
        public ExpandChildrenHandler(AbstractPendingChangesControl control) : base(control)
        {
        }

        public override void Execute(object parameter)
        {
            // Uses the tree's own selection and ignores the parameter.
            List<PCTreeItem> items = control.GetSelectedItems();
            foreach (PCTreeItem item in (items.Count > 0 ? items : control.treeItemRoots).SelectMany(i => i.SelfAndDescendants()))
            {
                item.Expanded = true;
            }
        }
    }

    public class CollapseChildrenHandler : PendingChangesHandler
    {
        public CollapseChildrenHandler(AbstractPendingChangesControl control) : base(control)
        {
        }

        public override void Execute(object parameter)
        {
            // Collapses every item, whatever is selected.
            foreach (PCTreeItem item in control.treeItemRoots.SelectMany(i => i.SelfAndDescendants()))
            {
                item.Expanded = false;
            }
        }
    }

    public class FileSearchHandler : PendingChangesHandler
    {
        public FileSearchHandler(AbstractPendingChangesControl control) : base(control)
        {
        }

        public override void Execute(object parameter)
        {
            // Searches with the control's current search text.
            control.SearchFiles();
        }
    }

    public class RefreshLocalChangesHandler : PendingChangesHandler
    {
        public RefreshLocalChangesHandler(AbstractPendingChangesControl control) : base(control)
        {
        }

        public override void Execute(object parameter)
        {
            // LOCAL reads local changes again, and the refresh counts as a user refresh.
            control.Refresh(new PendingChangesRefreshInput(control.treeItemRoots, ComputeChanges.LOCAL, false));
        }
    }
}
