/*
 * Represents one node of the online file tree and raises change notifications for expansion and
 * selection. AddChild sets the parent link and re-sorts the children so folders come first, each
 * group ordered by name. Path and ToString are rebuilt from those parent links on each read.
 * Expanding a node also expands all of its ancestors.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Module_DataManager.HelperCode;
using ZentaTra.HelperCode;

namespace Module_DataManager.Controls.OnlineFileExplorer.ViewModel
{
    /// <summary>
    /// A file or folder of the online file server (or the dummy node of a folder whose children are not fetched yet)
    /// </summary>
    public class OnlineObjectViewModel : INotifyPropertyChanged, IComparable<OnlineObjectViewModel>
    {
        /// <summary>
        /// The reference never changes, but AddChild clears and refills its contents.
        /// </summary>
        readonly SortableObservableCollection<OnlineObjectViewModel> _children = new SortableObservableCollection<OnlineObjectViewModel>();
        readonly string _name;

        private bool _isExpanded;
        private bool _isSelected;

        #region Constructors

        public OnlineObjectViewModel(string name)
        {
            _name = name;
        }
        #endregion // Constructors

        #region Properties

        public string Name
        {
            get { return _name; }
        }

        public OnlineObjectType Type { get; set; }
        public long Id { get; set; }
        public long Size { get; set; }
        public DateTime Modified { get; set; }
        /// <summary>
        /// Set by AddChild; null for a root.
        /// </summary>
        public OnlineObjectViewModel Parent { get; set; }

        public SortableObservableCollection<OnlineObjectViewModel> Children
        {
            get { return _children; }
        }

        /// <summary>
        /// A folder's path ends with its own name (root\sub); a file's path is that of its folder ("" at the root)
        /// </summary>
        public string Path
        {
            get
            {
                if (Type == OnlineObjectType.Folder)
                {
                    // Recomputed recursively on each read by walking up every ancestor.
                    return Parent == null ? Name : Parent.Path + "\\" + Name;
                }
                return Parent == null ? string.Empty : Parent.Path;
            }
        }

        public bool IsExpanded
        {
            get { return _isExpanded; }
            set
            {
                if (value != _isExpanded)
                {
                    _isExpanded = value;
                    OnPropertyChanged("IsExpanded");
                }

                // Expand all the way up to the root.
                if (_isExpanded && Parent != null)
                {
                    // The climb runs even when the value did not change, so setting true again
                    // re-expands any ancestor that was collapsed.
                    Parent.IsExpanded = true;
                }
            }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (value != _isSelected)
                {
                    _isSelected = value;
                    OnPropertyChanged("IsSelected");
                }
            }
        }
        #endregion // Properties

        #region Methods

        public bool NameContainsText(string text)
        {
            // Empty text never matches; otherwise IndexOf with "" would return 0 and match every
            // node.
            if (string.IsNullOrEmpty(text) || string.IsNullOrEmpty(Name)) return false;

            return Name.IndexOf(text, StringComparison.InvariantCultureIgnoreCase) > -1;
        }

        public void AddChild(OnlineObjectViewModel onlineObjectViewModel)
        {
            onlineObjectViewModel.Parent = this;
            // Re-adding the whole list gives the final order. Descending on the folder flag puts
            // folders before files, and ThenBy sorts each group by Name. For example, [b.txt,
            // zdir, a.txt] becomes [zdir, a.txt, b.txt].
            Children.Add(onlineObjectViewModel);
            //sort children - always added to end.
            var _list = new List<OnlineObjectViewModel>(Children);
            Children.Clear();

            foreach (var vm in _list.OrderByDescending(x => x.Type == OnlineObjectType.Folder).ThenBy(x => x.Name))
            {
                Children.Add(vm);
            }
        }

        public override string ToString()
        {
            // For example, file map.shp in folder root\sub gives root\sub\map.shp, and a file at
            // the root gives just its name.
            return Type == OnlineObjectType.Folder ? Path : (Path.Length == 0 ? Name : Path + "\\" + Name);
        }
        #endregion // Methods

        #region PropertyChanged Members
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            // The copy keeps an unsubscribe between the check and the call from leaving the
            // handler null.
            var _handler = PropertyChanged;

            if (_handler != null)
                _handler(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        #region IComparable Members

        public int CompareTo(OnlineObjectViewModel other)
        {
            // Uses culture-sensitive string order. A file's Path is its folder's path, so a folder
            // and the files directly in it compare equal.
            return Path.CompareTo(other.Path);
        }
        #endregion
    }
}
