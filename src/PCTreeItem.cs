/*
 * One node of the pending changes tree (WPF-free): a workspace, a change set, the unresolved folder
 * or a file, with the view state that the tree binds to. The static helpers choose the items that
 * the view filter, the inline search and the same-occurrence marking work on.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using com.ibm.team.filesystem.rest.client.resource;
using com.ibm.team.filesystem.ui.resources;

namespace com.ibm.team.filesystem.ui
{
    public enum PCTreeItemType
    {
        RootItem,
        WorkspaceItem,
        OutgoingChangeSet,
        IncomingChangeSet,
        SuspendedChangeSet,
        UnresolvedFolder,
        AddedItem,
        ModifiedItem,
        DeletedItem,
        RenamedItem
    }

    public class PCTreeItem : INotifyPropertyChanged
    {
        private bool selected, expanded, visible = true, sameOccurrence;

        public PCTreeItem(PCTreeItemType type, string name, object wrapper, PCTreeItem parent)
        {
            Type = type;
            Name = name;
            Wrapper = wrapper;
            Parent = parent;
            if (parent != null)
            {
                parent.Children.Add(this);
            }
        }

        public PCTreeItemType Type { get; private set; }
        public string Name { get; private set; }
        /// <summary>The client object shown: a WorkspaceDTO, ChangeSetDTO or ChangeDTO.</summary>
        public object Wrapper { get; private set; }
        public PCTreeItem Parent { get; private set; }
        public List<PCTreeItem> Children { get; } = new List<PCTreeItem>();

        public bool Selected { get { return selected; } set { Set(ref selected, value); } }
        public bool Expanded { get { return expanded; } set { Set(ref expanded, value); } }
        public bool Visible { get { return visible; } set { Set(ref visible, value); } }
        /// <summary>Another item showing the same file is selected.</summary>
        public bool SameOccurrence { get { return sameOccurrence; } set { Set(ref sameOccurrence, value); } }

        public event PropertyChangedEventHandler PropertyChanged;

        private void Set(ref bool field, bool value, [CallerMemberName] string name = null)
        {
            if (field != value)
            {
                field = value;
                PropertyChangedEventHandler handler = PropertyChanged;
                if (handler != null)
                {
                    handler(this, new PropertyChangedEventArgs(name));
                }
            }
        }

        /// <summary>This item and all below it, in tree order.</summary>
        public IEnumerable<PCTreeItem> SelfAndDescendants()
        {
            return new[] { this }.Concat(Children.SelectMany(c => c.SelfAndDescendants()));
        }

        /// <summary>
        /// Sets Visible on every item: change sets only of the given kind (all when null), and, when
        /// hits are given, only the hits and their ancestors. Returns the visible roots.
        /// </summary>
        public static List<PCTreeItem> ApplyView(List<PCTreeItem> roots, PCTreeItemType? changeSetKind, ICollection<PCTreeItem> hits)
        {
            foreach (PCTreeItem item in roots.SelectMany(r => r.SelfAndDescendants()))
            {
                bool isChangeSet = item.Type == PCTreeItemType.OutgoingChangeSet || item.Type == PCTreeItemType.IncomingChangeSet || item.Type == PCTreeItemType.SuspendedChangeSet;
                item.Visible = (item.Parent == null || item.Parent.Visible)
                    && (!isChangeSet || changeSetKind == null || item.Type == changeSetKind)
                    && (hits == null || item.SelfAndDescendants().Any(hits.Contains));
            }
            return roots.Where(r => r.Visible).ToList();
        }

        /// <summary>
        /// The visible items among the nodes and their descendants whose name contains the text,
        /// ignoring case, in tree order; null for an empty text or the search box's prompt.
        /// </summary>
        public static List<PCTreeItem> Search(IEnumerable<PCTreeItem> nodes, string text)
        {
            if (String.IsNullOrEmpty(text) || text == PendingChangesConstants.SearchFiles_TextBox_InitialInput)
            {
                return null;
            }
            return nodes.SelectMany(n => n.SelfAndDescendants())
                .Where(i => i.Visible && i.Name.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0).ToList();
        }

        /// <summary>The other items showing the same file path as the item.</summary>
        public static List<PCTreeItem> SameOccurrences(IEnumerable<PCTreeItem> roots, PCTreeItem item)
        {
            ChangeDTO change = item == null ? null : item.Wrapper as ChangeDTO;
            return roots.SelectMany(r => r.SelfAndDescendants())
                .Where(i => change != null && i != item && i.Wrapper is ChangeDTO && ((ChangeDTO)i.Wrapper).Path == change.Path).ToList();
        }
    }
}
