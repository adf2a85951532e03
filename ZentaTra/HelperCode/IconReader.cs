/*
 * Turns shell icons for file names and folders into WPF ImageSource objects, keeping each one in a
 * process-wide SingletonIconList cache. On a cache miss, SHGetFileInfo with
 * SHGFI_USEFILEATTRIBUTES chooses the icon from the name and attributes alone. The returned HICON
 * is cloned, the shell handle is freed with DestroyIcon, and the clone is converted to a
 * BitmapSource that is stored and returned. Cache keys leave out size and overlay, so the first
 * request for a key decides the image that later requests get.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Interop;
using System.Runtime.InteropServices;
using System.IO;
using System.Windows.Media.Imaging;

namespace ZentaTra.HelperCode
{
    public class IconReader
    {
        public enum FolderType
        {
            Open,
            Closed
        }

        public enum IconSize
        {
            Large,
            Small
        }

        public static ImageSource GetFileIcon(string name, IconSize size, bool linkOverlay)
        {
            SingletonIconList sil = SingletonIconList.Instance;

            // The key is the lowercased extension, so "a.TXT" and "b.txt" both use ".txt", and all
            // names without an extension share one key.
            ImageSource ico = sil.GetIcon(Path.GetExtension(name).ToLowerInvariant());

            if (ico == null)
            {
                Shell32.SHFILEINFO shfi = new Shell32.SHFILEINFO();

                uint flags = Shell32.SHGFI_ICON | Shell32.SHGFI_USEFILEATTRIBUTES;

                if (linkOverlay) 
                    flags += Shell32.SHGFI_LINKOVERLAY;

                // Check the size specified for return.
                if (IconSize.Small == size)
                    flags += Shell32.SHGFI_SMALLICON; // include the small icon flag
                Shell32.SHGetFileInfo(name, Shell32.FILE_ATTRIBUTE_NORMAL, ref shfi, (uint)Marshal.SizeOf(shfi), flags);

                // The clone is taken before DestroyIcon so the bitmap below is built from the
                // clone's handle, not from the shell handle that the next line frees.
                System.Drawing.Icon icon = (System.Drawing.Icon)System.Drawing.Icon.FromHandle(shfi.hIcon).Clone();
                User32.DestroyIcon(shfi.hIcon);
                // An all-zero Int32Rect is Int32Rect.Empty, which takes the whole icon, and empty
                // size options keep its native pixel size.
                ico = Imaging.CreateBitmapSourceFromHIcon(
                        icon.Handle, 
                        new Int32Rect(0, 0, 0, 0),
                        BitmapSizeOptions.FromEmptyOptions());
                sil.SetIcon(Path.GetExtension(name).ToLowerInvariant(), ico);
            }
            return ico;
        }

        public static ImageSource GetFolderIcon(string name, IconSize size, FolderType folderType)
        {
            SingletonIconList sil = SingletonIconList.Instance;

            // Keys are "folderextension_open_Open" or "folderextension_open_Closed" whatever the
            // folder name, so all folders share two cached icons. Path.GetExtension results start
            // with a dot when present, so these keys do not meet file keys.
            ImageSource ico = sil.GetIcon("folderextension_open_" + folderType.ToString());

            if (ico == null)
            {
                uint flags = Shell32.SHGFI_ICON | Shell32.SHGFI_USEFILEATTRIBUTES;

                if (folderType == FolderType.Open)
                    flags += Shell32.SHGFI_OPENICON;

                if (IconSize.Small == size)
                    flags += Shell32.SHGFI_SMALLICON; // include the small icon flag

                Shell32.SHFILEINFO shfi = new Shell32.SHFILEINFO();

                Shell32.SHGetFileInfo(name, Shell32.FILE_ATTRIBUTE_DIRECTORY, ref shfi, (uint)Marshal.SizeOf(shfi), flags);

                System.Drawing.Icon icon = System.Drawing.Icon.FromHandle(shfi.hIcon);
                icon = (System.Drawing.Icon)System.Drawing.Icon.FromHandle(shfi.hIcon).Clone();
                User32.DestroyIcon(shfi.hIcon);

                ico = Imaging.CreateBitmapSourceFromHIcon(
                        icon.Handle,
                        new Int32Rect(0, 0, 0, 0),
                        BitmapSizeOptions.FromEmptyOptions());

                sil.SetIcon("folderextension_open_" + folderType.ToString(), ico);
            }
            return ico;
        }
    }

    public class User32
    {
        [DllImport("User32.dll")]

        public static extern int DestroyIcon(IntPtr hIcon);
    }

    public sealed class SingletonIconList
    {
        private static volatile SingletonIconList instance;
        private static object syncRoot = new Object();

        private System.Collections.Hashtable extensionList = new System.Collections.Hashtable();

        private SingletonIconList()
        {
        }

        public static SingletonIconList Instance
        {
            get
            {
                // The outer check skips the lock once the instance exists. The inner check stops
                // two threads that both saw null from creating two instances, and volatile makes
                // the finished instance visible to other threads.
                if (instance == null)
                {
                    lock (syncRoot)
                    {
                        if (instance == null)
                        {
                            instance = new SingletonIconList();
                        }
                    }
                }
                return instance;
            }
        }

        public ImageSource GetIcon(string extension)
        {
            if (extensionList.ContainsKey(extension))
                return (ImageSource)extensionList[extension];
            else
                return null;
        }

        public void SetIcon(string extension, ImageSource icon)
        {
            // The first icon stored for a key wins, and a repeat SetIcon with the same key is
            // ignored instead of throwing as Hashtable.Add would.
            if (!extensionList.ContainsKey(extension))
                extensionList.Add(extension, icon);
        }
    }
}
