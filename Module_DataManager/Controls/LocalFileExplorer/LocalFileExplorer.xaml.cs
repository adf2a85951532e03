/*
 * Shows a local folder tree bound to a TreeViewModel and keeps its own multi-selection list on top
 * of it. Folder paths are wrapped in DirectoryInfo, added to the tree model, and the control's
 * DataContext is rebound to show them. Clicks on a tree row update _selectedObjects with plain,
 * Ctrl-toggle or Shift-range rules, set IsSelected on each view model, and scroll the item into
 * view by walking its Parent chain down through the tree's item containers. Enter in the search
 * box clears the selection and runs the model's search command, and Delete calls
 * DeleteSelectedLocalFilesAndFolders on the hosting WindowMain.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Module_DataManager.Controls.LocalFileExplorer.ViewModel;
using System.Linq;
using Module_DataManager.Properties;
using CommonLib.HelperCode;
using System.IO;

namespace Module_DataManager.Controls.LocalFileExplorer
{
    /// <summary>
    /// Interaction logic for LocalFileExplorer.xaml
    /// </summary>
    public partial class LocalFileExplorer : UserControl
    {

        /// <summary>
        /// Cached host window, filled lazily by ParentWindow.
        /// </summary>
        private WindowMain _parentWindow;
        public TreeViewModel FileTreeViewModel
        {
            get { return _treeViewModel; }
        }

        /// <summary>
        /// The model bound as DataContext; SetRootFolder replaces this instance while AddRootFolder
        /// extends it, and FileTreeViewModel returns whichever is current.
        /// </summary>
        private TreeViewModel _treeViewModel = new TreeViewModel();
        /// <summary>
        /// Selected items in the order they were added; the last entry is the anchor for
        /// Shift-range selection, and every entry has IsSelected true, so clearing must reset the
        /// flag before emptying the list.
        /// </summary>
        private List<ObjectViewModel> _selectedObjects = new List<ObjectViewModel>();

        public LocalFileExplorer()
        {
            InitializeComponent();
        }



        private WindowMain ParentWindow
        {
            get
            {
                // The lookup walks up from this control and is retried on every access while it
                // still yields null, for example before the control is hosted.
                if (_parentWindow == null)
                {
                    _parentWindow =
                      UIHelper.TryFindParent<WindowMain>(this);
                }
                return _parentWindow;
            }
        }

        //Like setting the rootfolder is like setting a new tree structure entirely
        public void SetRootFolder(string rootFolder)
        {
            //If there is current data when you set root folder you need to first remove the dataContext
            if (this.DataContext != null)
            {
                this.DataContext = null;
            }
            // A fresh model drops all earlier roots, so after rebinding only this folder is shown.
            var directoryInfo = new DirectoryInfo(rootFolder);
            _treeViewModel = new TreeViewModel();
            _treeViewModel.AddDocument(directoryInfo);
            RefreshDataBinding();
        }


        //Add a root folder
        public void AddRootFolder(string rootFolder)
        {
            if (this.DataContext != null)
            {
                this.DataContext = null;
            }
            var directoryInfo = new DirectoryInfo(rootFolder);
            // Adds to the existing model, so roots added earlier stay visible.
            _treeViewModel.AddDocument(directoryInfo);
            RefreshDataBinding();
        }


        public void RefreshDataBinding()
        {
            //Executing this twice removes any ghosting underlying data objects
            DataContext = null;
            // Assigning the same instance again would raise no property change, so the null
            // assignment first forces WPF to rebuild every binding from the model.
            DataContext = _treeViewModel;
        }

   


        private void searchTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Old selections are reset first so the search result is not mixed with stale
                // highlighted items.
                _selectedObjects.ForEach(o => o.IsSelected = false);
                _selectedObjects.Clear();
                _treeViewModel.SearchCommand.Execute(null);
               
            }
        }


        private void localFileExplorer_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (localFileExplorer.SelectedItem != null)
            {
                // A selected item that is not an ObjectViewModel becomes null here, which
                // BringIntoView ignores.
                var objectViewModel = localFileExplorer.SelectedItem as ObjectViewModel;
                BringIntoView(objectViewModel);
            }
        }

        private void TreeViewStackPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The sender is the StackPanel in the item template, and the owning TreeViewItem's
            // DataContext is the row's view model.
            var treeItem = (sender as StackPanel).TryFindParent<TreeViewItem>();
            var objectViewModel = treeItem.DataContext as ObjectViewModel;

            // Ctrl toggles one item; adding puts it at the end of the list, making it the new
            // Shift anchor.
            if (IsCtrlPressed)
            {
                if (_selectedObjects.Contains(objectViewModel))
                {
                    _selectedObjects.Remove(objectViewModel);
                    objectViewModel.IsSelected = false;
                    return;
                }
                _selectedObjects.Add(objectViewModel);
                objectViewModel.IsSelected = true;
                BringIntoView(objectViewModel);
                return;
            }


          
            // Shift range selection applies only to items wrapping a FileInfo; folders fall
            // through to a plain click.
            if (IsShiftPressed && objectViewModel.Object.GetType().ToString() == "System.IO.FileInfo")
            {
                var siblingObjects = GetSiblingObjects(objectViewModel);
                // The anchor must be a sibling of the clicked file and differ from it; e.g. with
                // siblings a,b,c,d,e, anchor b and a click on e, indexes 1 and 4 select b through
                // e, while anchor d and a click on a swap to 0..3.
                if (_selectedObjects.Count > 0 && siblingObjects.Contains(_selectedObjects[_selectedObjects.Count - 1]) && objectViewModel != _selectedObjects[_selectedObjects.Count - 1])
                {
                    var lastIndex = siblingObjects.IndexOf(_selectedObjects[_selectedObjects.Count - 1]);
                    int currentIndex = siblingObjects.IndexOf(objectViewModel);
                    if (lastIndex > currentIndex)
                    {
                        var temp = lastIndex;
                        lastIndex = currentIndex;
                        currentIndex = temp;
                    }

                    // The range is inclusive; items already in the list are not added again, and
                    // new ones are appended in index order, so the last one appended becomes the
                    // next anchor.
                    for (int i = lastIndex; i < currentIndex + 1; i++)
                    {
                        siblingObjects[i].IsSelected = true;
                        if (!_selectedObjects.Contains(siblingObjects[i]))
                            _selectedObjects.Add(siblingObjects[i]);
                    }

                    return;
                }


                // Without a usable anchor, Shift acts like the Ctrl toggle.
                if (_selectedObjects.Contains(objectViewModel))
                {
                    _selectedObjects.Remove(objectViewModel);
                    objectViewModel.IsSelected = false;
                    return;
                }
                _selectedObjects.Add(objectViewModel);
                objectViewModel.IsSelected = true;
                BringIntoView(objectViewModel);
                return;
            }

            // A plain click replaces the whole selection with the clicked item.
            _selectedObjects.ForEach(o => o.IsSelected = false);
            _selectedObjects.Clear();

            objectViewModel.IsSelected = true;
            _selectedObjects.Add(objectViewModel);
            BringIntoView(objectViewModel);
        }


        /// <summary>
        /// Read from the live keyboard state at click time, since mouse event args carry no
        /// modifier keys; either Ctrl key counts.
        /// </summary>
        private bool IsCtrlPressed
        {
            get
            {
                return Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl);
            }
        }

        private bool IsShiftPressed
        {
            get
            {
                return Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift);
            }
        }

        /// <summary>
        /// The handlers use the backing field, so a list assigned here is the one they change
        /// afterwards.
        /// </summary>
        public List<ObjectViewModel> SelectedObjects
        {
            get
            {
                return _selectedObjects;
            }
            set
            {
                _selectedObjects = value;
            }
        }

        public void ClearAllSelected()
        {
            if (SelectedObjects.Count > 0)
            {
                foreach (var objectViewModel in SelectedObjects)
                {
                    objectViewModel.IsSelected = false;
                }
                SelectedObjects.Clear();
            }
        }

        /// <summary>
        /// Copies the parent's Children into a list so IndexOf can give range positions; the
        /// clicked item must have a Parent.
        /// </summary>
        private List<ObjectViewModel> GetSiblingObjects(ObjectViewModel objectViewModel)
        {
            var list = new List<ObjectViewModel>();
            foreach (var child in objectViewModel.Parent.Children)
            {
                list.Add(child);
            }
            return list;
        }


        /// <summary>
        /// The stack ends with the root on top: for file f in folder b under root a, it pops a, b,
        /// f, and each container is looked up in the one above it. The method returns quietly when
        /// a container is missing.
        /// </summary>
        private void BringIntoView(ObjectViewModel objectViewModel)
        {
            if (objectViewModel == null)
                return;

            var stack = new Stack<object>();
            var current = objectViewModel.Parent;
            stack.Push(objectViewModel);
            while (current != null)
            {
                stack.Push(current);
                current = current.Parent;
            }


            if (stack.Count == 0)
                return;


            // Only the top-level item's container comes from the TreeView's own generator; nested
            // containers come from their parent TreeViewItem.
            var elem = localFileExplorer.ItemContainerGenerator.ContainerFromItem(stack.Pop());
            var treeViewItem = (TreeViewItem)elem;

            while (stack.Count > 0)
            {
                if (treeViewItem == null)
                    return;
                //If the item is collapsed this is null
                elem = treeViewItem.ItemContainerGenerator.ContainerFromItem(stack.Pop());
                treeViewItem = (TreeViewItem)elem;
            }

            //If you collapse an item and this is null
            if (treeViewItem == null)
                return;


            treeViewItem.BringIntoView();

        }

        private void UserControl_KeyDown(object sender, KeyEventArgs e)
        {
            // Deleting the files is left to the host window, which this control reaches through
            // ParentWindow.
            if (e.Key == Key.Delete)
            {
                ParentWindow.DeleteSelectedLocalFilesAndFolders();
            }
        }
    }
}
