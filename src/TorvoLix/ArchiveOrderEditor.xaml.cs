/*
 * A WPF dialog for reordering and editing four lists: the plugin load order and three
 * comma-separated resource archive settings. The constructor calls Generate once per list, which
 * wraps the strings in Item objects inside an ObservableCollection and binds it to its ListBox.
 * Every add, remove, edit, enable, disable and drag-drop acts on _thisList, which the tab
 * selection handler points at the visible tab's collection. Save and Cancel both close the dialog
 * with a true DialogResult, so SaveChanges is the flag that tells them apart. The edited values
 * can then be read back through each Command's CurrentValues or CurrentValue.
 */
using System;
using Microsoft.Win32;
using System.Collections.Generic;
using System.Collections;
using System.Xml.Linq;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Runtime.CompilerServices;
using System.Collections.ObjectModel;
using TorvoLix;

namespace TorvoLix
{
    /// <summary>
    /// Interaction logic for ArchiveOrderEditor.xaml
    /// </summary>
    public partial class ArchiveOrderEditor : Window
    {
        /// <summary>
        /// Holds one entry per list in the order Generate was called, so index 0 is always the
        /// Plugins list.
        /// </summary>
        public List<Command> Commands = new List<Command>();
        /// <summary>
        /// Binds one list's name and ListBox to its items; isLoadOrder is true only for the Plugins
        /// list.
        /// </summary>
        public class Command
        {
            public Boolean isLoadOrder = false;

            /// <summary>
            /// Joins the item names with ", ", e.g. items "a" and "b" give "a, b"; disabled plugins
            /// keep their leading "#".
            /// </summary>
            public string CurrentValue
            {
                get
                {
                    return string.Join(", ", CurrentValues);
                }
            }

            public List<string> CurrentValues
            {
                get
                {
                    return ienumToList(ItemList);
                }
            }

            /// <summary>
            /// An ObservableCollection, so each Insert, Remove and Add on it refreshes the bound
            /// ListBox.
            /// </summary>
            public IList<Item> ItemList = new ObservableCollection<Item>();

            public ListBox ListBox;
            public string Name;
        }

        /// <summary>
        /// Has no change notification of its own, which is why edit replaces an Item in the
        /// collection rather than renaming it in place.
        /// </summary>
        public class Item
        {
            public Item(string name, Boolean enable = false)
            {
                this.Name = name;
                isEnabled = enable;
            }

            public string Name { get; set; }
            public Boolean isEnabled { get; set; }
        }

        private WindowResizer windowResizer;

        /// <summary>
        /// Styles each ListBoxItem for drag-and-drop: mouse-down records the start point,
        /// mouse-move on the box starts the drag and a drop on an item moves it.
        /// </summary>
        private void Generate(string name, string[] value, ListBox box, Boolean plugins)
        {
            box.DisplayMemberPath = "Name";
            box.PreviewMouseMove += ListBox_PreviewMouseMove;
            Style itemContainerStyle = new Style(typeof(ListBoxItem));
            itemContainerStyle.Setters.Add(new Setter(AllowDropProperty, true));
            itemContainerStyle.Setters.Add(new EventSetter(PreviewMouseLeftButtonDownEvent, new MouseButtonEventHandler(ListBoxItem_PreviewMouseLeftButtonDown)));
            itemContainerStyle.Setters.Add(new EventSetter(DropEvent, new DragEventHandler(ListBoxItem_Drop)));
            box.ItemContainerStyle = itemContainerStyle;
            Command c = new Command { Name = name, ListBox = box, isLoadOrder = plugins };
            foreach (var item in value)
                c.ItemList.Add(new Item(item.Trim(), plugins && !item.StartsWith("#")));
            c.ListBox.ItemsSource = c.ItemList;
            Commands.Add(c);
        }

        /// <summary>
        /// Keeps only names in list order and drops the isEnabled flag.
        /// </summary>
        public static List<string> ienumToList(IList<Item> Items)
        {
            var x = new List<string>();
            foreach (var item in Items)
            {
                x.Add(item.Name);
            }
            return x;
        }

        public Boolean SaveChanges = false;
        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();

        }

