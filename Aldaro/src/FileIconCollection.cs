using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace Aldaro
{
    /// <summary>
    /// The icons the explorer windows show beside folders and files, kept in one ImageList that
    /// MainForm builds once and hands to every explorer. A file type gets its own entry the first
    /// time it is asked for: the icon the system associates with the file when one can be read,
    /// else the plain file icon.
    /// </summary>
    public class FileIconCollection
    {
        public const string FolderKey = "<folder>";
        public const string FileKey = "<file>";

        private readonly ImageList smallImageList = new ImageList();

        private FileIconCollection()
        {
            smallImageList.ColorDepth = ColorDepth.Depth32Bit;
            smallImageList.ImageSize = new Size(16, 16);
            smallImageList.Images.Add(FolderKey, new Bitmap(16, 16));
            smallImageList.Images.Add(FileKey, new Bitmap(16, 16));
        }

        public static FileIconCollection GetSystemFileIcons()
        {
            return new FileIconCollection();
        }

        /// <summary>
        /// For a ListView's or TreeView's ImageList.
        /// </summary>
        public ImageList SmallImageList
        {
            get { return smallImageList; }
        }

        /// <summary>
        /// Index in SmallImageList of the icon for a folder, or for a file of this name's type.
        /// fullPath may be a local path (its associated icon is read) or just a remote file name.
        /// </summary>
        public int GetIconIndex(string fullPath, bool isFolder)
        {
            if (isFolder)
            {
                return smallImageList.Images.IndexOfKey(FolderKey);
            }

            string ext = Path.GetExtension(fullPath ?? "").ToLowerInvariant();
            if (ext == "")
            {
                return smallImageList.Images.IndexOfKey(FileKey);
            }

            int index = smallImageList.Images.IndexOfKey(ext);
            if (index >= 0)
            {
                return index;
            }

            Icon icon = null;
            try
            {
                if (File.Exists(fullPath))
                {
                    icon = Icon.ExtractAssociatedIcon(fullPath);
                }
            }
            catch { }

            if (icon == null)
            {
                return smallImageList.Images.IndexOfKey(FileKey);
            }
            smallImageList.Images.Add(ext, icon);
            return smallImageList.Images.IndexOfKey(ext);
        }
    }
}
