using System;

namespace Module_DataManager.Controls
{
    //This is a class file serialized and put into root directory on local file server
    [Serializable]
    public class SavedSettings
    {
        /// <summary>
        /// Renaming these properties breaks reading settings files already saved.
        /// </summary>
        public string RootFolder { get; set; }
        public string FileServerUrl { get; set; }
    }

}
