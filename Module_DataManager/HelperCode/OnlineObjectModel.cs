/*
 * Classifies online tree objects as File, Folder or DummyNode.
 */
using System.IO;
using System.Windows.Threading;
using Module_DataManager.HelperCode;

namespace Module_DataManager.HelperCode
{
    public enum OnlineObjectType { File, Folder, DummyNode }    
}