        private void Minimize_Click(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        /// <summary>
        /// The walk starts at the child's parent, so the child itself is never returned; null means
        /// no ancestor of type T exists.
        /// </summary>
        private T FindVisualParent<T>(DependencyObject child) where T : DependencyObject
        {
            var parentObject = VisualTreeHelper.GetParent(child);
            if (parentObject == null) return null;
            var parent = parentObject as T;

            if (parent != null) return parent;
            else return FindVisualParent<T>(parentObject);
        }

        public ArchiveOrderEditor(string[] loadOrder, string sResourceIndexFileList, string sResourceArchive2List, string sResourceArchiveList2)
        {
            InitializeComponent();

            windowResizer = new WindowResizer(this);
            Generate("Plugins", loadOrder, lbox_LoadOrder, true);
            // Splitting an empty string yields one empty element, so an empty setting gives a list
            // with one blank item.
            Generate("sResourceIndexFileList", sResourceIndexFileList.Split(','), lbox_sResourceIndexFileList, false);
            Generate("sResourceArchive2List", sResourceArchive2List.Split(','), lbox_sResourceArchive2List, false);
            Generate("SResourceArchiveList2", sResourceArchiveList2.Split(','), lbox_sResourceArchiveList2, false);
            // The Plugins list is the first one generated, so it is the editing target until
            // another tab is selected.
            _thisList = Commands[0].ItemList;
        }

        Point _dragStartPoint;
        IList<Item> _thisList;

        /// <summary>
        /// Starts a drag only while the left button is down and the pointer has moved beyond the
        /// system drag distance from where the item was pressed, so ordinary clicks still select
        /// items.
        /// </summary>
        private void ListBox_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            var currentPoint = e.GetPosition(null);
            var diff = _dragStartPoint - currentPoint;
            if (e.LeftButton == MouseButtonState.Pressed
                && (Math.Abs(diff.X) > SystemParameters.MinimumHorizontalDragDistance
                 || Math.Abs(diff.Y) > SystemParameters.MinimumVerticalDragDistance))
            {
                var lbi = FindVisualParent<ListBoxItem>(((DependencyObject)e.OriginalSource));
                if (lbi != null)
                {
                    // The dragged data is the Item itself, which ListBoxItem_Drop reads back with
                    // GetData(typeof(Item)).
                    DragDrop.DoDragDrop(lbi, lbi.DataContext, DragDropEffects.Move);
                }
            }
        }

