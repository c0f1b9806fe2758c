/*
 * Marks the other items that show the file selected in the tree.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Threading;
using com.ibm.team.foundation.ui;

namespace com.ibm.team.filesystem.ui
{
    public class SyncViewSameOccurrences
    {
        private readonly CustomTreeView tree;
        private readonly Dispatcher dispatcher;
        /// <summary>
        /// This is the list refreshes refill in place, so marking always works on the current tree.
        /// </summary>
        private readonly List<PCTreeItem> roots;
        /// <summary>
        /// The items marked now, kept so the next selection can unmark them.
        /// </summary>
        private List<PCTreeItem> marked = new List<PCTreeItem>();

        public SyncViewSameOccurrences(CustomTreeView tree, Dispatcher dispatcher, List<PCTreeItem> roots)
        {
            this.tree = tree;
            this.dispatcher = dispatcher;
            this.roots = roots;
        }

        public void Start()
        {
            // Stop first so the handler is hooked at most once. Removing a handler that is not
            // hooked does nothing.
            Stop();
            tree.SelectedItemChanged += OnSelectedItemChanged;
        }

        public void Stop()
        {
            tree.SelectedItemChanged -= OnSelectedItemChanged;
        }

        private void OnSelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // The work is deferred to Background priority. Each selection change queues its own
            // pass, and the last pass decides the marks.
            dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(delegate
            {
                marked.ForEach(item => item.SameOccurrence = false);
                // A null selection or one that is not a file gives an empty list, so the old marks
                // are only cleared.
                marked = PCTreeItem.SameOccurrences(roots, tree.SelectedItem as PCTreeItem);
                marked.ForEach(item => item.SameOccurrence = true);
            }));
        }
    }
}
