/*
 * Stand-ins for the maker's WPF UI library: a tree view with multiple selection, the command
 * handler base, context menu contribution, a hyperlink, the status viewer and the help icon.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using com.ibm.team.foundation.ui.client;
using com.ibm.team.foundation.ui.handlers;
using com.ibm.team.foundation.ui.registry;

namespace com.ibm.team.foundation.ui
{
    /// <summary>A TreeView whose selection keeps earlier items while Ctrl is held.</summary>
    public class CustomTreeView : TreeView
    {
        private readonly List<object> selectedItems = new List<object>();

        public List<object> GetSelectedItems()
        {
            return new List<object>(selectedItems);
        }

        protected override void OnSelectedItemChanged(RoutedPropertyChangedEventArgs<object> e)
        {
            if ((Keyboard.Modifiers & ModifierKeys.Control) == 0)
            {
                selectedItems.Clear();
            }
            if (e.NewValue != null && !selectedItems.Contains(e.NewValue))
            {
                selectedItems.Add(e.NewValue);
            }
            base.OnSelectedItemChanged(e);
        }

        protected override void OnItemsSourceChanged(System.Collections.IEnumerable oldValue, System.Collections.IEnumerable newValue)
        {
            selectedItems.Clear();
            base.OnItemsSourceChanged(oldValue, newValue);
        }

        /// <summary>The TreeViewItem that holds the element, or null.</summary>
        public static TreeViewItem FindParentTreeViewItem(DependencyObject element)
        {
            while (element != null && !(element is TreeViewItem))
            {
                element = element is Visual ? VisualTreeHelper.GetParent(element) : LogicalTreeHelper.GetParent(element);
            }
            return element as TreeViewItem;
        }

        /// <summary>The container of the item at any depth, or null while it has none.</summary>
        public static TreeViewItem ContainerFromItem(CustomTreeView tree, object item)
        {
            return Find(tree, item);
        }

        private static TreeViewItem Find(ItemsControl parent, object item)
        {
            TreeViewItem container = parent.ItemContainerGenerator.ContainerFromItem(item) as TreeViewItem;
            foreach (object child in parent.Items)
            {
                TreeViewItem childContainer = parent.ItemContainerGenerator.ContainerFromItem(child) as TreeViewItem;
                container = container ?? (childContainer == null ? null : Find(childContainer, item));
            }
            return container;
        }
    }
}

namespace com.ibm.team.foundation.ui.wpf
{
    public class HyperlinkWin7 : Hyperlink
    {
        public HyperlinkWin7(Run run) : base(run)
        {
        }
    }
}

namespace com.ibm.team.foundation.ui.handlers
{
    /// <summary>Owns a routed command and the binding that runs Execute and CanExecute.</summary>
    public abstract class CommandHandler
    {
        public enum CommandSource
        {
            TOOLBAR
        }

        protected CommandHandler()
        {
            Command = new RoutedCommand(GetType().Name, GetType());
            Binding = new CommandBinding(Command,
                delegate(object sender, ExecutedRoutedEventArgs e) { Execute(e.Parameter); e.Handled = true; },
                delegate(object sender, CanExecuteRoutedEventArgs e) { e.CanExecute = CanExecute(e.Parameter); e.Handled = true; });
        }

        public RoutedCommand Command { get; private set; }
        public CommandBinding Binding { get; private set; }

        public abstract void Execute(object parameter);

        public virtual bool CanExecute(object parameter)
        {
            return true;
        }

        public void ExecuteCommandExplicitly(object source)
        {
            if (CanExecute(source))
            {
                Execute(source);
            }
        }
    }
}

namespace com.ibm.team.foundation.ui.registry
{
    public class ContributedMenuItem
    {
        public ContributedMenuItem(string label, CommandHandler handler)
        {
            Label = label;
            Handler = handler;
        }

        public string Label { get; private set; }
        public CommandHandler Handler { get; private set; }
    }
}

namespace com.ibm.team.foundation.ui.util
{
    /// <summary>The objects a menu item acts on, and the control they come from.</summary>
    public class Selection
    {
        public object Source { get; private set; }
        public List<object> Items { get; private set; }

        public static Selection Create(object source, List<object> items)
        {
            return new Selection { Source = source, Items = items };
        }
    }

    public static class ContextMenuHelper
    {
        /// <summary>Replaces the menu's items by the contributed ones, each run on the selection.</summary>
        public static void ContributeItemsToContextMenu(Selection selection, ContributedMenuItem[] items, ContextMenu menu)
        {
            menu.Items.Clear();
            foreach (ContributedMenuItem item in items ?? new ContributedMenuItem[0])
            {
                MenuItem menuItem = new MenuItem { Header = item.Label };
                CommandHandler handler = item.Handler;
                menuItem.Click += delegate { handler.ExecuteCommandExplicitly(selection); };
                menu.Items.Add(menuItem);
            }
        }
    }

    public static class ProductHelpUtil
    {
        public static ImageSource HelpIcon
        {
            get { return new BitmapImage(new Uri("pack://application:,,,/UiUtils;component/help.png")); }
        }

        public static object HelpToolTip
        {
            get { return "Help"; }
        }
    }
}

namespace com.ibm.team.foundation.ui.client
{
    public class ClientUIEnvironment
    {
        public static ClientUIEnvironment CurrentClientUIProvider { get; } = new ClientUIEnvironment();

        /// <summary>A viewer that traces the operation's start and end.</summary>
        public IProgressViewer GetStatusViewer(Dispatcher dispatcher, string message)
        {
            return new StatusViewer(message);
        }

        private class StatusViewer : IProgressViewer
        {
            private readonly string message;

            public StatusViewer(string message)
            {
                this.message = message;
                Trace.WriteLine(message);
            }

            public void Finish(bool isCanceled)
            {
                Trace.WriteLine(message + (isCanceled ? " canceled" : " done"));
            }
        }
    }
}
