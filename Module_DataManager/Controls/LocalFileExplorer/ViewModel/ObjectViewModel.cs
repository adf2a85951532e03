/*
 * Wraps a drive, directory or file object as a tree node for a WPF tree view, exposing its name,
 * full path, icon, and expanded and selected state with change notifications. The constructor
 * chooses what to do from the wrapped object's exact runtime type name. For drives and directories
 * it builds child nodes immediately, and each child directory runs the same constructor, so
 * creating a node for a drive or folder walks its whole subtree up front. Nodes keep a parent
 * link, which IsExpanded uses to expand every ancestor and which AddChild and InsertChild set when
 * nodes are attached later. Name, Path, ObjectImageSource and ContainsChildWithPathOf repeat the
 * same type-name switch, so any other wrapped type gets each one's fallback value.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Media;
using Module_DataManager.HelperCode;
using ZentaTra.HelperCode;

namespace Module_DataManager.Controls.LocalFileExplorer.ViewModel
{
    public class ObjectViewModel : INotifyPropertyChanged, IComparable<ObjectViewModel>
    {
        /// <summary>
        /// Filled by the constructor for drives and directories, and later by AddChild and
        /// InsertChild; it stays empty for files.
        /// </summary>
        readonly SortableObservableCollection<ObjectViewModel> _children;
        /// <summary>
        /// Null for a root node; the IsExpanded setter follows this link upward.
        /// </summary>
        private ObjectViewModel _parent;
        /// <summary>
        /// The wrapped DriveInfo, DirectoryInfo or FileInfo; every type switch in this class reads
        /// its runtime type name.
        /// </summary>
        readonly object _object;

        private bool _isExpanded;
        private bool _isSelected;

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the ObjectViewModel class.
        /// </summary>
        /// <param name="objectType">Object (File/Directory/Drive) the ObjectViewModel instance should represent.</param>
        public ObjectViewModel(object objectType)
            : this(objectType, null)
        {
        }

        /// <summary>
        /// Private overload used for child nodes so each one gets its parent link at construction;
        /// the public constructor passes null, which makes a root node.
        /// </summary>
        ObjectViewModel(object objectType, ObjectViewModel parent)
        {
            _object = objectType;
            _parent = parent;

            _children = new SortableObservableCollection<ObjectViewModel>();

            // Full type name string, e.g. "System.IO.DirectoryInfo". A case matches only on this
            // exact name, and any other type leaves the node without children.
            var _type = _object.GetType().ToString();

            switch (_type)
            {
                case "System.IO.DriveInfo":
                {
                    // Unlike the directory case, drive listing has no try/catch, so an access
                    // error here leaves the constructor as an exception. Entries are added in the
                    // order returned rather than sorted.
                    var _directories = ((DriveInfo)_object).RootDirectory.GetDirectories();
                    var _files = ((DriveInfo)_object).RootDirectory.GetFiles();

                    // Directories are added before files, so a drive node lists all folders first.
                    for (var i = 0; i < _directories.Length; i++)
                    {
                        var _childSystemObjectViewModel = new ObjectViewModel(_directories[i], this);
                        _children.Add(_childSystemObjectViewModel);
                    }

                    for (var i = 0; i < _files.Length; i++)
                    {
                        var _childSystemObjectViewModel = new ObjectViewModel(_files[i], this);
                        _children.Add(_childSystemObjectViewModel);
                    }
                }

                    break;
                case "System.IO.DirectoryInfo":
                {
                    // Subfolders and files are listed in separate try blocks, so a failure listing
                    // one of them, such as denied access, still lets the other be read.
                    try
                    {
                        var _directories = ((DirectoryInfo)_object).GetDirectories();
                            // Sorted by full path; each new child node recursively lists its own
                            // contents before it is added here.
                            foreach (var systemObject in _directories.OrderBy(x => x.FullName))
                            {

                                var _childSystemObjectViewModel = new ObjectViewModel(systemObject, this);
                                _children.Add(_childSystemObjectViewModel);
                            }
                    }
                    catch (Exception e)
                    {
                        // The error is only written to the console, and the node keeps whatever
                        // children were added before the failure.
                        Console.WriteLine(e.Message);
                    }


                    try
                    {
                        var _files = ((DirectoryInfo) _object).GetFiles();
                        {
                            foreach (var systemObject in _files.OrderBy(x => x.FullName))
                            {
                                var _childSystemObjectViewModel = new ObjectViewModel(systemObject, this);
                                _children.Add(_childSystemObjectViewModel);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine(e.Message);
                    }


                }


                    break;

                // Files have no children, so the collection stays empty.
                case "System.IO.FileInfo":

                    break;
            }
        }
        #endregion // Constructors

        #region Properties

        /// <summary>
        /// Returns the object (File/Directory/Drive) the ObjectViewModel instance represents.
        /// </summary>
        public object Object
        {
            get { return _object; }
        }

        /// <summary>
        /// Returns a collection of ObjectViewModels representing the child objects the ObjectViewModel represents.
        /// </summary>
        /// <remarks>
        /// If this ObjectViewModel represents an System.IO.File the Children collection will be empty.
        /// If this ObjectViewModel represents a System.IO.Directory or System.IO.Drive the Children collection
        /// will contain one ObjectViewModel instance for each System.IO.File or System.IO.Directory beneath this
        /// ObjectViewModel.
        /// </remarks>
        public SortableObservableCollection<ObjectViewModel> Children
        {
            get { return _children; }
        }

        /// <summary>
        /// Gets the name of this instance.
        /// </summary>
        public string Name
        {
            get
            {
                // Returned when the wrapped object matches none of the three types.
                var _name = "unknown name?";
                switch (_object.GetType().ToString())
                {
                    // For a drive this is its root name, e.g. "C:\".
                    case "System.IO.DriveInfo": _name = ((DriveInfo)_object).Name; break;
                    case "System.IO.DirectoryInfo": _name = ((DirectoryInfo)_object).Name; break;
                    case "System.IO.FileInfo": _name = ((FileInfo)_object).Name; break;
                }
                return _name;
            }
        }
        /// <summary>
        /// Gets/sets whether this ObjectViewModel is expanded in a UI (Such as a TreeView).
        /// </summary>
        public bool IsExpanded
        {
            get
            {
                return _isExpanded;
            }
            set
            {
                // Notifications fire only on an actual change, so setting the same value again
                // raises nothing.
                if (value != _isExpanded)
                {
                    _isExpanded = value;
                    OnPropertyChanged("IsExpanded");
                    // Directory icons depend on IsExpanded, so bindings to ObjectImageSource must
                    // be told to read it again.
                    if (_object.GetType().ToString() == "System.IO.DirectoryInfo") //update folder icon if changed
                    {
                        OnPropertyChanged("ObjectImageSource");
                    }

                }

                // Expand all the way up to the root.
                if (_isExpanded && _parent != null)
                {
                    // This runs even when the value did not change, and each parent's setter
                    // repeats it, so setting a deep node to true opens the whole chain of
                    // ancestors. Collapsing never propagates upward.
                    _parent.IsExpanded = true;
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

        /// <summary>
        /// Gets whether this instance's name contains the given string.
        /// </summary>
        /// <param name="text">String to test.</param>
        public bool NameContainsText(string text)
        {
            // Null or empty search text never matches.
            if (string.IsNullOrEmpty(text) || string.IsNullOrEmpty(Name)) return false;

            // Case-insensitive substring test using the invariant culture, e.g. "doc" matches
            // "MyDocs.txt".
            return Name.IndexOf(text, StringComparison.InvariantCultureIgnoreCase) > -1;
        }

        /// <summary>
        /// Returns the path to the current ObjectViewModel instance.
        /// </summary>
        public string Path
        {
            get
            {
                // Stays empty when the wrapped object is none of the three types.
                var _path = System.String.Empty;
                switch (_object.GetType().ToString())
                {
                    // A drive's path is the path of its root directory.
                    case "System.IO.DriveInfo": _path = ((DriveInfo)_object).RootDirectory.FullName; break;
                    case "System.IO.DirectoryInfo": _path = ((DirectoryInfo)_object).FullName; break;
                    case "System.IO.FileInfo": _path = ((FileInfo)_object).FullName; break;
                }
                return _path;
            }
        }

        public ImageSource ObjectImageSource
        {
            get
            {
                // Used only for directories, to load the packaged open or closed folder image.
                var _t = new ImageSourceConverter();
                ImageSource _ims = null;

                switch (_object.GetType().ToString())
                {
                    case "System.IO.DriveInfo":
                        // Drives get the closed folder icon that IconReader returns for the
                        // drive's name.
                        _ims = IconReader.GetFolderIcon(((DriveInfo)_object).Name, IconReader.IconSize.Small, IconReader.FolderType.Closed);
                        break;
                    case "System.IO.DirectoryInfo":
                        // Expanded folders show folder.png and collapsed ones folder_closed.png.
                        // The IsExpanded setter raises the change that makes bindings read this
                        // again.
                        if (IsExpanded)
                        {
                            _ims = (ImageSource)_t.ConvertFromString(@"pack://application:,,,/Module_DataManager;component//images/folder.png");
                        }
                        else
                        {
                            _ims = (ImageSource)_t.ConvertFromString(@"pack://application:,,,/Module_DataManager;component//images/folder_closed.png");
                        }
                        
                        break;
                    case "System.IO.FileInfo":
                        // File icons come from IconReader at small size, looked up by the file's
                        // full path.
                        _ims = IconReader.GetFileIcon(((FileInfo)_object).FullName, IconReader.IconSize.Small, false);
                        break;
                }

                // Null when the type matches none of the cases.
                return _ims;
            }
            
        }
            private string GetImageSourcePath()
            {
                var _imageSourcePath = string.Empty;

                switch (_object.GetType().ToString())
                {
                    case "System.IO.DriveInfo":
                        break;
                    case "System.IO.DirectoryInfo":
                        break;
                    case "System.IO.FileInfo":

                        FileIcon.GetIcon(((FileInfo)_object).FullName);
                        break;
                }

                return _imageSourcePath;
            }

        /// <summary>
        /// Returns the ObjectViewModel that's the parent of this instance.
        /// </summary>
        public ObjectViewModel Parent
        {
            get { return _parent; }
            set { _parent = value; }
        }
#endregion // Properties

        #region Methods

        /// <summary>
        /// Appends the node, then rebuilds the whole collection in sorted order: directories first
        /// (the descending sort on a true/false key puts true first), then everything by Name. For
        /// example, folder Zeta and file a.txt plus a newly added folder Beta end up as Beta, Zeta,
        /// a.txt.
        /// </summary>
        public void AddChild(ObjectViewModel objectViewModel)
        {
            objectViewModel.Parent = this;
            Children.Add(objectViewModel);
            //sort children - always added to end.
            var _list = new List<ObjectViewModel>(Children);
            // The list copy holds every node while the collection is emptied and refilled.
            Children.Clear();

           
            foreach (var vm in _list.OrderByDescending(x => x.Object.GetType().ToString() == "System.IO.DirectoryInfo").ThenBy(x => x.Name))
            {
                // Every child is re-parented to this node, not only the new one.
                vm.Parent = this;
                Children.Add(vm);
            }
        }
        /// <summary>
        /// Inserts at index when it falls within the current range, otherwise appends. For example,
        /// with three children, index 2 inserts before the last one and index 3 or more appends.
        /// Unlike AddChild, nothing is sorted.
        /// </summary>
        public void InsertChild(ObjectViewModel ObjectViewModel, int index)
        {
            ObjectViewModel.Parent = this;
            if (Children.Count > 0 && index <= Children.Count - 1)
            {
                Children.Insert(index, ObjectViewModel);
            }
            else
            {
                Children.Add(ObjectViewModel);
            }
        }
        /// <summary>
        /// Compares the given path with each direct child's full path using exact, case-sensitive
        /// string equality; grandchildren are not searched.
        /// </summary>
        public bool ContainsChildWithPathOf(string path)
        {
            var _path = String.Empty;
            foreach (var child in Children)
            {
                switch (child.Object.GetType().ToString())
                {
                    case "System.IO.DriveInfo": _path = ((DriveInfo)child.Object).RootDirectory.FullName; break;
                    case "System.IO.DirectoryInfo": _path = ((DirectoryInfo)child.Object).FullName; break;
                    case "System.IO.FileInfo": _path = ((FileInfo)child.Object).FullName; break;
                }
                if (path == _path) return true;
            }
            return false;
        }
        #endregion // Methods


        #region PropertyChanged Members
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            // The handler is copied to a local first, so a subscriber removed between the null
            // check and the call cannot cause a call on null.
            var _handler = PropertyChanged;

            if (_handler != null)
                _handler(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        #region IComparable Members

        /// <summary>
        /// Orders by Name with the string's culture-sensitive comparison and ignores the object
        /// type, unlike the directories-first ordering in AddChild.
        /// </summary>
        public int CompareTo(ObjectViewModel other)
        {
            return Name.CompareTo(other.Name);
        }
        #endregion
    }
}
