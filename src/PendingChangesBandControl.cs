/*
 * Shows pending source-control work in a tree and switches between it and an initial page that
 * explains why nothing can be shown. Toolbar clicks and the two SyncEventsMediator events all end
 * in a PendingChangesRefreshManager or base Refresh call over the inherited treeItemRoots. The
 * refresh path then calls back into SetDataContext, ShowPendingChanges or
 * InformUserNoItemsToShowForSandbox. Inline search keeps its state in searchResult and
 * currentIndexOfSearchResult: LoadSearchResult sets it, the Next/Previous handlers move through it
 * and ClearSearchResult resets it. Mediator handlers attached in the constructor must be detached
 * through Cleanup.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using com.ibm.team.filesystem.client;
using com.ibm.team.filesystem.ui.handlers;
using com.ibm.team.filesystem.ui.resources;
using com.ibm.team.filesystem.ui.uiutil;
using com.ibm.team.filesystem.ui.util;
using com.ibm.team.foundation.core.operationrunner;
using com.ibm.team.foundation.ui;
using com.ibm.team.foundation.ui.client;
using com.ibm.team.foundation.ui.handlers;
using com.ibm.team.foundation.ui.registry;
using com.ibm.team.foundation.ui.util;
using com.ibm.team.foundation.ui.wpf;
using com.ibm.team.repository.client;
using com.ibm.team.scm.ui.wizards;
using com.ibm.team.scm.ui.wizards.loadrepositoryworkspace;
using com.ibm.team.RTC.NET.diagnostic;
using System.Windows.Threading;
using com.ibm.team.filesystem.rest.client.resource;

namespace com.ibm.team.filesystem.ui
{
    public partial class PendingChangesBandControl : AbstractPendingChangesControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Built in the constructor around this control; OnContextMenuOpening asks it for the menu
        /// items that fit the set of selected item types.
        /// </summary>
        WinExplorerPendingChangesMenuItemManager menuItemManager = null;

        /// <summary>
        /// Shown in place of the tree while there is nothing to list; it may be null, so every use
        /// checks it first.
        /// </summary>
        private AbstractPendingChangesInitialPage InitialPage { get; set; }
        /// <summary>
        /// Set only through SetHelpProvider; while it is null the help button does nothing.
        /// </summary>
        private IPendingChangesHelpProvider HelpProvider { get; set; }


        /// <summary>
        /// Chains to the main constructor with canExpand false and a new default initial page.
        /// </summary>
        public PendingChangesBandControl() : this(new AbstractPendingChangesInitialPage())
        {
        }

        /// <summary>
        /// Chains to the main constructor with a new default initial page.
        /// </summary>
        public PendingChangesBandControl(bool canExpand) : this(canExpand, new AbstractPendingChangesInitialPage())
        {
        }

        /// <summary>
        /// Chains to the main constructor with canExpand false.
        /// </summary>
        public PendingChangesBandControl(AbstractPendingChangesInitialPage initialPage) : this(false, initialPage)
        {
        }
        
        /// <summary>
        /// Every other constructor ends here, so setup added below applies to all of them.
        /// </summary>
        public PendingChangesBandControl(bool canExpand, AbstractPendingChangesInitialPage initialPage)
        {
            // Must run first: the named XAML elements used in the following lines are null until
            // the markup is loaded.
            InitializeComponent();
            if (canExpand)
            {
                // MinHeight 300 with Height NaN (Auto in WPF) lets the control grow with its
                // content but never shrink below 300.
                MinHeight = 300;
                this.Height =double.NaN;
            }

            // Stores the XAML tree in the inherited PCTreeView property.
            this.PCTreeView = TreeView_PendingChanges;
        
            ButtonImage_Help.Source = ProductHelpUtil.HelpIcon;
            Button_Help.ToolTip = ProductHelpUtil.HelpToolTip;
          
            // Only places the page in InitialPage_Content; ShowInitialPage, run from the Loaded
            // handler, is what makes it visible.
            SetInitialPage(initialPage);
            // The first population of the tree happens in this Loaded handler, not in the
            // constructor.
            AddHandler(PendingChangesBandControl.LoadedEvent, new RoutedEventHandler(OnPendingChangesLoaded));
            // Works on the same treeItemRoots collection that every refresh input below is built
            // from.
            sameOccurrences = new SyncViewSameOccurrences(TreeView_PendingChanges, this.Dispatcher, this.treeItemRoots);
            
            menuItemManager = new WinExplorerPendingChangesMenuItemManager(this);

            // Seeds the caption before any sync event arrives; UpdateCaption replaces it later.
            this.TextBlock_CaptionMessage.Text = SyncCache.Instance.GetSyncViewDescription();

            // The mediator's events keep references to this control's handlers until
            // RemoveSubscriptions runs.
            SetupSubscriptions();
            AddCommandBindings();
        }

        /// <summary>
        /// Detaches the same two handlers that Cleanup detaches.
        /// </summary>
        ~PendingChangesBandControl()
        {
            RemoveSubscriptions();
        }

        /// <summary>
        /// Detaches the mediator handlers before base cleanup, so a sync event can no longer queue
        /// a refresh for a control that is being torn down.
        /// </summary>
        public override void Cleanup()
        {
            RemoveSubscriptions();
            base.Cleanup();
        }

        /// <summary>
        /// Both handlers only queue work on this control's dispatcher; the real work runs in their
        /// ...Main counterparts.
        /// </summary>
        private void SetupSubscriptions()
        {
            SyncEventsMediator.DefaultInstance.SyncViewEvent += OnSyncViewEventHandler;
            SyncEventsMediator.DefaultInstance.ScheduledUpdatesEvent += OnScheduledUpdatesEventHandler;
        }

        private void RemoveSubscriptions()
        {
            SyncEventsMediator.DefaultInstance.SyncViewEvent -= OnSyncViewEventHandler;
            SyncEventsMediator.DefaultInstance.ScheduledUpdatesEvent -= OnScheduledUpdatesEventHandler;
        }

        /// <summary>
        /// Can be called again to replace the page. A null page clears the InitialPage property but
        /// leaves whatever InitialPage_Content already shows.
        /// </summary>
        public void SetInitialPage(AbstractPendingChangesInitialPage initialPage)
        {
            InitialPage = initialPage;
            if (InitialPage != null)
            {
                InitialPage.Padding = new Thickness(5);
                InitialPage_Content.Content = InitialPage;
            }
        }

        public void SetHelpProvider(IPendingChangesHelpProvider helpProvider)
        {
            HelpProvider = helpProvider;
        }

        /// <summary>
        /// Adds each handler's CommandBinding to this control's CommandBindings, so a routed
        /// command reaching this control runs that handler.
        /// </summary>
        private void AddCommandBindings()
        {
            CommandHandler checkInAllCommandHandler = new CheckInAllHandler(this);
            this.CommandBindings.Add(checkInAllCommandHandler.Binding);
            this.Button_CheckIn_All.Command = checkInAllCommandHandler.Command;

            CommandHandler deliverCommandHandler = new DeliverHandler(this);
            this.CommandBindings.Add(deliverCommandHandler.Binding);
            this.Button_Deliver_All.Command = deliverCommandHandler.Command;

            // Unlike the other handlers, the accept handler also receives the default operation
            // context manager.
            CommandHandler acceptCommandHandler = new AcceptHandler(this, FilesystemOperationContextManager.DefaultInstance);
            this.CommandBindings.Add(acceptCommandHandler.Binding);
            this.Button_Accept_All.Command = acceptCommandHandler.Command;

            CommandHandler expandChildrenHandler = new ExpandChildrenHandler(this);
            this.CommandBindings.Add(expandChildrenHandler.Binding);
            this.Button_Expand_ChangeSet.Command = expandChildrenHandler.Command;

            CommandHandler collapseChildrenHandler = new CollapseChildrenHandler(this);
            this.CommandBindings.Add(collapseChildrenHandler.Binding);
            this.Button_Collapse_All.Command = collapseChildrenHandler.Command;

            CommandHandler fileSearchHandler = new FileSearchHandler(this);
            this.CommandBindings.Add(fileSearchHandler.Binding);
            this.Button_Search.Command = fileSearchHandler.Command;

            // The TOOLBAR parameter lets each handler tell toolbar invocations apart from its
            // other command sources.
            this.Button_CheckIn_All.CommandParameter = CheckInAllHandler.CommandSource.TOOLBAR;
            this.Button_Accept_All.CommandParameter = AcceptHandler.CommandSource.TOOLBAR;
            this.Button_Deliver_All.CommandParameter = DeliverHandler.CommandSource.TOOLBAR;
            this.Button_Expand_ChangeSet.CommandParameter = ExpandChildrenHandler.CommandSource.TOOLBAR;
            this.Button_Collapse_All.CommandParameter = CollapseChildrenHandler.CommandSource.TOOLBAR;
        }

        /// <summary>
        /// Hides the tree, shows the initial page and disables the toolbar, keeping only Refresh
        /// usable.
        /// </summary>
        internal void ShowInitialPage()
        {
            TreeView_PendingChanges.Visibility = Visibility.Collapsed;
            if (InitialPage != null)
            {
                InitialPage.Visibility = Visibility.Visible;
            }

            SetToolbarItems(false);

            // Must come after SetToolbarItems(false), which disables Refresh along with everything
            // else; re-enabling it lets the user retry from the initial page.
            Button_Refresh.IsEnabled = true;

            // The out-of-sync banner belongs to the tree view, so it goes away with the tree.
            HideInformationMessage();
        }


        /// <summary>
        /// Order matters: the initial page shows first and the search is reset, including its text,
        /// before the base load step and the background population run.
        /// </summary>
        private void OnPendingChangesLoaded(object sender, RoutedEventArgs e)
        {
            ShowInitialPage();
            ClearSearchResult(true);
            base.OnPendingChangesLoaded();

            // always populate pending changes view
            this.PopulateViewInBackground();
        }

        /// <summary>
        /// Queues OnSyncViewEventHandlerMain on this control's dispatcher at Background priority.
        /// The refresh therefore runs on the UI thread after pending input and rendering work, and
        /// the code that raised the event is not blocked.
        /// </summary>
        private void OnSyncViewEventHandler(object sender, SyncEventsMediator.SyncViewEventArgs e)
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new SyncEventsMediator.SyncViewHandler(OnSyncViewEventHandlerMain), sender, e);
        }

        /// <summary>
        /// Builds the same input as PopulateViewInBackground (ComputeChanges.NONE, flag true) and
        /// attaches the event, so the base Refresh can see what changed.
        /// </summary>
        private void OnSyncViewEventHandlerMain(object sender, SyncEventsMediator.SyncViewEventArgs e)
        {
            SyncCache.LOG("PendingChangesBandControl.OnSyncViewEventHandlerMain - refreshing pending changes view");

            PendingChangesRefreshInput input = new PendingChangesRefreshInput(this.treeItemRoots, ComputeChanges.NONE, true);
            input.SyncViewEvent = e;
            this.Refresh(input);
        }

        private void OnScheduledUpdatesEventHandler(object sender, SyncEventsMediator.ScheduledUpdatesEventArgs e)
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new SyncEventsMediator.ScheduledUpdatesHandler(OnScheduledUpdatesEventHandlerMain), sender, e);
        }

        /// <summary>
        /// Always updates the caption. The tree itself is refreshed only when the event reports
        /// locked resources.
        /// </summary>
        private void OnScheduledUpdatesEventHandlerMain(object sender, SyncEventsMediator.ScheduledUpdatesEventArgs e)
        {
            SyncCache.LOG("PendingChangesBandControl.OnScheduledUpdatesEventHandlerMain - refreshing pending changes view");

            // UpdateCaption reads this flag, so it must be stored before that call.
            this.scheduledUpdates = e.SyncView;
            this.UpdateCaption();

            if (e.LockedResources)
            {
                PendingChangesRefreshInput input = new PendingChangesRefreshInput(this.treeItemRoots, ComputeChanges.NONE, true);
                input.ScheduledUpdatesEvent = e;
                this.Refresh(input);
            }
        }

        /// <summary>
        /// Chooses the caption in priority order. If scheduledUpdates is true, the caption is
        /// PendingChangesUpdate even when a description exists. Otherwise a non-empty description
        /// is used. If neither applies, the caption is cleared to an empty string.
        /// </summary>
        protected void UpdateCaption()
        {
            this.description = SyncCache.Instance.GetSyncViewDescription();
            string caption = String.Empty;

            if (this.scheduledUpdates)
            {
                caption = PendingChangesBandResources.PendingChangesUpdate;
            }
            else if (!String.IsNullOrEmpty(this.description))
            {
                caption = this.description;
            }

            try
            {
                // Sets the text through a synchronous Invoke on the control's dispatcher, so the
                // method can be called from any thread. Any failure is only traced and never
                // reaches the caller.
                this.Dispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(delegate
                {
                    this.TextBlock_CaptionMessage.Text = caption;
                }));
            }
            catch (Exception e)
            {
                RTCTrace.Msg(TraceLevel.Error, "Error setting Pending Changes caption " + e);
            }
        }

        /// <summary>
        /// Switches the whole toolbar on or off together. Find Next and Previous are left to the
        /// search code, and the filter button gets an enabled or disabled image rather than a
        /// changed IsEnabled.
        /// </summary>
        private void SetToolbarItems(bool flag)
        {
            Button_Refresh.IsEnabled = flag;
            Refresh_Menu.IsEnabled = flag;
            Button_CheckIn_All.IsEnabled = flag;
            Button_Accept_All.IsEnabled = flag;
            Button_Deliver_All.IsEnabled = flag;
            Button_Expand_ChangeSet.IsEnabled = flag;
            Button_Collapse_All.IsEnabled = flag;
            Button_FindLocks.IsEnabled = flag;
            Filter_Menu.IsEnabled = flag;
            Search_TextBox.IsEnabled = flag;
            Button_Search.IsEnabled = flag;
            this.FilterButtonImage = flag ? FilesystemImageCollection.FILTER_BUTTON_ENABLED : FilesystemImageCollection.FILTER_BUTTON_DISABLED;
        }

        #region toolbar Refresh button/menuitems
        /// <summary>
        /// The plain Refresh button does the same as the "Refresh Remote Changes" menu item.
        /// </summary>
        private void OnRefresh_Button(object sender, RoutedEventArgs e)
        {
            this.RefreshRemoteChanges();
        }

        /// <summary>
        /// The XAML sets each menu item's CommandParameter to a ComputeChanges value. REMOTE and
        /// BOTH go to the refresh manager, while LOCAL runs RefreshLocalChangesHandler explicitly
        /// with the menu item as its source.
        /// </summary>
        private void OnRefresh_MenuItem(object sender, RoutedEventArgs e)
        {
            MenuItem sourceMenuItem = sender as MenuItem;
            if (sourceMenuItem != null)
            {
                ComputeChanges computeChanges = (ComputeChanges)sourceMenuItem.CommandParameter;
                switch (computeChanges)
                {
                    case ComputeChanges.REMOTE:
                        this.RefreshRemoteChanges();
                        break;
                    case ComputeChanges.BOTH:
                        this.RefreshLocalAndRemoteChanges();
                        break;
                    case ComputeChanges.LOCAL:
                        RefreshLocalChangesHandler refreshLocalChangesHandler = new RefreshLocalChangesHandler(this);
                        refreshLocalChangesHandler.ExecuteCommandExplicitly(sender);
                        break;
                }
            }
        }
        #endregion

        #region inline search toolbar button handlers

        /// <summary>
        /// Steps forward through the hits stored by LoadSearchResult. With 3 hits, Load leaves
        /// index 0. Next moves to 1 and enables Previous. A second Next moves to 2, which equals
        /// Count - 1, so Next is disabled. With a single hit, Next only disables itself.
        /// </summary>
        private void OnFindNext_Button(object sender, RoutedEventArgs e)
        {
            if (this.searchResult == null)
            {
                return;
            }

            if (this.searchResult.Count == 1)
            {
                this.Button_Find_Next.IsEnabled = false;
                e.Handled = true;
                return;
            }

            // The index is incremented before use. The hit is selected, and its ancestors are
            // expanded so a container can exist for it. That container, when found, is then
            // scrolled into view.
            this.searchResult[++currentIndexOfSearchResult].Selected = true;
            base.ExpandUpToNode(this.searchResult[currentIndexOfSearchResult]);
            TreeViewItem tvi = CustomTreeView.ContainerFromItem(this.TreeView_PendingChanges, this.searchResult[currentIndexOfSearchResult]);
            // ContainerFromItem gives null when no TreeViewItem exists for the hit, so scrolling
            // is skipped in that case.
            if (tvi != null)
            {
                tvi.BringIntoView();
            }

            this.Button_Find_Prev.IsEnabled = true;

            if (this.searchResult.Count == (currentIndexOfSearchResult + 1))
            {
                this.Button_Find_Next.IsEnabled = false;
            }

            e.Handled = true;
        }

        /// <summary>
        /// Mirrors OnFindNext going backward: from index 1, Previous moves to 0, enables Next and
        /// disables itself because the first hit is reached.
        /// </summary>
        private void OnFindPrev_Button(object sender, RoutedEventArgs e)
        {
            if (this.searchResult == null)
            {
                return;
            }

            this.searchResult[--currentIndexOfSearchResult].Selected = true;
            base.ExpandUpToNode(this.searchResult[currentIndexOfSearchResult]);
            TreeViewItem tvi = CustomTreeView.ContainerFromItem(this.TreeView_PendingChanges, this.searchResult[currentIndexOfSearchResult]);
            if (tvi != null)
            {
                tvi.BringIntoView();
            }

            this.Button_Find_Next.IsEnabled = true;

            if (currentIndexOfSearchResult == 0)
            {
                this.Button_Find_Prev.IsEnabled = false;
            }

            e.Handled = true;
        }

        #endregion

        #region refresh local/remote changes


        /// <summary>
        /// Runs in the background to refresh the view
        /// </summary>
        private void PopulateViewInBackground()
        {
            // A new refresh manager is made per call. The four refresh methods differ only in
            // their input: this one NONE/true, RefreshRemoteChanges REMOTE/false,
            // RefreshLocalAndRemoteChanges BOTH/false and RefreshView NONE/false.
            PendingChangesRefreshManager refreshManager = new PendingChangesRefreshManager(this);
            PendingChangesRefreshInput refreshInput = new PendingChangesRefreshInput(treeItemRoots, ComputeChanges.NONE, true);
            refreshManager.Update(refreshInput);
        }

        private void RefreshRemoteChanges()
        {
            PendingChangesRefreshManager refreshManager = new PendingChangesRefreshManager(this);
            PendingChangesRefreshInput refreshInput = new PendingChangesRefreshInput(treeItemRoots, ComputeChanges.REMOTE, false);
            refreshManager.Update(refreshInput);
        }

        private void RefreshLocalAndRemoteChanges()
        {
            PendingChangesRefreshManager refreshManager = new PendingChangesRefreshManager(this);
            PendingChangesRefreshInput refreshInput = new PendingChangesRefreshInput(treeItemRoots, ComputeChanges.BOTH, false);
            refreshManager.Update(refreshInput);
        }

        /// <summary>
        /// The public refresh entry point; it recomputes nothing extra (ComputeChanges.NONE).
        /// </summary>
        public override void RefreshView()
        {
            PendingChangesRefreshManager refreshManager = new PendingChangesRefreshManager(this);
            PendingChangesRefreshInput refreshInput = new PendingChangesRefreshInput(treeItemRoots, ComputeChanges.NONE, false);
            refreshManager.Update(refreshInput);
        }
        #endregion

        #region inline search

        /// <summary>
        /// Gets the search text
        /// </summary>
        public override string GetSearchText()
        {
            // Returns the raw box text, which can still be
            // PendingChangesConstants.SearchFiles_TextBox_InitialInput after
            // ClearSearchResult(true).
            return Search_TextBox.Text;
        }

        /// <summary>
        /// Clears all searched items
        /// </summary>
        protected override void ClearSearchResult(bool clearSearchText)
        {
            // Resets to "no search": a null result and index -1, generic tooltips and both
            // navigation buttons disabled. It also deselects every selected item so the old hit is
            // no longer highlighted. Passing false keeps the text the user typed.
            this.searchResult = null;
            this.currentIndexOfSearchResult = -1;
            if (clearSearchText)
            {
                this.SearchInputText = PendingChangesConstants.SearchFiles_TextBox_InitialInput;
            }
            this.Button_Find_Next.ToolTip = PendingChangesBandResources.SearchFiles_GoToNext;
            this.Button_Find_Prev.ToolTip = PendingChangesBandResources.SearchFiles_GoToPrevious;

            this.Button_Find_Next.IsEnabled = false;
            this.Button_Find_Prev.IsEnabled = false;

            foreach (PCTreeItem selectedItem in GetSelectedItems())
            {
                selectedItem.Selected = false;
            }
        }

        /// <summary>
        /// Loads the seach result
        /// </summary>
        protected override void LoadSearchResult(string searchText, List<PCTreeItem> result)
        {
            // Stores the list even when it is null or empty. In that case nothing else changes and
            // the buttons and index keep their current state.
            this.searchResult = result;

            // For example, with 4 hits for "foo", hit 0 is selected, expanded and scrolled to.
            // Next is enabled and both tooltips name "foo". Previous stays as it was, since the
            // index starts at the first hit.
            if (result != null && result.Count > 0)
            {
                this.currentIndexOfSearchResult = 0;
                this.searchResult[0].Selected = true;

                base.ExpandUpToNode(this.searchResult[0]);
                TreeViewItem tvi = CustomTreeView.ContainerFromItem(this.TreeView_PendingChanges, this.searchResult[0]);
                if (tvi != null)
                {
                    tvi.BringIntoView();
                }

                // A single hit needs no navigation, so Next stays disabled and the generic
                // tooltips remain.
                if (this.searchResult.Count > 1)
                {
                    this.Button_Find_Next.IsEnabled = true;

                    // show tooltip for Next/Prev buttons showing the search text
                    this.Button_Find_Next.ToolTip = String.Format(PendingChangesBandResources.SearchFiles_GoToNextOccurenceOf, searchText);
                    this.Button_Find_Prev.ToolTip = String.Format(PendingChangesBandResources.SearchFiles_GoToPreviousOccurenceOf, searchText);
                }
            }
        }

        #endregion inline search


        #region methods called by PendingChangesRefreshManager
        /// <summary>
        /// Binds the tree to ViewDataContext; the XAML ItemsSource="{Binding}" makes that context
        /// the tree's item source.
        /// </summary>
        public override void SetDataContext(PCTreeItem dataContext)
        {
            TreeView_PendingChanges.DataContext = this.ViewDataContext;
        }

        /// <summary>
        /// Reverses ShowInitialPage, then runs a blocking out-of-sync check. The banner is hidden
        /// only when no workspace is out of sync; otherwise it is left as it is.
        /// </summary>
        public override void ShowPendingChanges()
        {
            if (this.InitialPage != null)
            {
                InitialPage.Visibility = Visibility.Collapsed;
            }

            TreeView_PendingChanges.Visibility = Visibility.Visible;
            SetToolbarItems(true);

            // also check for out of sync workspaces on initial page show
            bool outOfSync = this.AreThereOutOfSyncWorkspaces();
            if (!outOfSync)
            {
                this.HideInformationMessage();
            }
        }

        /// <summary>
        /// Runs the client query through a blocking OperationRunner with a status viewer, so
        /// outOfSync, written by the work delegate, holds the answer when it is returned. The
        /// workspace ids the query reports are discarded.
        /// </summary>
        private bool AreThereOutOfSyncWorkspaces()
        {
            IProgressViewer pv = ClientUIEnvironment.CurrentClientUIProvider.GetStatusViewer(this.Dispatcher, PendingChangesBandResources.Checking_outofsync_workspaces);
            bool outOfSync = false;
            OperationRunner<object, bool> runner = new OperationRunner<object, bool>(pv);
            runner.IsBlocking = true;
            runner.Run(
                delegate(object input, IProgressMonitor monitor)
                {
                    List<string> wsItemIds;
                    outOfSync = FilesystemClient.DefaultInstance.AreThereOutofSyncWorkspaces(out wsItemIds, monitor);
                    return outOfSync;
                },
                    new object(),
                    delegate(object input, bool returnValue, bool isCanceled, Exception exp)
                    {
                        // The completion callback only traces failures. On an exception outOfSync
                        // keeps its initial false, so the banner gets hidden.
                        if (exp != null)
                        {
                            RTCTrace.Msg(TraceLevel.Warning, "Could not detect out of ync workspaces " + exp);
                        }
                    }
                );
            return outOfSync;
        }

        /// <summary>
        /// Picks an explanation for an empty view. With no sandbox, it shows the no-sandbox hint.
        /// Without an initial page it stops there. With no top-level folder in the sandbox, or a
        /// folder that is not shared, it shows the not-shared hint. If the sharing repository is
        /// logged out, it shows the not-logged-in hint with its URI.
        /// </summary>
        public override void InformUserNoItemsToShowForSandbox(string sandbox)
        {
            this.ShowInitialPage();

            if (string.IsNullOrEmpty(sandbox))
            {
                this.TextBlock_CaptionMessage.Text = PendingChangesBandResources.PendingChangesBandHintNoSandbox;
            }
            else
            {
                if (this.InitialPage == null)
                {
                    return;
                }

                string sharedFolder = SandboxUtil.GetATopLevelFolderInTheSandbox(sandbox);

                if (string.IsNullOrEmpty(sharedFolder))
                {
                    this.TextBlock_CaptionMessage.Text = PendingChangesBandResources.PendingChangesBandHintNotShared;
                    this.InitialPage.SetSandbox(sandbox);
                }
                else
                {
                    IProgressViewer pv = ClientUIEnvironment.CurrentClientUIProvider.GetStatusViewer(this.Dispatcher, PendingChangesBandResources.FetchingRepositories);
                    ResourcePropertiesDTO propertyDTO = null;
                    OperationRunner<object, object> runner = new OperationRunner<object, object>(pv);
                    runner.IsBlocking = true;
                    // Blocks while the resource properties are fetched; propertyDTO stays null if
                    // the fetch yields nothing.
                    runner.Run(
                      delegate(object obj, IProgressMonitor monitor)
                      {
                          propertyDTO = FilesystemClient.DefaultInstance.GetResourceProperties(sandbox, sharedFolder, monitor);
                          return null;
                      }, null, null);

                    // Closes the status viewer once the blocking run has returned.
                    pv.Finish(false);

                    if (propertyDTO != null && propertyDTO.Shared && propertyDTO.Share != null)
                    {
                        // If the repository is not found or is already logged in, the caption is
                        // left unchanged.
                        ITeamRepository repo = TeamPlatform.GetTeamRepositoryClient().GetTeamRepositoryById(propertyDTO.Share.RepositoryId);
                        if (repo != null && repo.State != TeamRepositoryState.TeamRepositoryLoggedIn)
                        {
                            this.TextBlock_CaptionMessage.Text = String.Format(PendingChangesBandResources.PendingChangesBandHintNotLoggedIn, repo.ConnectionInfo.RepositoryURI);
                            this.InitialPage.SetRepository(repo.ConnectionInfo.RepositoryURI);
                        }
                    }
                    else
                    {
                        this.TextBlock_CaptionMessage.Text = PendingChangesBandResources.PendingChangesBandHintNotShared;
                        this.InitialPage.SetSandbox(sandbox);
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the banner on every call. Clearing the inlines first keeps repeated calls from
        /// stacking text, and the hyperlink wraps the second run and opens OnLocalClick.
        /// </summary>
        public override void ShowInformationMessage()
        {
            // Add warning message
            this.TextBlock_InformationMessage.Inlines.Clear();
            this.InformationMessage.Visibility = Visibility.Visible;
            Run localInfo1 = new Run(PendingChangesBandResources.ReloadOutOfSyncInfo1 + " ");

            Run localInfo2 = new Run(PendingChangesBandResources.ReloadOutOfSyncInfo2);
            //Adding Hyperlink
            HyperlinkWin7 localLink = new HyperlinkWin7(localInfo2);
            localLink.Click += new RoutedEventHandler(OnLocalClick);
            TextBlock_InformationMessage.Inlines.Add(localInfo1);
            TextBlock_InformationMessage.Inlines.Add(localLink);
        }

        /// <summary>
        /// Clearing the inlines also drops the hyperlink along with its click handler.
        /// </summary>
        internal void HideInformationMessage()
        {
            this.InformationMessage.Visibility = Visibility.Collapsed;
            TextBlock_InformationMessage.Inlines.Clear();
        }

        /// <summary>
        /// Opens one load wizard per WkspRepoSet entry, so an empty set opens none. Each entry's
        /// Value is resolved to a team repository and its Key is passed with it. The set stays
        /// locked, against other code locking it, until every wizard has been shown.
        /// </summary>
        private void OnLocalClick(object sender, RoutedEventArgs e)
        {
            lock (this.WkspRepoSet)
            {
                foreach(var entry in WkspRepoSet)
                {
                    LoadWizardData loadData = new LoadWizardData(null, TeamRepositoryClient.DefaultInstance.GetTeamRepository(entry.Value), entry.Key , null, LoadWizardData.LoadRepoOption.LOAD_WITH_OPTION_ONLY);
                    loadData.Show();
                }
            }
        }

        /// <summary>
        /// Get selected items
        /// </summary>
        public override List<PCTreeItem> GetSelectedItems()
        {
            // Keeps only PCTreeItem entries from the tree's selection. The result is a new list,
            // empty rather than null when nothing is selected.
            List<PCTreeItem> pcTreeItems = new List<PCTreeItem>();

            List<object> items = this.TreeView_PendingChanges.GetSelectedItems();
            foreach (object obj in items)
            {
                PCTreeItem pcTreeitem = obj as PCTreeItem;
                if (pcTreeitem != null)
                {
                    pcTreeItems.Add(pcTreeitem);
                }
            }
            return pcTreeItems;
        }

        /// <summary>
        /// Gets all displayed items in the view - used by inline search filter
        /// </summary>
        public override List<PCTreeItem> GetVisibleNodes()
        {
            // Enumerates ViewDataContext directly, so it must be set before this is called; the
            // result is a new list.
            List<PCTreeItem> pcTreeItems = new List<PCTreeItem>();

            // Find all the visible items except root from the top level. Leave the children of those items.
            foreach (PCTreeItem item in this.ViewDataContext)
            {
                if(item.Type != PCTreeItemType.RootItem)
                {
                    pcTreeItems.Add(item);
                }
            }
            return pcTreeItems;
        }
        #endregion


        /// <summary>
        /// The view menu items and the filter button only forward to the matching base-class
        /// methods.
        /// </summary>
        private void FullViewSelected(object sender, RoutedEventArgs e)
        {
            base.FullViewSelected();
        }

        private void ShowOutgoingSelected(object sender, RoutedEventArgs e)
        {
            base.ShowOutgoingSelected();
        }

        private void ShowIncomingSelected(object sender, RoutedEventArgs e)
        {
            base.ShowIncomingSelected();
        }

        private void ShowSuspendedSelected(object sender, RoutedEventArgs e)
        {
            base.ShowSuspendedSelected();
        }

        private void OnFilter_Button(object sender, RoutedEventArgs e)
        {
            base.FilterPendingChanges();
        }


        #region INotifyPropertyChanged members
        /// <summary>
        /// Explicit interface implementation: handlers attached through INotifyPropertyChanged, as
        /// the XAML bindings on SearchInputText and FilterButtonImage are, land on the inherited
        /// PropertyChanged event.
        /// </summary>
        event PropertyChangedEventHandler INotifyPropertyChanged.PropertyChanged
        {
            add
            {
                base.PropertyChanged += value;
            }
            remove
            {
                base.PropertyChanged -= value;
            }
        }
        #endregion // INotifyPropertyChanged members


        #region events

        /// <summary>
        /// mouse right clicked event handler.
        /// Set the mouse right clicked node as selected.
        /// </summary>
        private void OnMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Selects the item under the pointer before the context menu opens, so
            // OnContextMenuOpening sees it as the selection. A click outside any item leaves the
            // selection unchanged.
            TreeViewItem tvi = CustomTreeView.FindParentTreeViewItem(e.OriginalSource as DependencyObject);
            if (tvi != null)
            {
                tvi.IsSelected = true;
                this.contextTreeViewItem = tvi;
            }
        }

        /// <summary>
        /// No menu is built when the selection is empty or is just a root item. Otherwise the
        /// selection's types and backing wrappers are collected and the manager's items are
        /// contributed. If nothing was contributed, ContextMenu is set to null so no empty menu
        /// appears.
        /// </summary>
        private void OnContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            FrameworkElement source = sender as FrameworkElement;
            if (source == null)
            {
                return;
            }

            List<object> selection = this.TreeView_PendingChanges.GetSelectedItems();
            if (selection.Count == 0)
            {
                return;
            }

            if (selection.Count == 1)
            {
                PCTreeItem pcItem = selection[0] as PCTreeItem;
                if (pcItem != null && pcItem.Type == PCTreeItemType.RootItem)
                {
                    return;
                }
            }

            ContextMenu contextMenu = source.ContextMenu;
            if (contextMenu == null)
            {
                contextMenu = new ContextMenu();
                source.ContextMenu = contextMenu;
            }


            // Create a new list of objects corresponding to the backing objects of
            // the PCTreeItems that are actually selected.
            List<object> itemSelection = new List<object>(selection.Count);
            // A set, so selecting two added files and a change set gives just two types to the
            // manager.
            HashSet<PCTreeItemType> itemTypeSet = new HashSet<PCTreeItemType>();
            foreach (Object obj in selection)
            {
                PCTreeItem pcTreeItem = obj as PCTreeItem;
                if (pcTreeItem != null)
                {
                    itemTypeSet.Add(pcTreeItem.Type);
                    // Items without a wrapper still add their type, but no backing object reaches
                    // the menu selection.
                    if (pcTreeItem.Wrapper != null)
                    {
                        itemSelection.Add(pcTreeItem.Wrapper);
                    }
                }
            }

            List<ContributedMenuItem> menuItems = menuItemManager.GetMenuItems(itemTypeSet);

            ContributedMenuItem[] menuItemsArray = null;
            if (menuItems != null)
            {
                menuItemsArray = menuItems.ToArray();
            }
            ContextMenuHelper.ContributeItemsToContextMenu(Selection.Create(this, itemSelection), menuItemsArray, contextMenu);
            if (contextMenu.Items == null || contextMenu.Items.Count == 0)
            {
                source.ContextMenu = null;
            }
        }

        /// <summary>
        /// F2 starts in-place editing, but only for added, renamed or deleted items. Other keys and
        /// other item types pass through unhandled.
        /// </summary>
        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.F2)
            {
                return;
            }

            PCTreeItem selectedItem = this.TreeView_PendingChanges.SelectedItem as PCTreeItem;
            if (selectedItem == null)
            {
                return;
            }

            if (selectedItem.Type != PCTreeItemType.AddedItem &&
                selectedItem.Type != PCTreeItemType.RenamedItem &&
                selectedItem.Type != PCTreeItemType.DeletedItem)
            {
                return;
            }

            // The tree item is found from the key event's original source, which is the focused
            // element; marking the event handled stops further F2 processing.
            TreeViewItem tvi = CustomTreeView.FindParentTreeViewItem(e.OriginalSource as DependencyObject);
            this.EditNode(tvi);
            e.Handled = true;
        }

        private void OnMouseDoubleClick_OpenEditor(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Does nothing until SetHelpProvider has supplied a provider.
        /// </summary>
        private void HelpButton_Click(object sender, RoutedEventArgs e)
        {
            if (this.HelpProvider != null)
            {
                this.HelpProvider.NavigateToHelp();
            }
        }
        #endregion
    }
}
