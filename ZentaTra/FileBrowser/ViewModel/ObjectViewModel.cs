/*
 * Models one node of a file browser tree by wrapping a drive, directory, file or layer object, and
 * builds the node's children at construction. A drive lists every root folder and file. A
 * directory lists only subfolders whose subtree holds a .dds_mif file, then its own .dds_mif
 * files, each shown either as its single layer or as a file node with one child per layer. Because
 * child nodes build their own children, the whole matching tree beneath a root is read up front.
 * The wrapped object's exact runtime type name decides naming, path, icon and child building, and
 * property changes are reported for data binding.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Media;
using ZentaTra.HelperCode;
using MapLib;

namespace ZentaTra.FileBrowser.ViewModel
{
    /// <summary>
    /// Represents an item in the FileBrowserControl tree view.
    /// This can be a drive (DriveInfo), file(FileInfo), or directory(DirectoryInfo)
    /// </summary>
    public class ObjectViewModel : INotifyPropertyChanged
    {
        #region Fields

        /// <summary>
        /// Children created by the constructor, AddChild and InsertChild get this node as their
        /// parent.
        /// </summary>
        private readonly SortableObservableCollection<ObjectViewModel> _children;
        private ObjectViewModel _parent;

        /// <summary>
        /// The full runtime type name of this object is compared as a string throughout, so only
        /// DriveInfo, DirectoryInfo, FileInfo and ZentaTra.MifLayer get type-specific handling.
        /// </summary>
        private readonly object _object;

        private bool _isExpanded;
        private bool _isSelected;

        /// <summary>
        /// Number of layers in a multi-layer file node; it picks the file icon and stays 0 unless
        /// set.
        /// </summary>
        private int _layerCount;

        #endregion


        /// <summary>
        /// Constructor for the ObjectViewModel class.
        /// </summary>
        /// <param name="objectType">Item type of the file browsed (DriveInfo, FileInfo, DirectoryInfo)</param>
        public ObjectViewModel(object objectType)
            : this(objectType, null)
        {
        }

        /// <summary>
        /// Starts true, so a new node counts as passing the filter until changed.
        /// </summary>
        private bool _isFiltered = true;

        private ObjectViewModel(object objectType, ObjectViewModel parent)
        {
            _object = objectType;
            _parent = parent;
            _children = new SortableObservableCollection<ObjectViewModel>();
            
            // Drive roots are listed unfiltered: folders first, then files, each in the order the
            // system returns them.
            if (_object.GetType().ToString() == "System.IO.DriveInfo")
            {
                DirectoryInfo[] folders = ((DriveInfo)_object).RootDirectory.GetDirectories();
                FileInfo[] files = ((DriveInfo)_object).RootDirectory.GetFiles();
                for (int i = 0; i < folders.Length; i++)
                {
                    ObjectViewModel objectViewModel = new ObjectViewModel(folders[i], this);
                    _children.Add(objectViewModel);
                }
                for(int i = 0; i < files.Length; ++i)
                {
                    ObjectViewModel objectViewModel = new ObjectViewModel(files[i], this);
                    _children.Add(objectViewModel);
                }
            }
            else if (_object.GetType().ToString() == "System.IO.DirectoryInfo")
            {
                // If listing the subfolders fails, the message is logged and the node gets no
                // folder children, but its files are still tried below.
                try
                {
                    foreach (var directoryInfo in ((DirectoryInfo)_object).GetDirectories().OrderBy(x => x.FullName))
                    {
                        // This per-folder guard lets a folder whose subtree cannot be searched be
                        // skipped without losing its siblings.
                        try
                        {
                            // A folder is kept only if some .dds_mif file lies anywhere beneath
                            // it; building the kept folder then repeats the search one level down.
                            if (FolderStructureContainsFilesMatching(directoryInfo, "*.dds_mif"))
                            {
                                ObjectViewModel objectViewModel = new ObjectViewModel(directoryInfo, this);
                                _children.Add(objectViewModel);
                            }
                        }
                        catch (Exception exe)
                        {
                            Console.WriteLine(exe.Message);
                        }
                    }
                }
                catch (Exception exe)
                {
                    Console.WriteLine(exe.Message);
                }

                try
                {
                    // Only this folder's own .dds_mif files are taken, ordered by full path, and
                    // they are added after the folders.
                    foreach (var file in ((DirectoryInfo)_object).GetFiles("*.dds_mif", SearchOption.TopDirectoryOnly).OrderBy(x => x.FullName))
                    {
                        List<ILayerPreviewInfo> layers = ZentaTra.LayerList.GetAllMifLayers(file.FullName);                        
                        // A file with exactly one layer is shown as that layer, with no file node.
                        // Zero or several layers give a file node whose LayerCount sets its icon;
                        // with zero layers it has no children and no icon.
                        if (layers.Count == 1)
                        {
                            ObjectViewModel objectViewModel = new ObjectViewModel(layers[0], this);
                            _children.Add(objectViewModel);
                        }
                        else
                        {
                            ObjectViewModel objectViewModel = new ObjectViewModel(file, this);
                            objectViewModel.LayerCount = layers.Count;

                            foreach (var layer in layers)
                            {
                                // Layer nodes are parented to the file node, not to this folder.
                                ObjectViewModel vm = new ObjectViewModel(layer, objectViewModel);
                                objectViewModel.Children.Add(vm);
                            }
                            _children.Add(objectViewModel);
                        }

                    }
                }
                catch (Exception exe)
                {
                    Console.WriteLine(exe.Message);
                }
            }
            else if (_object.GetType().ToString() == "ZentaTra.MifLayer")
            {
                FarmLayerInfo = _object as ILayerPreviewInfo;

                Console.WriteLine(_object.GetType().ToString());
            }
            else if (_object.GetType().ToString() != "System.IO.FileInfo")
            {
                Console.WriteLine(_object.GetType().ToString());
            }
        }

        /// <summary>
        /// Searches the whole subtree. An unreadable subfolder makes GetFiles throw, and the
        /// caller's per-folder catch turns that into skipping the folder.
        /// </summary>
        private bool FolderStructureContainsFilesMatching(DirectoryInfo directoryInfo, string pattern)
        {
            var files = directoryInfo.GetFiles(pattern, SearchOption.AllDirectories);
            return files.Length > 0;
        }

        #region Properties

        public object Object
        {
            get { return _object; }
        }
      
        public SortableObservableCollection<ObjectViewModel> Children
        {
            get { return _children; }
        }

        public ILayerPreviewInfo FarmLayerInfo { get; set; }

        public bool IsMifLayer
        {
            get { return FarmLayerInfo != null; }
        }

        public bool IsFiltered
        {
            get { return _isFiltered; }
            set
            {
                _isFiltered = value; OnPropertyChanged("IsFiltered");
            }
        }

        /// <summary>
        /// Files show their name without extension and layers show their LayerName; any other
        /// wrapped type yields the placeholder text.
        /// </summary>
        public string Name
        {
            get
            {
                string name = "unknown name?";

                switch (_object.GetType().ToString())
                {
                    case "System.IO.DriveInfo":
                        name = ((DriveInfo)_object).Name;
                        break;
                    case "System.IO.DirectoryInfo":
                        name = ((DirectoryInfo)_object).Name;
                        break;
                    case "System.IO.FileInfo":
                        name = System.IO.Path.GetFileNameWithoutExtension(((FileInfo) _object).Name);
                        break;
                    case "ZentaTra.MifLayer":
                        name = ((ILayerPreviewInfo)_object).LayerName;
                        break;
                }

                return name;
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
                    // Directory icons depend on the expanded state, so a change here also
                    // announces ObjectImageSource.
                    if (_object.GetType().ToString() == "System.IO.DirectoryInfo")
                    {                    
                        OnPropertyChanged("ObjectImageSource");
                    }
                }

                // Expanding walks up through every ancestor, so opening a deep node opens the path
                // to it. This runs even when the value did not change, while collapsing never
                // touches ancestors.
                if (_isExpanded && _parent != null)
                {
                  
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
        /// Empty search text or an empty name matches nothing; otherwise a case-insensitive
        /// substring test applies, so FIELD matches north_field.
        /// </summary>
        public bool NameContainsText(string text)
        {
            if (string.IsNullOrEmpty(text) || string.IsNullOrEmpty(Name))
            {
                return false;
            }
            return Name.IndexOf(text, StringComparison.InvariantCultureIgnoreCase) > -1;
        }

        public string Path
        {
            get
            {
                var path = string.Empty;
                switch (_object.GetType().ToString())
                {
                    case "System.IO.DriveInfo":
                        path = ((DriveInfo)_object).RootDirectory.FullName;
                        break;
                    case "System.IO.DirectoryInfo":
                        path = ((DirectoryInfo)_object).FullName;
                        break;
                    case "System.IO.FileInfo":
                        path = ((FileInfo) _object).FullName;
                        break;
                    case "ZentaTra.MifLayer":
                        // A layer's path joins its file name and layer index, as in x.dds_mif::2,
                        // so layers of one file get distinct paths.
                        path = ((ILayerPreviewInfo)_object).Filename + "::" + ((ILayerPreviewInfo)_object).LayerIndex;
                        break;
                }
                return path;
            }
        }

        public ImageSource ObjectImageSource
        {
            get
            {
                // A new converter and image are created on every read of this property.
                ImageSourceConverter isc = new ImageSourceConverter();
                ImageSource imgSource = null;
                switch (_object.GetType().ToString())
                {
                    case "System.IO.DriveInfo":
                        imgSource = IconReader.GetFolderIcon(((DriveInfo)_object).Name, IconReader.IconSize.Small, IconReader.FolderType.Closed);
                        break;
                    case "System.IO.DirectoryInfo":
                        if (IsExpanded)
                        {
                            imgSource =(ImageSource)isc.ConvertFromString("pack://application:,,,/ZentaTra;component//images/folder.png");
                        }
                        else
                            imgSource = (ImageSource)isc.ConvertFromString("pack://application:,,,/ZentaTra;component//images/folder_closed.png");
                        break;
                    case "System.IO.FileInfo":
                        // A file node with LayerCount 3 gets VADataLayer3.png, above 5 a shared
                        // 5plus image, and at 0 no image.
                        if (LayerCount > 0)
                        {
                            if (LayerCount <= 5)
                            {
                                imgSource =
                                    (ImageSource)
                                        isc.ConvertFromString("pack://application:,,,/ZentaTra;component//images/VADataLayer" +
                                                              LayerCount + ".png");
                            }
                            else
                            {
                                imgSource = (ImageSource)isc.ConvertFromString("pack://application:,,,/ZentaTra;component//images/VADataLayer5plus.png");
                            }
                        }
                        break;
                    case "ZentaTra.MifLayer":
                        imgSource = (ImageSource)
                                        isc.ConvertFromString("pack://application:,,,/ZentaTra;component//images/VADataLayer1.png");
                        break;
                }

                return imgSource;
            }
        }

        public int LayerCount
        {
            get { return _layerCount; }
            // Setting this raises no change notification, unlike IsExpanded and IsSelected.
            set {  _layerCount = value; }
        }

        public ObjectViewModel Parent
        {
            get { return _parent; }
            set { _parent = value; }
        }
        #endregion

        /// <summary>
        /// Adds the child, then rebuilds the list sorted with directories first and each group by
        /// Name. For example, files b and a and folder z end up as z, a, b. Because the list is
        /// cleared and refilled, bound views see it emptied and repopulated on each call.
        /// </summary>
        public void AddChild(ObjectViewModel objectViewModel)
        {
            objectViewModel.Parent = this;
            Children.Add(objectViewModel);

            // This is used to sort the items in the tree
            // Every time an item is added or moved,
            // this function will reapply the ordering
            List<ObjectViewModel> list = new List<ObjectViewModel>(Children);
            Children.Clear();

            foreach (var child in list.OrderByDescending(x => x.Object.GetType().ToString() == "System.IO.DirectoryInfo")
                                      .ThenBy(x => x.Name))
            {
                child.Parent = this;
                Children.Add(child);
            }
        }

        /// <summary>
        /// Inserts at index when it falls inside the current list and appends otherwise. Unlike
        /// AddChild, it does no re-sort, so the caller chooses the position.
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
        /// Checks to see if the folder passed in already exists in the tree
        /// </summary>
        /// <param name="path">Path of the folder to check</param>
        /// <returns>Returns True if the path is already in the tree</returns>
        public bool ContainsChildWithPathOf(string path)
        {
            // Only direct children are checked, using case-sensitive ordinal comparison, so
            // differently cased spellings of one path do not match.
            var itemPath = string.Empty;

            foreach (var ChildObject in Children)
            {
                switch (ChildObject.Object.GetType().ToString())
                {
                    case "System.IO.DriveInfo":
                        itemPath = ((DriveInfo)ChildObject.Object).RootDirectory.FullName;
                        break;
                    case "System.IO.DirectoryInfo":
                        itemPath = ((DirectoryInfo)ChildObject.Object).FullName;
                        break;
                    case "System.IO.FileInfo":
                        itemPath = ((FileInfo) ChildObject.Object).FullName;
                        break;
                    
                }

                if (path == itemPath)
                {
                    return true;
                }
            }

            

            return false;
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
