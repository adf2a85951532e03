/*
 * Keeps a tree of ObjectViewModel nodes in step with file and folder changes reported by full
 * path, and steps through name matches when the search command runs. Find walks down from the
 * roots into the node whose path is a directory prefix of the target. Adds look up the parent
 * directory, removes look up the node itself, and renames are a remove followed by an add. Every
 * structural change drops the cached match enumerator, so the next search starts over on the
 * current tree.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Input;
using ZentaTra.HelperCode;

namespace Module_DataManager.Controls.LocalFileExplorer.ViewModel
{
    /// <summary>
    /// The local data folders, kept up to date by path as the file system watcher reports changes
    /// </summary>
    public class TreeViewModel
    {
        SortableObservableCollection<ObjectViewModel> _rootFolders = new SortableObservableCollection<ObjectViewModel>();
        /// <summary>
        /// Position within the current search's matches; null makes the next search start again
        /// from the first match.
        /// </summary>
        private IEnumerator<ObjectViewModel> _matchingObjectsEnumerator;
        /// <summary>
        /// Search text the enumerator was built for; a different SearchText forces a new
        /// enumeration.
        /// </summary>
        private string _matchingSearchText;
        private ICommand _searchCommand;

        public TreeViewModel()
        {
            _searchCommand = new SearchTreeCommand(this);
        }

        public void AddDocument(object objectType)
        {
            ObjectViewModel newObject = new ObjectViewModel(objectType);
            RootFolders.Add(newObject);
            _matchingObjectsEnumerator = null;
        }

        public SortableObservableCollection<ObjectViewModel> RootFolders
        {
            get { return _rootFolders; }
        }

        #region Changes by path

        public void AddFile(string path)
        {
            // The parent is found by the directory part of the path, so a change under a folder
            // that is not in the tree is ignored.
            ObjectViewModel parent = Find(RootFolders, Path.GetDirectoryName(path));
            // A path that is reported again does not get a second node.
            if (parent != null && !parent.ContainsChildWithPathOf(path))
            {
                parent.AddChild(new ObjectViewModel(new FileInfo(path)));
                _matchingObjectsEnumerator = null;
            }
        }

        public void AddFolder(string path)
        {
            ObjectViewModel parent = Find(RootFolders, Path.GetDirectoryName(path));
            if (parent != null && !parent.ContainsChildWithPathOf(path))
            {
                parent.AddChild(new ObjectViewModel(new DirectoryInfo(path)));
                _matchingObjectsEnumerator = null;
            }
        }

        public void RemoveFile(string path)
        {
            Remove(path);
        }

        public void RemoveFolder(string path)
        {
            Remove(path);
        }

        public void RenameFile(string oldPath, string newPath)
        {
            // If oldPath is not in the tree, only the add happens; if the new parent is not in the
            // tree, the item just disappears.
            Remove(oldPath);
            AddFile(newPath);
        }

        public void RenameFolder(string oldPath, string newPath)
        {
            Remove(oldPath);
            AddFolder(newPath);
        }

        private void Remove(string path)
        {
            ObjectViewModel objectViewModel = Find(RootFolders, path);
            if (objectViewModel == null)
            {
                return;
            }
            // A node without a parent is a root and is held by RootFolders rather than by another
            // node's Children.
            if (objectViewModel.Parent == null)
            {
                RootFolders.Remove(objectViewModel);
            }
            else
            {
                objectViewModel.Parent.Children.Remove(objectViewModel);
            }
            _matchingObjectsEnumerator = null;
        }

        /// <summary>
        /// At each level it descends only into the first node whose path plus a separator prefixes
        /// the target, and it returns that subtree's result without checking later siblings. For
        /// example, with root C:\data, C:\data\maps\a.txt descends into C:\data and then into
        /// C:\data\maps. The appended separator keeps C:\data from matching C:\database. Paths are
        /// compared as exact, case-sensitive strings.
        /// </summary>
        private ObjectViewModel Find(IEnumerable<ObjectViewModel> objects, string path)
        {
            foreach (ObjectViewModel objectViewModel in objects)
            {
                if (objectViewModel.Path == path)
                {
                    return objectViewModel;
                }
                if (path.StartsWith(objectViewModel.Path + System.IO.Path.DirectorySeparatorChar))
                {
                    return Find(objectViewModel.Children, path);
                }
            }
            return null;
        }
        #endregion

        #region Search

        public ICommand SearchCommand
        {
            get { return _searchCommand; }
        }

        public string SearchText { get; set; }

        void PerformSearch()
        {
            // A fresh enumeration starts when none exists, when the text has changed, or when the
            // old one is used up, so repeated runs cycle through the matches and wrap back to the
            // first. The MoveNext in this condition is itself the step to the next match.
            if (_matchingObjectsEnumerator == null || _matchingSearchText != SearchText || !_matchingObjectsEnumerator.MoveNext())
            {
                _matchingSearchText = SearchText;
                _matchingObjectsEnumerator = FindMatches(SearchText, RootFolders).GetEnumerator();
                // No matches: nothing is expanded or selected.
                if (!_matchingObjectsEnumerator.MoveNext())
                {
                    return;
                }
            }

            ObjectViewModel objectViewModel = _matchingObjectsEnumerator.Current;
            if (objectViewModel.Parent != null)
            {
                objectViewModel.Parent.IsExpanded = true;
            }
            objectViewModel.IsSelected = true;
        }

        /// <summary>
        /// Lazy pre-order walk: a node is yielded before its descendants, so matches come in tree
        /// order, and the children collections are read only as MoveNext reaches them.
        /// </summary>
        IEnumerable<ObjectViewModel> FindMatches(string searchText, IEnumerable<ObjectViewModel> objectViewModels)
        {
            foreach (ObjectViewModel objectViewModel in objectViewModels)
            {
                if (objectViewModel.NameContainsText(searchText))
                    yield return objectViewModel;

                foreach (ObjectViewModel match in FindMatches(searchText, objectViewModel.Children))
                {
                    yield return match;
                }
            }
        }

        /// <summary>
        /// Always executable, so CanExecuteChanged accepts and discards handlers and never fires.
        /// </summary>
        class SearchTreeCommand : ICommand
        {
            readonly TreeViewModel _tree;

            public SearchTreeCommand(TreeViewModel tree)
            {
                _tree = tree;
            }

            public bool CanExecute(object parameter)
            {
                return true;
            }

            event EventHandler ICommand.CanExecuteChanged
            {
                add { }
                remove { }
            }

            /// <summary>
            /// The parameter is ignored; the text comes from SearchText.
            /// </summary>
            public void Execute(object parameter)
            {
                _tree.PerformSearch();
            }
        }
        #endregion
    }
}
