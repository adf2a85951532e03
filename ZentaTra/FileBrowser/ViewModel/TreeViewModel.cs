/*
 * Holds the top-level items of a file tree: AddDocument wraps any object in an ObjectViewModel and
 * appends it to RootFolders, whose change notifications let bound views update.
 */
using System.Collections.ObjectModel;

namespace ZentaTra.FileBrowser.ViewModel
{
    public class TreeViewModel
    {
        ObservableCollection<ObjectViewModel> _rootFolders = new ObservableCollection<ObjectViewModel>();

        public TreeViewModel()
        {
        }

        public void AddDocument(object objectType)
        {
            ObjectViewModel newObject = new ObjectViewModel(objectType);
            RootFolders.Add(newObject);
        }

        public ObservableCollection<ObjectViewModel> RootFolders
        {
            get { return _rootFolders; }
        }

    }
}
