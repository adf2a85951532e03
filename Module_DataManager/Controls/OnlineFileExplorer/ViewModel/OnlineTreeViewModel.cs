/*
 * Holds the online file tree's top-level items and provides lookups, removal, sorting and a
 * step-through name search over the whole tree. Lookups recurse depth-first through Children:
 * folder searches match Id or Path, and file searches match Path plus a backslash plus Name.
 * SearchCommand drives the search, and each Execute advances a cached enumerator of matches,
 * expanding the match's parent and selecting it. Changing SearchText discards the enumerator, so
 * the next Execute collects matches again from the roots.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Module_DataManager.HelperCode;
using ZentaTra.HelperCode;

namespace Module_DataManager.Controls.OnlineFileExplorer.ViewModel
{
    public class OnlineTreeViewModel
    {
        /// <summary>
        /// The collection exposed to the UI; SortRoot reorders its contents rather than replacing
        /// it, so bindings stay attached to this instance.
        /// </summary>
        private SortableObservableCollection<OnlineObjectViewModel> _rootObjects = new SortableObservableCollection<OnlineObjectViewModel>();
        private string _searchText = String.Empty;
        /// <summary>
        /// Cursor into the current search's match list; null means no search has run since
        /// SearchText last changed.
        /// </summary>
        private IEnumerator<OnlineObjectViewModel> _matchingFoldersEnumerator;
        private ICommand _searchCommand;


        public OnlineTreeViewModel()
        {
            // The command keeps a reference to this model so its Execute can reach the private
            // PerformSearch.
            _searchCommand = new SearchTreeCommand(this);
        }


        public void AddRootFolder(OnlineObjectViewModel rootObject)
        {
            RootObjects.Add(rootObject);



        }


        /// <summary>
        /// Sorts only the top level: OrderByDescending on a bool puts folders (true) first, then
        /// ThenBy orders by Name, so roots "b.txt", "c" and "a", with c and a being folders, become
        /// a, c, b.txt. Children keep their order.
        /// </summary>
        public void SortRoot()
        {
            var so = new SortableObservableCollection<OnlineObjectViewModel>();

            foreach (var item in RootObjects.OrderByDescending(x => x.Type == OnlineObjectType.Folder)
                     .ThenBy(x => x.Name))
            {
                so.Add(item);
            }

            // The sorted copy is complete before Clear, so no items are lost, and refilling the
            // same collection keeps existing bindings to RootObjects valid.
            _rootObjects.Clear();
            foreach (var item in so)
            {
                _rootObjects.Add(item);
            }
            so = null;
        }

        public SortableObservableCollection<OnlineObjectViewModel> RootObjects
        {
            get { return _rootObjects; }

        }


        /// <summary>
        /// Builds a new list on every read, in current root order, with duplicate names kept.
        /// </summary>
        public List<string> RootObjectNames
        {
            get
            {
                List<string> list = new List<string>();
                foreach (var item in _rootObjects)
                {

                    list.Add(item.Name);
                }
                return list;
            }
        }


        /// <summary>
        /// Roots are checked first, then each root's subtree depth-first; only the first occurrence
        /// found is removed, and nothing happens if the item is absent.
        /// </summary>
        public void Remove(OnlineObjectViewModel onlineObjectViewModel)
        {
            if (RootObjects.Contains(onlineObjectViewModel))
            {
                RootObjects.Remove(onlineObjectViewModel);
                return;
            }

            foreach (var onlineItem in RootObjects)
            {
                if (RemoveFromChildren(onlineItem, onlineObjectViewModel))
                {
                    break;
                }

            }

        }

        /// <summary>
        /// Returns true right after a removal, so no caller keeps enumerating a collection that was
        /// just changed.
        /// </summary>
        private bool RemoveFromChildren(OnlineObjectViewModel parent, OnlineObjectViewModel child)
        {
            if (parent.Children.Count > 0)
            {
                if (parent.Children.Contains(child))
                {
                    parent.Children.Remove(child);
                    return true;//found
                }
                foreach (var item in parent.Children)
                {
                    if (RemoveFromChildren(item, child))
                    {
                        return true;
                    }
                }
            }
            return false;
        }


        /// <summary>
        /// Descends only through folders, so files and anything beneath non-folder items are
        /// skipped. Returns the first Id match in depth-first pre-order, or null.
        /// </summary>
        public OnlineObjectViewModel FindFolderById(long id)
        {

            foreach (var rootObject in RootObjects)
            {

                if (rootObject.Type == OnlineObjectType.Folder)
                {
                    if (rootObject.Id == id)
                    {
                        return rootObject;
                    }


                    if (rootObject.Children.Count > 0)
                    {
                        OnlineObjectViewModel found = FindFolderById(rootObject, id);
                        if (found != null)
                        {
                            return found;
                        }
                    }

                }
            }

            return null;
        }

        /// <summary>
        /// Searches below the given parent; the parent itself is not compared.
        /// </summary>
        public OnlineObjectViewModel FindFolderById(OnlineObjectViewModel parent, long id)
        {

            foreach (var rootObject in parent.Children)
            {
                if (rootObject.Type == OnlineObjectType.Folder)
                {


                    if (rootObject.Id == id)
                    {
                        return rootObject;
                    }


                    if (rootObject.Children.Count > 0)
                    {
                        OnlineObjectViewModel found = FindFolderById(rootObject, id);
                        if (found != null)
                        {
                            return found;
                        }
                    }
                }
            }
            return null;
        }


        /// <summary>
        /// Looks only at top-level folders; string == is an ordinal, case-sensitive comparison.
        /// </summary>
        public OnlineObjectViewModel FindRootFolderByPath(string path)
        {

            foreach (var rootObject in RootObjects)
            {

                if (rootObject.Type == OnlineObjectType.Folder)
                {
                    if (rootObject.Path == path)
                    {
                        return rootObject;
                    }
                }
            }

            return null;
        }


        /// <summary>
        /// Same walk as FindFolderById but matching Path exactly, so the first folder in pre-order
        /// with that Path wins.
        /// </summary>
        public OnlineObjectViewModel FindFolderByPath(string path)
        {

            foreach (var rootObject in RootObjects)
            {

                if (rootObject.Type == OnlineObjectType.Folder)
                {
                    if (rootObject.Path == path)
                    {
                        return rootObject;
                    }


                    if (rootObject.Children.Count > 0)
                    {
                        OnlineObjectViewModel found = FindFolderByPath(rootObject, path);
                        if (found != null)
                        {
                            return found;
                        }
                    }

                }
            }

            return null;
        }

        public OnlineObjectViewModel FindFolderByPath(OnlineObjectViewModel parent, string path)
        {

            foreach (var rootObject in parent.Children)
            {
                if (rootObject.Type == OnlineObjectType.Folder)
                {


                    if (rootObject.Path == path)
                    {
                        return rootObject;
                    }


                    if (rootObject.Children.Count > 0)
                    {
                        OnlineObjectViewModel found = FindFolderByPath(rootObject, path);
                        if (found != null)
                        {
                            return found;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// A file's full path is built as Path + "\" + Name; e.g. Path "docs\reports" and Name
        /// "a.pdf" give "docs\reports\a.pdf". Files are tested at every level, and recursion goes
        /// only into folders that have children.
        /// </summary>
        public OnlineObjectViewModel FindFileByPath(string path)
        {
            foreach (var rootObject in RootObjects)
            {
                if (rootObject.Type == OnlineObjectType.File)
                {
                    if (rootObject.Path + "\\" + rootObject.Name == path)
                    {
                        return rootObject;
                    }
                }


                if (rootObject.Type == OnlineObjectType.Folder && rootObject.Children.Count > 0)
                {
                    OnlineObjectViewModel found = FindFileByPath(rootObject, path);
                    if (found != null)
                    {
                        return found;
                    }
                }
            }

            return null;
        }

        public OnlineObjectViewModel FindFileByPath(OnlineObjectViewModel parent, string path)
        {
            foreach (var rootObject in parent.Children)
            {


                if (rootObject.Type == OnlineObjectType.File)
                {
                    if (rootObject.Path + "\\" + rootObject.Name == path)
                    {
                        return rootObject;
                    }
                }


                if (rootObject.Type == OnlineObjectType.Folder && rootObject.Children.Count > 0)
                {
                    OnlineObjectViewModel found = FindFileByPath(rootObject, path);
                    if (found != null)
                    {
                        return found;
                    }
                }
            }

            return null;
        }


        public ICommand SearchCommand
        {
            get { return _searchCommand; }
        }


        public string SearchText
        {

            get
            {
                return _searchText;
            }

            set
            {
                // Setting the same text again keeps the enumerator, so repeated searches for
                // unchanged text keep stepping to the next match.
                if (value == _searchText)
                    return;


                _searchText = value;
                // A new text forces the next PerformSearch to collect matches afresh.
                _matchingFoldersEnumerator = null;
            }
        }



        /// <summary>
        /// Each call moves to the next match; when no enumerator exists or the list is used up, it
        /// is rebuilt and starts at the first match again. With three matches, calls one to three
        /// select them in turn and the fourth selects the first again.
        /// </summary>
        void PerformSearch()
        {
            if (_matchingFoldersEnumerator == null || !_matchingFoldersEnumerator.MoveNext())
            {
                VerifyMatchingFoldersEnumerator();
            }

            // When the rebuilt list is empty, Current is null, so the method stops after the
            // message box.
            var onlineObjectViewModel = _matchingFoldersEnumerator.Current;
            if (onlineObjectViewModel == null)
                return;


            // Only the direct parent is expanded; higher ancestors are left as they are.
            if (onlineObjectViewModel.Parent != null)
            {
                onlineObjectViewModel.Parent.IsExpanded = true;
            }

            onlineObjectViewModel.IsSelected = true;
        }



        void VerifyMatchingFoldersEnumerator()
        {
            // ToList takes a fixed snapshot of the matches, so tree changes after this point don't
            // affect the search in progress.
            var enumerator = FindMatches(_searchText, RootObjects).ToList();
            _matchingFoldersEnumerator = enumerator.GetEnumerator();

            // This MoveNext moves to the first match, so PerformSearch can read Current without
            // another step.
            if (!_matchingFoldersEnumerator.MoveNext())
            {
                MessageBox.Show("No matches were found."
                                , "Try Again"
                                , MessageBoxButton.OK
                                , MessageBoxImage.Information);
            }
        }



        /// <summary>
        /// Lazy depth-first pre-order walk that yields a parent before its own matching children
        /// and tests files and folders alike, unlike the Find methods; a null Children collection
        /// is skipped.
        /// </summary>
        IEnumerable<OnlineObjectViewModel> FindMatches(string searchText, IEnumerable<OnlineObjectViewModel> onlineObjectViewModels)
        {
            foreach (var onlineObjectViewModel in onlineObjectViewModels)
            {
                if (onlineObjectViewModel.NameContainsText(searchText))
                    yield return onlineObjectViewModel;

                if (onlineObjectViewModel.Children != null && onlineObjectViewModel.Children.Count > 0)
                {
                    foreach (var match in FindMatches(searchText, onlineObjectViewModel.Children))
                    {
                        yield return match;
                    }
                }
            }
        }


        /// <summary>
        /// The command can always run and ignores its parameter; CanExecuteChanged accessors are
        /// empty because that state never changes.
        /// </summary>
        class SearchTreeCommand : ICommand
        {
            #region Data

            readonly OnlineTreeViewModel _Tree;

            #endregion // Data

            #region Constructor

            public SearchTreeCommand(OnlineTreeViewModel Tree)
            {
                _Tree = Tree;
            }

            #endregion // Constructor

            #region ICommand Members

            public bool CanExecute(object parameter)
            {
                return true;
            }

            event EventHandler ICommand.CanExecuteChanged
            {
                add { }
                remove { }
            }

            public void Execute(object parameter)
            {
                _Tree.PerformSearch();
            }

            #endregion // ICommand Members
        }

    }
}
