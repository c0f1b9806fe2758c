/*
 * The base of the pending changes control: the tree's roots and view state, the view filter, the
 * inline search state, refreshes and in-place renaming. Also the default initial page and the help
 * provider that the host hands in.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using com.ibm.team.filesystem.client;
using com.ibm.team.filesystem.rest.client.resource;
using com.ibm.team.filesystem.ui.resources;
using com.ibm.team.foundation.core.operationrunner;
using com.ibm.team.foundation.ui;
using com.ibm.team.foundation.ui.client;
using com.ibm.team.RTC.NET.diagnostic;

namespace com.ibm.team.filesystem.ui
{
    /// <summary>
    /// Lets the host decide where the band's help goes.
    /// </summary>
    public interface IPendingChangesHelpProvider
    {
        void NavigateToHelp();
    }

    /// <summary>Shown instead of the tree; names the sandbox or repository the caption's hint is about.</summary>
    public class AbstractPendingChangesInitialPage : UserControl
    {
        private readonly TextBlock text = new TextBlock { TextWrapping = TextWrapping.Wrap };

        public AbstractPendingChangesInitialPage()
        {
            Content = text;
        }

        /// <summary>
        /// Both setters write the same text block, so whichever of SetSandbox and SetRepository
        /// runs last decides the text.
        /// </summary>
        public void SetSandbox(string sandbox)
        {
            text.Text = sandbox;
        }

        public void SetRepository(string repositoryURI)
        {
            text.Text = repositoryURI;
        }
    }

    public class AbstractPendingChangesControl : UserControl
    {
        /// <summary>
        /// The full tree. Refreshes clear and refill this list in place, so anyone holding the
        /// list, such as the same-occurrence marker, sees the new roots; replacing the list would
        /// cut them off.
        /// </summary>
        protected internal List<PCTreeItem> treeItemRoots = new List<PCTreeItem>();
        protected SyncViewSameOccurrences sameOccurrences;
        protected bool scheduledUpdates;
        protected string description;
        protected List<PCTreeItem> searchResult;
        /// <summary>
        /// -1 means there is no current hit.
        /// </summary>
        protected int currentIndexOfSearchResult = -1;
        protected TreeViewItem contextTreeViewItem;

        /// <summary>
        /// Null shows every kind of change set.
        /// </summary>
        private PCTreeItemType? shownChangeSets;
        /// <summary>
        /// When true, the view shows only the search hits and their ancestors.
        /// </summary>
        private bool filtered;
        private string searchInputText;
        private ImageSource filterButtonImage;

        public AbstractPendingChangesControl()
        {
            // Merges the band's styles from the FilesystemUILibrary assembly by a relative pack
            // URI.
            Resources.MergedDictionaries.Add(new ResourceDictionary { Source = new Uri("/FilesystemUILibrary;component/PendingChangesView.xaml", UriKind.Relative) });
        }

        /// <summary>
        /// Raised by the SearchInputText and FilterButtonImage setters on every assignment, even
        /// when the value is unchanged.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>The folder the band stands over.</summary>
        public string Sandbox { get; set; }
        public CustomTreeView PCTreeView { get; set; }
        /// <summary>What the tree shows: the roots that pass the view filter.</summary>
        public List<PCTreeItem> ViewDataContext { get; set; } = new List<PCTreeItem>();
        /// <summary>Out-of-sync workspace id to its repository id.</summary>
        public Dictionary<string, string> WkspRepoSet { get; } = new Dictionary<string, string>();

        public string SearchInputText
        {
            get { return searchInputText; }
            set { searchInputText = value; OnPropertyChanged("SearchInputText"); }
        }

        public ImageSource FilterButtonImage
        {
            get { return filterButtonImage; }
            set { filterButtonImage = value; OnPropertyChanged("FilterButtonImage"); }
        }

        private void OnPropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        public virtual void Cleanup()
        {
            sameOccurrences.Stop();
        }

        /// <summary>
        /// NONE rebuilds the tree without asking the client to read local or remote state again.
        /// InBackground is false, so this counts as a user refresh.
        /// </summary>
        public virtual void RefreshView()
        {
            Refresh(new PendingChangesRefreshInput(treeItemRoots, ComputeChanges.NONE, false));
        }

        public virtual string GetSearchText()
        {
            return SearchInputText;
        }

        /// <summary>
        /// The base ignores clearSearchText and only drops the hits and the current position.
        /// </summary>
        protected virtual void ClearSearchResult(bool clearSearchText)
        {
            searchResult = null;
            currentIndexOfSearchResult = -1;
        }

        /// <summary>
        /// The base only keeps the hits; subclasses can also show them.
        /// </summary>
        protected virtual void LoadSearchResult(string searchText, List<PCTreeItem> result)
        {
            searchResult = result;
        }

        /// <summary>
        /// The argument is not used: the tree is always bound to ViewDataContext, which is why
        /// UpdateView passes null.
        /// </summary>
        public virtual void SetDataContext(PCTreeItem dataContext)
        {
            PCTreeView.DataContext = ViewDataContext;
        }

        public virtual void ShowPendingChanges()
        {
            PCTreeView.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// The base only hides the tree and leaves any message to subclasses.
        /// </summary>
        public virtual void InformUserNoItemsToShowForSandbox(string sandbox)
        {
            PCTreeView.Visibility = Visibility.Collapsed;
        }

        /// <summary>The base has no banner; the band shows the out-of-sync message.</summary>
        public virtual void ShowInformationMessage()
        {
        }

        public virtual List<PCTreeItem> GetSelectedItems()
        {
            // Keeps only PCTreeItem entries from the tree's selection.
            return PCTreeView.GetSelectedItems().OfType<PCTreeItem>().ToList();
        }

        public virtual List<PCTreeItem> GetVisibleNodes()
        {
            // Hands out a copy, so callers cannot change the bound list. Search walks the
            // descendants of these roots itself.
            return new List<PCTreeItem>(ViewDataContext);
        }

        protected void OnPendingChangesLoaded()
        {
            // Start unhooks before hooking, so loading twice does not mark items twice.
            sameOccurrences.Start();
        }

        /// <summary>Expands every ancestor of the item, so that a container exists for it.</summary>
        protected void ExpandUpToNode(PCTreeItem item)
        {
            // Walks up from the parent until it reaches a root, whose Parent is null; the item
            // itself is not expanded.
            for (PCTreeItem parent = item.Parent; parent != null; parent = parent.Parent)
            {
                parent.Expanded = true;
            }
            // Makes the expansion take effect now instead of on the next layout pass.
            PCTreeView.UpdateLayout();
        }

        protected void FullViewSelected()
        {
            shownChangeSets = null;
            UpdateView();
        }

        protected void ShowOutgoingSelected()
        {
            shownChangeSets = PCTreeItemType.OutgoingChangeSet;
            UpdateView();
        }

        protected void ShowIncomingSelected()
        {
            shownChangeSets = PCTreeItemType.IncomingChangeSet;
            UpdateView();
        }

        protected void ShowSuspendedSelected()
        {
            shownChangeSets = PCTreeItemType.SuspendedChangeSet;
            UpdateView();
        }

        /// <summary>Toggles showing only the current search's hits and their ancestors.</summary>
        protected void FilterPendingChanges()
        {
            // If no search has run, searchResult is null and ApplyView then filters by change set
            // kind only.
            filtered = !filtered;
            UpdateView();
        }

        internal void UpdateView()
        {
            // Example: with the filter on and one hit file, only that file, its change set and its
            // workspace stay visible. An empty hit list hides every item.
            ViewDataContext = PCTreeItem.ApplyView(treeItemRoots, shownChangeSets, filtered ? searchResult : null);
            SetDataContext(null);
        }

        public void Refresh(PendingChangesRefreshInput input)
        {
            // A new manager is made for each refresh, so nothing carries over from one refresh to
            // the next.
            new PendingChangesRefreshManager(this).Update(input);
        }

        /// <summary>
        /// Search only looks at items that are visible now. With the filter on, a new search
        /// therefore looks only within the previous hits and their ancestors. For an empty text or
        /// the prompt, the old hits are dropped and the view is left as it was.
        /// </summary>
        internal void SearchFiles()
        {
            string text = GetSearchText();
            List<PCTreeItem> hits = PCTreeItem.Search(GetVisibleNodes(), text);
            ClearSearchResult(false);
            if (hits != null)
            {
                // This is set before UpdateView because UpdateView reads searchResult.
                searchResult = hits;
                if (filtered)
                {
                    UpdateView();
                }
                LoadSearchResult(text, hits);
            }
        }

        /// <summary>Runs a client operation in the background, then refreshes the view.</summary>
        internal void RunThenRefresh(string message, Action operation, ComputeChanges computeChanges)
        {
            // The status viewer shows the message on the control's dispatcher while the operation
            // runs.
            OperationRunner<object, object> runner = new OperationRunner<object, object>(ClientUIEnvironment.CurrentClientUIProvider.GetStatusViewer(Dispatcher, message));
            runner.Run(
                delegate(object input, IProgressMonitor monitor)
                {
                    operation();
                    return null;
                }, null,
                delegate(object input, object result, bool isCanceled, Exception exp)
                {
                    // A failure is only traced; the refresh below runs either way, so the view
                    // shows whatever state the client is left in.
                    if (exp != null)
                    {
                        RTCTrace.Msg(TraceLevel.Error, message + " failed " + exp);
                    }
                    // The completion callback may run off the UI thread, so the refresh is posted
                    // to the dispatcher. The refresh is not marked as background.
                    Dispatcher.BeginInvoke(new Action(delegate { Refresh(new PendingChangesRefreshInput(treeItemRoots, computeChanges, false)); }));
                });
        }

        /// <summary>
        /// Edits the item's name in a box over it: Enter renames the file, Escape cancels.
        /// </summary>
        protected void EditNode(TreeViewItem tvi)
        {
            // Only file items wrap a ChangeDTO. Workspaces, change sets and the unresolved folder
            // return at once without a box.
            PCTreeItem item = tvi == null ? null : tvi.DataContext as PCTreeItem;
            ChangeDTO change = item == null ? null : item.Wrapper as ChangeDTO;
            if (change == null)
            {
                return;
            }
            TextBox box = new TextBox { Text = item.Name, MinWidth = 150 };
            // With StaysOpen false, clicking elsewhere closes the box and renames nothing.
            Popup popup = new Popup { Child = box, PlacementTarget = tvi, Placement = PlacementMode.Relative, StaysOpen = false, IsOpen = true };
            box.KeyDown += delegate(object sender, KeyEventArgs e)
            {
                string name = box.Text.Trim();
                // Enter with an empty or unchanged name only closes the box.
                if (e.Key == Key.Enter && name.Length > 0 && name != item.Name)
                {
                    // The old path is taken from the captured change. The LOCAL refresh reads the
                    // local changes again, so the renamed file shows.
                    RunThenRefresh("Rename", delegate { FilesystemClient.DefaultInstance.RenameFile(Sandbox, change.Path, name); }, ComputeChanges.LOCAL);
                }
                if (e.Key == Key.Enter || e.Key == Key.Escape)
                {
                    popup.IsOpen = false;
                    // Handled stops Enter or Escape from reaching the tree.
                    e.Handled = true;
                }
            };
            // Focus is set through the dispatcher instead of directly, so it runs after the popup
            // has been shown. The whole name is selected so typing replaces it.
            Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(delegate { box.Focus(); box.SelectAll(); }));
        }
    }
}
