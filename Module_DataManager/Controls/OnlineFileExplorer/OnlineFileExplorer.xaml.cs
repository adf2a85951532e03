/*
 * A WPF user control that shows a tree of remote folders and files and loads each folder's
 * contents from the server only when the folder is first expanded. An expand, whether from the
 * tree or a caller, sends a search for that folder. The results replace its children, and any
 * child that has children of its own gets a placeholder node, so the next expand knows to fetch
 * again. Recursive expansion keeps a queue in FoldersToExpand and the single ItemExpanding field,
 * starts the next fetch only after the previous one has loaded, and raises ExpandCompleteEvent
 * when the queue runs dry. Mouse clicks keep a list of selected objects, Shift picks a range among
 * siblings, and the Delete key hands the selection to the parent window.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Controls;
using Module_DataManager.HelperCode;
using Module_DataManager.Controls.OnlineFileExplorer.ViewModel;
using CommonLib.HelperCode;
using System.IO;
using System.Windows;
using System.Windows.Input;
using Microsoft.Win32;
using System.Windows.Markup;

namespace Module_DataManager.Controls.OnlineFileExplorer
{
    public partial class OnlineFileExplorer : UserControl
    {
        /// <summary>
        /// Raised only from CheckForFoldersToExpand, which only the recursive path reaches, so a
        /// plain user expand never fires it.
        /// </summary>
        public delegate void ExpandCompleteEventHandler(object sender, EventArgs e);
        public event ExpandCompleteEventHandler ExpandCompleteEvent;
        /// <summary>
        /// Carries progress text such as "Checking &lt;folder&gt;" and "Adding &lt;child&gt;" to
        /// whoever listens.
        /// </summary>
        public delegate void RaiseMessageEventHandler(object sender, string message);
        public event RaiseMessageEventHandler RaiseMessageEvent;
        /// <summary>
        /// Used as a first-in first-out queue: CheckForFoldersToExpand always takes index 0, so
        /// sibling folders are expanded before folders queued later.
        /// </summary>
        List<OnlineObjectViewModel> FoldersToExpand = new List<OnlineObjectViewModel>();

        public OnlineFileExplorer()
        {
            InitializeComponent();

            // Expanded bubbles up from nested TreeViewItems, so this one handler sees expands at
            // any depth without wiring each item.
            this.AddHandler(TreeViewItem.ExpandedEvent, new RoutedEventHandler(ItemExpanded));
        }

        /// <summary>
        /// Filled lazily by ParentWindow.
        /// </summary>
        WindowMain _parentWindow = null;        
        OnlineTreeViewModel _treeViewModel = new OnlineTreeViewModel();

        void ItemExpanded(object sender, RoutedEventArgs e)
        {
            // OriginalSource is the item that actually expanded, while sender is this control; its
            // DataContext is cast straight to OnlineObjectViewModel.
            TreeViewItem item = e.OriginalSource as TreeViewItem;
            if (item != null)
            {
                ExpandOnlineFolder((OnlineObjectViewModel)item.DataContext, false);
            }
        }

        /// <summary>
        /// Non-folders are ignored. The fetched rows arrive later through LoadingFinishedEvent, and
        /// the recursively flag only decides which handler gets them.
        /// </summary>
        public void ExpandOnlineFolder(OnlineObjectViewModel onlineObjectViewModel, bool recursively)
        {
            if (onlineObjectViewModel.Type == OnlineObjectType.Folder)
            {
                // The load handlers fill whatever node this field holds at the time they run, not
                // the node passed in here.
                this.ItemExpanding = onlineObjectViewModel;

                //if the only child is a dummy node then we have not searched this object for children
                if(this.ItemExpanding.Children.Count == 1 && this.ItemExpanding.Children[0].Type == OnlineObjectType.DummyNode)
                {        
                    RaiseMessage("Checking " + onlineObjectViewModel.Name);

                    // The request goes to FolderSearcher.aspx under the parent window's
                    // FileServerUrl and carries its stored cookies, so the control has to sit
                    // inside a WindowMain.
                    OnlineFileInfo onlineFileInfo = new OnlineFileInfo(this.ParentWindow.StoredCookies,new Uri(this.ParentWindow.FileServerUrl + "/FolderSearcher.aspx"));

                    if (recursively)
                    {
                        onlineFileInfo.LoadingFinishedEvent += new OnlineFileInfo.LoadingFinishedEventHandler(onlineFileInfoRecursive_LoadingFinishedEvent);
                    }
                    else
                    {
                        onlineFileInfo.LoadingFinishedEvent += new OnlineFileInfo.LoadingFinishedEventHandler(onlineFileInfo_LoadingFinishedEvent);
                    }

                    onlineFileInfo.SearchOnlineFolder(onlineObjectViewModel.Id);                   
                }
                else
                {
                    //expanded before add to the list so we can check it for children
                    if (recursively)
                    {
                        foreach (OnlineObjectViewModel item in ItemExpanding.Children)
                        {
                            if (item.Type == OnlineObjectType.Folder)
                            {
                                this.FoldersToExpand.Add(item);
                            }
                        }

                        CheckForFoldersToExpand();
                    }
                }
            }
        }

        OnlineObjectViewModel ItemExpanding { get; set; }

        /// <summary>
        /// Clearing first removes the placeholder. Each row has to supply Name, ObjectType,
        /// ChildCount and, for files, FileId, Size and DateModified, or FolderId for folders.
        /// </summary>
        void onlineFileInfo_LoadingFinishedEvent(object sender, DataTable dataTable)
        {
            this.ItemExpanding.Children.Clear();

            foreach (DataRow row in dataTable.Rows)
            {
                OnlineObjectViewModel onlineObjectViewModel = new OnlineObjectViewModel(row["Name"].ToString());
                
                RaiseMessage("Adding " + onlineObjectViewModel.Name);
                
                // The match ignores case, so "Folder" and "FOLDER" both make a folder, while any
                // other value, including an empty one, is treated as a file.
                switch (row["ObjectType"].ToString().ToLowerInvariant())
                {
                    case "folder":
                        onlineObjectViewModel.Type = OnlineObjectType.Folder;
                        onlineObjectViewModel.Id = Convert.ToInt32(row["FolderId"]);
                        break;
                    default:
                        onlineObjectViewModel.Type = OnlineObjectType.File;
                        onlineObjectViewModel.Id = Convert.ToInt32(row["FileId"]);
                        onlineObjectViewModel.Size = Convert.ToInt32(row["Size"]);
                        // DateModified is read as a tick count for the DateTime(long) constructor,
                        // so 0 gives DateTime.MinValue.
                        onlineObjectViewModel.Modified = new DateTime(Convert.ToInt64(row["DateModified"]));
                        break;
                }
                
                // The placeholder makes the tree show an expander, and it is what
                // ExpandOnlineFolder tests to decide whether to fetch.
                if (Convert.ToInt32(row["ChildCount"]) > 0)
                {
                    OnlineObjectViewModel onlineObjectViewModelDummy = new OnlineObjectViewModel("Adding children...");
                    onlineObjectViewModelDummy.Type = OnlineObjectType.DummyNode;
                    onlineObjectViewModel.Children.Add(onlineObjectViewModelDummy);
                }
                
                // AddChild is used for real children, while the placeholder above goes straight
                // into Children.
                this.ItemExpanding.AddChild(onlineObjectViewModel);
            }

            // Re-enables the control and restores the arrow cursor once the children are in place.
            this.IsEnabled = true;
            this.Cursor = Cursors.Arrow;
        }

        /// <summary>
        /// The same row mapping as the plain handler, except that folders are also queued and
        /// loading continues through CheckForFoldersToExpand. This handler leaves IsEnabled and
        /// Cursor as they are.
        /// </summary>
        void onlineFileInfoRecursive_LoadingFinishedEvent(object sender, DataTable dataTable)
        {
            this.ItemExpanding.Children.Clear();

            foreach (DataRow row in dataTable.Rows)
            {
                OnlineObjectViewModel onlineObjectViewModel = new OnlineObjectViewModel(row["Name"].ToString());
                
                RaiseMessage("Adding " + onlineObjectViewModel.Name);
                
                switch (row["ObjectType"].ToString().ToLowerInvariant())
                {
                    case "folder":
                        onlineObjectViewModel.Type = OnlineObjectType.Folder;
                        onlineObjectViewModel.Id = Convert.ToInt32(row["FolderId"]);
                        // A folder is queued even when ChildCount is 0. It then has no
                        // placeholder, so ExpandOnlineFolder takes the already-loaded branch,
                        // finds no folder children and simply moves on to the next queued item.
                        FoldersToExpand.Add(onlineObjectViewModel);
                        break;
                    default:
                        onlineObjectViewModel.Type = OnlineObjectType.File;
                        onlineObjectViewModel.Id = Convert.ToInt32(row["FileId"]);
                        onlineObjectViewModel.Size = Convert.ToInt32(row["Size"]);
                        onlineObjectViewModel.Modified = new DateTime(Convert.ToInt64(row["DateModified"]));
                        break;
                }
                
                if (Convert.ToInt32(row["ChildCount"]) > 0)
                {
                    OnlineObjectViewModel onlineObjectViewModelDummy = new OnlineObjectViewModel("Adding children...");
                    onlineObjectViewModelDummy.Type = OnlineObjectType.DummyNode;
                    onlineObjectViewModel.Children.Add(onlineObjectViewModelDummy);
                }
                
                this.ItemExpanding.AddChild(onlineObjectViewModel);
            }

            CheckForFoldersToExpand();
        }

        /// <summary>
        /// Drives the recursion one folder at a time. For example, with A holding folder B and file
        /// C, expanding A queues [B], this pops B and fetches it, and B's handler queues B's
        /// subfolders and calls back here. Already-loaded folders recurse synchronously through
        /// ExpandOnlineFolder without waiting for a fetch.
        /// </summary>
        void CheckForFoldersToExpand()
        {
            if (FoldersToExpand.Count > 0)
            {
                OnlineObjectViewModel folderToExapnd = FoldersToExpand[0];
                FoldersToExpand.RemoveAt(0);
                ExpandOnlineFolder(folderToExapnd, true);
            }
            else
            {
                //this is the last recursive function so raise the event now to say we are complete expanding all
                if (this.ExpandCompleteEvent != null)
                {
                    // Reached only when the queue is empty, after the last fetched or
                    // already-loaded folder has been handled.
                    ExpandCompleteEvent(this, new EventArgs());
                }
            }
        }

        private void RaiseMessage(string message)
        {
            if (this.RaiseMessageEvent != null)
            {
                RaiseMessageEvent(this, message);
            }

        }

        /// <summary>
        /// Walks up the visual tree on first use and caches the result. A null result is not
        /// cached, so the search is repeated on the next access.
        /// </summary>
        private WindowMain ParentWindow
        {
            get
            {
                if (_parentWindow == null)
                {
                    _parentWindow = UIHelper.TryFindParent<WindowMain>(this);
                }
                return _parentWindow;
            }
        }

        public OnlineTreeViewModel TreeViewModel
        {
            get
            {
                return _treeViewModel;
            }
            set
            {
                _treeViewModel = value;
                // Clearing first makes WPF see a DataContext change even when the same instance is
                // assigned again, so the bindings refresh.
                if (this.DataContext != null)
                {
                    this.DataContext = null;
                }
                this.DataContext = this.TreeViewModel;
            }
        }

        List<OnlineObjectViewModel> _selectedObjects = new List<OnlineObjectViewModel>();

        /// <summary>
        /// Scrolls the newly selected item into view, provided its tree containers exist.
        /// </summary>
        private void onlineFileExplorer_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if(this.onlineFileExplorer.SelectedItem != null)
            {
                OnlineObjectViewModel selectedItem = this.onlineFileExplorer.SelectedItem as OnlineObjectViewModel;
                BringIntoView(selectedItem);
            }
        }

        private void searchTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if(e.Key == Key.Return)
            {
                // Clears this control's own selection highlights before the search runs, so stale
                // selections don't carry over to the new results.
                _selectedObjects.ForEach(o => o.IsSelected = false);
                _selectedObjects.Clear();
                this.TreeViewModel.SearchCommand.Execute(null);
            }
        }

        private void TreeViewStackPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The sender is the StackPanel in the item template, and its owning TreeViewItem
            // supplies the bound view model.
            TreeViewItem treeViewItem = UIHelper.TryFindParent<TreeViewItem>(sender as StackPanel);
            OnlineObjectViewModel onlineObjectViewModel = treeViewItem.DataContext as OnlineObjectViewModel;

            // Ctrl toggles the clicked object in and out of the selection without touching the
            // others.
            if (this.IsCtrlPressed)
            {
                if (this._selectedObjects.Contains(onlineObjectViewModel))
                {
                    this._selectedObjects.Remove(onlineObjectViewModel);
                    onlineObjectViewModel.IsSelected = false;
                }
                else
                {
                    this._selectedObjects.Add(onlineObjectViewModel);
                    onlineObjectViewModel.IsSelected = true;
                    BringIntoView(onlineObjectViewModel);
                }
            }
            else if (this.IsShiftPressed && onlineObjectViewModel.Type != OnlineObjectType.Folder)
            {
                List<OnlineObjectViewModel> siblings = GetSiblingObjects(onlineObjectViewModel);
                if (this._selectedObjects.Count > 0 && siblings.Contains(this._selectedObjects[this._selectedObjects.Count - 1]) && onlineObjectViewModel != this._selectedObjects[this._selectedObjects.Count - 1])
                {
                    int clicked = siblings.IndexOf(this._selectedObjects[this._selectedObjects.Count - 1]);
                    int current = siblings.IndexOf(onlineObjectViewModel);

                    // Swapped so the loop always runs from the lower index to the higher one. For
                    // example, anchor 5 and click 2 select indices 2, 3, 4 and 5.
                    if (clicked > current)
                    {
                        int temp = clicked;
                        clicked = current;
                        current = temp;
                    }
                    for (int count = clicked; count < current + 1; count++)
                    {
                        siblings[count].IsSelected = true;
                        // The Contains check prevents duplicates. It also moves the anchor: with
                        // anchor 5 already in the list, 2, 3 and 4 are appended, so the next Shift
                        // click anchors on 4.
                        if (!this._selectedObjects.Contains(siblings[count]))
                        {
                            this._selectedObjects.Add(siblings[count]);
                        }
                    }
                }
                else
                {
                    // Without a usable anchor, Shift behaves like Ctrl and toggles the one object.
                    if (this._selectedObjects.Contains(onlineObjectViewModel))
                    {
                        this._selectedObjects.Remove(onlineObjectViewModel);
                        onlineObjectViewModel.IsSelected = false;
                    }
                    else
                    {
                        this._selectedObjects.Add(onlineObjectViewModel);
                        onlineObjectViewModel.IsSelected = true;
                        BringIntoView(onlineObjectViewModel);
                    }
                }
            }
            else
            {
                // A plain click replaces the whole selection with the clicked object.
                this._selectedObjects.ForEach(o => o.IsSelected = false);
                this._selectedObjects.Clear();

                onlineObjectViewModel.IsSelected = true;
                this._selectedObjects.Add(onlineObjectViewModel);
                BringIntoView(onlineObjectViewModel);
            }

        }

        bool IsCtrlPressed
        {
            get
            {
                return Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl);
            }
        }

        bool IsShiftPressed
        {
            get
            {
                return Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift);
            }
        }

        /// <summary>
        /// Hands out the live list, so callers see and change the same list the click handlers use.
        /// The setter swaps the list without clearing IsSelected on the old entries.
        /// </summary>
        public List<OnlineObjectViewModel> SelectedObjects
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

        /// <summary>
        /// Unmarks each selected object before emptying the list, so the tree's highlights match
        /// the list.
        /// </summary>
        public void ClearAllSelected()
        {
            if(this.SelectedObjects.Count > 0)
            {
                foreach (OnlineObjectViewModel onlineObjectViewModel in this.SelectedObjects)
                {
                    onlineObjectViewModel.IsSelected = false;
                }
                this.SelectedObjects.Clear();
            }
        }

        /// <summary>
        /// Get a list of objects that share the parent of the given object
        /// </summary>
        /// <param name="onlineObjectViewModel"></param>
        /// <returns></returns>
        private List<OnlineObjectViewModel> GetSiblingObjects(OnlineObjectViewModel onlineObjectViewModel)
        {
            // The result is a new list that includes the object itself. Objects without a parent
            // are matched against the tree model's RootObjects.
            List<OnlineObjectViewModel> siblings = new List<OnlineObjectViewModel>();

            if (onlineObjectViewModel.Parent == null)
            {
                foreach (OnlineObjectViewModel rootObject in this.TreeViewModel.RootObjects)
                {
                    siblings.Add(rootObject);
                }
            }
            else
            {
                foreach (OnlineObjectViewModel rootObject in onlineObjectViewModel.Parent.Children)
                {
                    siblings.Add(rootObject);
                }
            }     
            return siblings;
        }

        private void BringIntoView(OnlineObjectViewModel onlineObjectViewModel)
        {
            if (onlineObjectViewModel == null)
                return;

            // Populate the hierarchy of objects that are ancestors of this object.
            Stack<OnlineObjectViewModel> ancestors = new Stack<OnlineObjectViewModel>();
            OnlineObjectViewModel parent = onlineObjectViewModel.Parent;

            // The object is pushed first and its root last, so popping yields the path from the
            // root downward.
            ancestors.Push(onlineObjectViewModel);
            while (parent != null)
            {
                ancestors.Push(parent);
                parent = parent.Parent;
            }

            if (ancestors.Count == 0)
                return;

            // Walk down the ancestors to the container of the object.
            TreeViewItem treeViewItem = this.onlineFileExplorer.ItemContainerGenerator.ContainerFromItem(ancestors.Pop()) as TreeViewItem;
            while (ancestors.Count > 0 && treeViewItem != null)
            {
                treeViewItem = treeViewItem.ItemContainerGenerator.ContainerFromItem(ancestors.Pop()) as TreeViewItem;
            }

            if (treeViewItem == null)
                return;

            // Found the viewmodel object we wanted to witin the tree.
            treeViewItem.BringIntoView();
        }

        private void UserControl_KeyDown(object sender, KeyEventArgs e)
        {
           // Delete acts on the remote selection through the parent window; this control only
           // forwards the key.
           if(e.Key == Key.Delete)
           {
               ParentWindow.DeleteSelectedRemoteFilesAndFolders();
           }
        }
       
    }
}