        private void ListBoxItem_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _dragStartPoint = e.GetPosition(null);
        }

        private void ListBoxItem_Drop(object sender, DragEventArgs e)
        {
            if (sender is ListBoxItem targetItem)
            {
                var dropParent = FindParent<System.Windows.Controls.ListBox>(targetItem);

                var source = e.Data.GetData(typeof(Item)) as Item;
                var target = targetItem.DataContext as Item;

                // Both indexes come from the ListBox the drop landed on, while Move applies them
                // to _thisList.
                var sourceIndex = dropParent.Items.IndexOf(source);
                var targetIndex = dropParent.Items.IndexOf(target);
                // An item from another list, or data from outside, is not in this list.
                if (sourceIndex == -1) return;


                Move(source, sourceIndex, targetIndex);

            }
        }

        private static T FindParent<T>(DependencyObject dependencyObject) where T : DependencyObject
        {
            var parent = VisualTreeHelper.GetParent(dependencyObject);
            if (parent == null) return null;

            var parentT = parent as T;
            return parentT ?? FindParent<T>(parent);
        }

        /// <summary>
        /// Insert-then-remove moves the item. From [A,B,C,D], dragging A (0) onto C (2) inserts at
        /// 3, giving [A,B,C,A,D], then removes index 0, giving [B,C,A,D], so a downward move lands
        /// after the target.
        /// </summary>
        private void Move(Item source, int sourceIndex, int targetIndex)
        {
            if (sourceIndex < targetIndex)
            {
                _thisList.Insert(targetIndex + 1, source);
                _thisList.RemoveAt(sourceIndex);
            }
            else
            {
                // Inserting at targetIndex shifts the original copy one place down, so it is
                // removed from sourceIndex + 1. Dragging D (3) onto B (1) gives [A,D,B,C,D], then
                // [A,D,B,C], so an upward move lands before the target. With equal indexes the
                // list ends unchanged.
                var removeIndex = sourceIndex + 1;
                if (_thisList.Count + 1 > removeIndex)
                {
                    _thisList.Insert(targetIndex, source);
                    _thisList.RemoveAt(removeIndex);
                }
            }
        }

        /// <summary>
        /// SaveChanges stays false here, which is what separates cancelling from saving when both
        /// close with a true DialogResult.
        /// </summary>
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            SaveChanges = true;
            DialogResult = true;
        }

        /// <summary>
        /// Each of the four boxes was registered by Generate, so Find always finds a match once a
        /// known tab is selected.
        /// </summary>
        private void tabItems_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ListBox thisBox = null;
            if (LoadOrder.IsSelected) thisBox = lbox_LoadOrder;
            else if (sResourceArchive2ListTab.IsSelected) thisBox = lbox_sResourceArchive2List;
            else if (sResourceArchiveList2Tab.IsSelected) thisBox = lbox_sResourceArchiveList2;
            else if (sResourceIndexFileListTab.IsSelected) thisBox = lbox_sResourceIndexFileList;
            if (thisBox == null) return;
            _thisList = Commands.Find(x => x.ListBox == thisBox).ItemList;
        }

        private void Add_Click(object sender, RoutedEventArgs e)
        {
            var input = GetInput("Edit Archive Order Below");
            if (input == null) return;
            // New items are always added at the end of the list and start disabled.
            _thisList.Add(new Item(input));
        }

        private void Remove_Click(object sender, RoutedEventArgs e)
        {
            Item selectedItem = getSelectedItem();
            if (selectedItem != null) _thisList.Remove(selectedItem);
        }

        /// <summary>
        /// A maximized window is put back to normal state first, then DragMove moves it while the
        /// left button is held.
        /// </summary>
        private void Dragger_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (WindowState == WindowState.Maximized) WindowState = WindowState.Normal;
            DragMove();
        }

        private void DisplayResizeCursor(object sender, MouseEventArgs e)
        {
            ((Rectangle)sender).Opacity = 100;
            windowResizer.displayResizeCursor(sender);
        }

        private void ResetCursor(object sender, MouseEventArgs e)
        {
            ((Rectangle)sender).Opacity = 0;
            windowResizer.resetCursor();
        }

        /// <summary>
        /// Returns null when no tab is matched or nothing is selected in the visible box; callers
        /// then do nothing.
        /// </summary>
        private Item getSelectedItem()
        {
            Item selectedItem = null;
            if (LoadOrder.IsSelected) { selectedItem = lbox_LoadOrder.SelectedItem as Item; }
            else if (sResourceArchive2ListTab.IsSelected) { selectedItem = lbox_sResourceArchive2List.SelectedItem as Item; }
            else if (sResourceArchiveList2Tab.IsSelected) { selectedItem = lbox_sResourceArchiveList2.SelectedItem as Item; }
            else if (sResourceIndexFileListTab.IsSelected) { selectedItem = lbox_sResourceIndexFileList.SelectedItem as Item; }
            return selectedItem;
        }

        private string GetInput(string question, string existingText = null, int? maxLength = null)
        {

            StringInput stringBox = new StringInput(question, existingText, maxLength)
            {
                Owner = this,
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            };
            stringBox.ShowDialog();
            // An empty or null result counts as cancelled, so callers never add or rename an item
            // to an empty name.
            return string.IsNullOrEmpty(stringBox.Output) ? null : stringBox.Output;
        }

        private void Edit_Click(object sender, RoutedEventArgs e)
        {
            Item selectedItem = getSelectedItem();
            if (selectedItem == null) return;
            var input = GetInput("Edit Archive Order Below", selectedItem.Name);
            // Re-entering the same name is ignored, which also keeps its enabled state.
            if (input == null || input == selectedItem.Name) return;
            edit(selectedItem, input);
        }

        /// <summary>
        /// Removes the item and inserts a new one at the same index, so the bound ListBox sees the
        /// change and the position is kept. Enabled defaults to false, so a plain rename from
        /// Edit_Click leaves a plugin disabled.
        /// </summary>
        private void edit(Item item, string newValue, Boolean enabled = false)
        {
            var index = _thisList.IndexOf(item);
            if (index == -1)
            {
                ShowMessage("Couldn't locate the item you were editing...", "Item not found");
                return;
            }
            _thisList.RemoveAt(index);
            _thisList.Insert(index, new Item(newValue, enabled));
        }

        private void Enable_Click(object sender, RoutedEventArgs e)
        {
            Item selectedItem = getSelectedItem();
            if (selectedItem == null) return;
            // Only names with a leading "#" can be enabled; removing that one character gives the
            // plain name, e.g. "#Mod.esp" becomes "Mod.esp" with isEnabled true.
            if (!selectedItem.Name.StartsWith("#")) return;
            edit(selectedItem, selectedItem.Name.Remove(0, 1), true);
        }

        private void Disable_Click(object sender, RoutedEventArgs e)
        {
            Item selectedItem = getSelectedItem();
            if (selectedItem == null) return;
            // Names that already start with "#" are left alone, so the prefix is never doubled.
            if (selectedItem.Name.StartsWith("#")) return;
            edit(selectedItem, "#" + selectedItem.Name, false);
        }
        private bool? ShowMessage(string message, string title, MessageBoxButton button = MessageBoxButton.OK)
        {
            try
            {
                // No owner is set before the window has loaded, and a centred position then has no
                // owner window to centre on.
                ShowMessage showMessageBox = new ShowMessage(message, title, button)
                {
                    Owner = (IsLoaded ? this : null),
                    WindowStartupLocation = WindowStartupLocation.CenterOwner
                };
                showMessageBox.ShowDialog();
                return showMessageBox.Result;
            }
            catch
            {
                switch (MessageBox.Show(message, title, button))
                {
                    case MessageBoxResult.OK:
                    // OK and Yes both map to true, No to false, and any other result such as
                    // Cancel to null.
                    case MessageBoxResult.Yes: return true;
                    case MessageBoxResult.No: return false;
                    default: return null;
                }
            }
        }
    }
}
