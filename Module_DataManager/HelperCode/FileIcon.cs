using System.Drawing;

namespace Module_DataManager.HelperCode
{
    /// <summary>
    /// The icon the shell shows for a file
    /// </summary>
    public static class FileIcon
    {
        public static Icon GetIcon(string filename)
        {
            // The file must exist, or Icon.ExtractAssociatedIcon throws.
            return Icon.ExtractAssociatedIcon(filename);
        }
    }
}
