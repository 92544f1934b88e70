using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace ZALLAFEN.PrivacyFence.UI.Converters
{
    /// <summary>
    /// The shell's icons of files and extensions and the pictures of accounts, through
    /// shell32.dll (Windows only).
    /// </summary>
    public static class FileTypeImage
    {
        public enum SystemIconSize
        {
            Small,
            Large
        }

        private const uint SHGFI_ICON = 0x100;
        private const uint SHGFI_LARGEICON = 0x0;
        private const uint SHGFI_SMALLICON = 0x1;
        private const uint SHGFI_USEFILEATTRIBUTES = 0x10;
        private const uint FILE_ATTRIBUTE_NORMAL = 0x80;

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct SHFILEINFO
        {
            public IntPtr hIcon;
            public int iIcon;
            public uint dwAttributes;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string szDisplayName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
            public string szTypeName;
        }

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr SHGetFileInfo(string pszPath, uint dwFileAttributes, ref SHFILEINFO psfi, uint cbFileInfo, uint uFlags);

        [DllImport("user32.dll")]
        private static extern bool DestroyIcon(IntPtr hIcon);

        // SHGetUserPicturePath, which shell32.dll exports by ordinal only.
        [DllImport("shell32.dll", EntryPoint = "#261", CharSet = CharSet.Unicode, PreserveSig = false)]
        private static extern void SHGetUserPicturePath(string userName, uint flags, StringBuilder path, int length);

        private static string CacheFolder
        {
            get { return Path.Combine(Path.GetTempPath(), "Privacy Fence", "Icons"); }
        }

        /// <summary>
        /// The icon of an extension such as ".doc"; no file needs to exist.
        /// </summary>
        public static Icon IconFromExtensionShell(string extension, SystemIconSize size)
        {
            return GetIcon(extension, size, SHGFI_USEFILEATTRIBUTES);
        }

        /// <summary>
        /// The icon of an existing file, such as a program's own icon.
        /// </summary>
        public static Icon IconFromShell(string fileName, SystemIconSize size)
        {
            return GetIcon(fileName, size, 0);
        }

        /// <summary>
        /// The icon of a file, or of an extension when the spec starts with '.' or names no
        /// existing file, written once as a PNG file in the cache folder.
        /// </summary>
        public static Uri CachedBitmapUriFromShell(string fileSpec, SystemIconSize size)
        {
            if (!fileSpec.StartsWith(".") && !File.Exists(fileSpec))
                fileSpec = Path.GetExtension(fileSpec);

            string cacheFile = Path.Combine(CacheFolder, String.Join("_", fileSpec.Split(Path.GetInvalidFileNameChars())) + "." + size + ".png");
            if (!File.Exists(cacheFile))
            {
                Directory.CreateDirectory(CacheFolder);
                using (Icon icon = fileSpec.StartsWith(".") ? IconFromExtensionShell(fileSpec, size) : IconFromShell(fileSpec, size))
                using (Bitmap bitmap = icon.ToBitmap())
                {
                    bitmap.Save(cacheFile, ImageFormat.Png);
                }
            }

            return new Uri(cacheFile);
        }

        /// <summary>
        /// The picture file of an account ("DOMAIN\user" or "user"), or null when it has none.
        /// </summary>
        public static Uri GetUserTileImage(string userName)
        {
            var path = new StringBuilder(260);
            try
            {
                SHGetUserPicturePath(userName.Substring(userName.LastIndexOf('\\') + 1), 0, path, path.Capacity);
            }
            catch (Exception)
            {
                return null;
            }

            return new Uri(path.ToString());
        }

        /// <summary>
        /// Throws ArgumentException when the shell has no icon for the path.
        /// </summary>
        private static Icon GetIcon(string path, SystemIconSize size, uint flags)
        {
            var info = new SHFILEINFO();
            flags |= SHGFI_ICON | (size == SystemIconSize.Small ? SHGFI_SMALLICON : SHGFI_LARGEICON);
            SHGetFileInfo(path, FILE_ATTRIBUTE_NORMAL, ref info, (uint)Marshal.SizeOf(info), flags);

            // Icon.FromHandle doesn't own the handle, so the icon is copied before the handle is
            // destroyed.
            using (Icon icon = Icon.FromHandle(info.hIcon))
            {
                Icon copy = (Icon)icon.Clone();
                DestroyIcon(info.hIcon);
                return copy;
            }
        }
    }
}
