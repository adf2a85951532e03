/*
 * Hosts a folder tree of map layers with two combo-box filters, one for field and one for season.
 * SetRootFolder rebuilds the tree from a folder and collects the distinct field and season names
 * into the combo lists. It then resets DataContext so every binding reads the new tree and lists.
 * Changing either combo walks the tree and marks each layer node as matching or not. Selecting a
 * mif layer node in the tree raises LayerSelectedEvent with that node's layer info.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using MapLib;
using ZentaTra.FileBrowser.ViewModel;

namespace ZentaTra.FileBrowser
{
    /// <summary>
    /// Interaction logic for DdsMifFileBrowser.xaml
    /// </summary>
    public partial class DdsMifFileBrowser : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Signature of LayerSelectedEvent, which carries the layer info of the mif layer node just
        /// selected in the tree.
        /// </summary>
        public delegate void LayerSelectedHandler(object sender, ILayerPreviewInfo mifLayer);
        public event LayerSelectedHandler LayerSelectedEvent;

        /// <summary>
        /// Start on the same catch-all text that GetFilterMembers puts first in each list.
        /// </summary>
        private string _field = "All fields";
        private string _season = "All seasons";
        private List<string> _fieldList = new List<string>();
        private List<string> _seasonList = new List<string>();
        private TreeViewModel _treeViewModel = new TreeViewModel();

        public DdsMifFileBrowser()
        {
            InitializeComponent();
        }
        
        /// <summary>
        /// Raises PropertyChanged only when the new value differs, so setting the same text twice
        /// notifies once.
        /// </summary>
        public string Field
        {
            get { return _field; }
            set
            {
                if (value != _field)
                {
                    _field = value;
                    OnPropertyChanged("Field");
                }
            }
        }

        public string Season
        {
            get { return _season; }
            set
            {
                if (value != _season)
                {
                    _season = value;
                    OnPropertyChanged("Season");
                }
            }
        }

        public List<string> FieldList
        {
            get { return _fieldList; }
            set
            {
                if (value != _fieldList)
                {
                    _fieldList = value;
                    OnPropertyChanged("FieldList");
                }
            }
        }

        public List<string> SeasonList
        {
            get { return _seasonList; }
            set
            {
                if (value != _seasonList)
                {
                    _seasonList = value;
                    OnPropertyChanged("SeasonList");
                }
            }
        }

        /// <summary>
        /// Getter only, so bindings see a new tree only after RefreshDataBinding resets
        /// DataContext.
        /// </summary>
        public TreeViewModel FileTreeViewModel
        {
            get { return _treeViewModel; }
        }

        public void SetRootFolder(string rootFolder)
        {
            // DataContext is cleared before the input is checked. A null or missing folder
            // therefore leaves the control unbound until the next successful call.
            if (DataContext != null)
            {
                DataContext = null;
            }

            if (rootFolder == null)
            {
                return;
            }

            // Building a DirectoryInfo does not touch the disk, so this is harmless even when the
            // folder is missing.
            DirectoryInfo dirinfo = new DirectoryInfo(rootFolder);
            if (Directory.Exists(rootFolder))
            {
                _treeViewModel = new TreeViewModel();
                _treeViewModel.AddDocument(dirinfo);

                // Expand the 'root'
                _treeViewModel.RootFolders[0].IsExpanded = true;
                // The lists must be filled before the rebind below, because they are changed in
                // place and raise no change notice of their own.
                GetFilterMembers();

                RefreshDataBinding();
                
            }
            else
            {
                MessageBox.Show("The folder named " + rootFolder + " does not exist!");
            }
        }

        /// <summary>
        /// Bindings to the plain Lists and the tree are refreshed only by resetting DataContext, so
        /// the null-then-this step forces WPF to read every bound value again.
        /// </summary>
        public void RefreshDataBinding()
        {
            // Destroy the databinding and reconstruct it
            DataContext = null;
            DataContext = this;
        }

        private void TreeViewStackPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Rebuilds both filter lists in place from the current tree. For example, fields "North",
        /// "East", "North" become "East", "North", and then "All fields", "East", "North".
        /// </summary>
        private void GetFilterMembers()
        {
            FieldList.Clear();
            SeasonList.Clear();
            IterateTree(FileTreeViewModel.RootFolders);
            FieldList.Sort();
            SeasonList.Sort();
            
            // NOTE: ALWAYS do this last
            if (!FieldList.Contains("All fields"))
            {
                FieldList.Insert(0, "All fields");
            }
            if (!SeasonList.Contains("All seasons"))
            {
                SeasonList.Insert(0, "All seasons");
            }
        }

        /// <summary>
        /// Nodes with no FarmLayerInfo are containers and are searched recursively. A node with
        /// FarmLayerInfo is a layer, so its children are not visited. Names already listed are
        /// skipped, so each list holds distinct, case-sensitive values.
        /// </summary>
        private void IterateTree(ObservableCollection<ObjectViewModel> items)
        {
            foreach (ObjectViewModel obj in items)
            {
                if (obj.FarmLayerInfo == null)
                {
                    if (obj.Children.Count > 0)
                    {
                        IterateTree(obj.Children);
                    }
                }
                else
                {
                    if (!FieldList.Contains(obj.FarmLayerInfo.FieldName))
                    {
                        FieldList.Add(obj.FarmLayerInfo.FieldName);
                    }
                    if (!SeasonList.Contains(obj.FarmLayerInfo.SeasonName))
                    {
                        SeasonList.Add(obj.FarmLayerInfo.SeasonName);
                    }
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string propName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }

        private void comboBoxField_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdateFilters(FileTreeViewModel.RootFolders);
        }

        private void comboBoxSeason_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdateFilters(FileTreeViewModel.RootFolders);
        }

        /// <summary>
        /// Does nothing until both combos have a selection. Otherwise it sets IsFiltered on every
        /// layer node it reaches, leaving container nodes alone.
        /// </summary>
        private void UpdateFilters(ObservableCollection<ObjectViewModel> items)
        {
            if (comboBoxSeason.SelectedItem != null && comboBoxField.SelectedItem != null)
            {
                string seasonName = comboBoxSeason.SelectedItem.ToString();
                string fieldName = comboBoxField.SelectedItem.ToString();
                foreach (ObjectViewModel obj in items)
                {
                    if (obj.FarmLayerInfo == null)    // Folder Node OR Grower/Farm/Field/Season node
                    {
                        if (obj.Children.Count > 0)
                        {
                            UpdateFilters(obj.Children);
                        }
                    }
                    else 
                    {

                        // The field test is exact, while the season catch-all is compared
                        // case-insensitively. With field "North" and season "All seasons", a layer
                        // in field "North" becomes true and one in "South" becomes false, whatever
                        // its season.
                        if ((obj.FarmLayerInfo.FieldName == fieldName || fieldName == "All fields") && (obj.FarmLayerInfo.SeasonName == seasonName || seasonName.ToLowerInvariant() == "all seasons"))
                        {
                            // The layer matches the field and season filter
                            obj.IsFiltered = true;
                        }
                        else
                        {
                            // The layer doesn't match the filter
                            obj.IsFiltered = false;
                        }
                    }
                }
            }
        }

        private void localFileExplorer_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // Get the selected item - was a mif layer selected?
            ObjectViewModel obj = localFileExplorer.SelectedItem as ObjectViewModel;
            if (obj != null && obj.IsMifLayer)
            {
                // For a mif layer the object is the layer info
                ILayerPreviewInfo records = (ILayerPreviewInfo)obj.Object;
                Console.WriteLine(records.LayerName + " [" + Path.GetFileNameWithoutExtension(records.Filename) + "]");
                if (LayerSelectedEvent != null)
                {
                    LayerSelectedEvent(this, records);
                }
            }
        }
    }
}
