/*
 * Makes a frozen WPF image for a launcher entry. An existing picture file gets a thumbnail decoded
 * 64 pixels wide. Anything else gets the icon the Windows shell reports for the path, or for the
 * .url extension when the entry is a web address with no file behind it. The shell hands back an
 * icon handle, which is turned into a bitmap and then released. Any exception along the way yields
 * null.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace ORSMPad
{
    public static class IconExtractor
    {
        private static readonly string[] ImageExtensions = { ".png", ".jpg", ".jpeg", ".bmp", ".gif" };

        /// <summary>
        /// The sequential Unicode layout makes Marshal.SizeOf and the fixed 260- and 80-character
        /// buffers match what the shell writes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct SHFILEINFO
        {
            public IntPtr hIcon;
            public int iIcon;
            public uint dwAttributes;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)] public string szDisplayName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)] public string szTypeName;
        }

        /// <summary>
        /// These flags are combined into uFlags below; SHGFI_LARGEICON is zero, so it adds nothing
        /// to the sum and only names the default size.
        /// </summary>
        private const uint SHGFI_ICON = 0x100;
        private const uint SHGFI_LARGEICON = 0x0;
        private const uint SHGFI_USEFILEATTRIBUTES = 0x10;
        private const uint FILE_ATTRIBUTE_NORMAL = 0x80;

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr SHGetFileInfo(string pszPath, uint dwFileAttributes, ref SHFILEINFO psfi, uint cbFileInfo, uint uFlags);

        [DllImport("user32.dll")]
        private static extern bool DestroyIcon(IntPtr hIcon);

        /// <summary>
        /// A thumbnail for an existing picture, else the shell icon of the file, folder, program or
        /// URL, frozen so any thread may use it. Null for a blank item or when no icon can be had.
        /// </summary>
        public static ImageSource? GetIconOrThumbnail(string path, ItemType type)
        {
            if (type == ItemType.Blank || string.IsNullOrEmpty(path)) return null;
            try
            {
                if (File.Exists(path) && ImageExtensions.Contains(Path.GetExtension(path).ToLowerInvariant()))
                {
                    var thumbnail = new BitmapImage();
                    thumbnail.BeginInit();
                    thumbnail.UriSource = new Uri(path);
                    // Decoding straight to 64 pixels wide keeps memory small, and the height
                    // follows the aspect ratio.
                    thumbnail.DecodePixelWidth = 64;
                    // OnLoad reads the whole file during EndInit, so the picture is not held open
                    // afterwards.
                    thumbnail.CacheOption = BitmapCacheOption.OnLoad;
                    thumbnail.EndInit();
                    thumbnail.Freeze();
                    return thumbnail;
                }

                // A web address has no file to ask about, so the shell is asked for the icon of a .url file.
                bool isWebAddress = type == ItemType.Url && !File.Exists(path);
                var info = new SHFILEINFO();
                // With SHGFI_USEFILEATTRIBUTES the shell does not touch the disk and goes by the
                // extension and FILE_ATTRIBUTE_NORMAL alone.
                SHGetFileInfo(isWebAddress ? ".url" : path, FILE_ATTRIBUTE_NORMAL, ref info, (uint)Marshal.SizeOf(info),
                    SHGFI_ICON | SHGFI_LARGEICON | (isWebAddress ? SHGFI_USEFILEATTRIBUTES : 0));
                if (info.hIcon == IntPtr.Zero) return null;
                try
                {
                    var icon = Imaging.CreateBitmapSourceFromHIcon(info.hIcon, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                    icon.Freeze();
                    return icon;
                }
                finally
                {
                    // SHGetFileInfo gives ownership of the handle to the caller, so it is released
                    // once the bitmap is made, even when conversion throws.
                    DestroyIcon(info.hIcon);
                }
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
