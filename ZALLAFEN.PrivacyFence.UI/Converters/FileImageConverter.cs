/*
 * Turns tiles, file types, programs and extensions into small shell icons as frozen WPF bitmaps.
 * For conversation items, the status gives a resource Uri and the process and file give icons.
 * Convert reduces each input to a path or extension string and passes it to
 * CreateBitmapSourceFromBitmap. That method normalises the string, returns a cached bitmap if
 * there is one, or fetches the icon through FileTypeImage, saves it as PNG in memory, decodes it
 * into a frozen bitmap and caches it. Any exception on the way is swallowed and yields
 * DependencyProperty.UnsetValue.
 */
using ZALLAFEN.PrivacyFence.Models;
using ZALLAFEN.PrivacyFence.UI.Models;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using System.Windows.Resources;

namespace ZALLAFEN.PrivacyFence.UI.Converters
{
    public class FileImageConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The catch below handles every failure in this block. An empty extension list makes
            // First throw, an empty string fails the first-character test, and a non-string
            // parameter fails its cast; each of these returns UnsetValue.
            try
            {
                // Tiles are tested before the model types they wrap. An ApplicationTile resolves
                // to its program's file name, and a FileTypeTile resolves to the first extension
                // of its file type.
                if (value is ApplicationTile)
                {
                    return CreateBitmapSourceFromBitmap(((ApplicationTile)value).Program.FileName);
                }

                if (value is FileTypeTile)
                {
                    return CreateBitmapSourceFromBitmap(((FileTypeTile)value).FileType.FileExtensions.First().Extension);
                }


                if (value is FileType)
                {
                    return CreateBitmapSourceFromBitmap(((FileType)value).FileExtensions.First().Extension);
                }

                if (value is Program)
                {
                    return CreateBitmapSourceFromBitmap(((Program)value).FileName);
                }

                if (value is FileExtension)
                {
                    return CreateBitmapSourceFromBitmap(((FileExtension)value).Extension);
                }

                // Takes the same parameter choices as ConversationItemImageConverter, but
                // "Process" and "File" produce bitmaps here and "User" produces no image.
                if (value is ConversationItem)
                {
                    switch ((string)parameter)
                    {
                        // Status
                        case "Status":
                            switch (((ConversationItem)value).Status)
                            {
                                case ConversationItem.Statuses.Allow:
                                    return new Uri("/PrivacyFenceUI;Component/Assets/Images/16x16/Submit-01-Green.png", UriKind.Relative);
                                case ConversationItem.Statuses.Block:
                                    return new Uri("/PrivacyFenceUI;Component/Assets/Images/16x16/Close-Red.png", UriKind.Relative);
                            }
                            break;

                        // Process
                        case "Process":
                            // get the program's file extension
                            return CreateBitmapSourceFromBitmap(((ConversationItem)value).ProcessName);

                        // File
                        case "File":
                            // get the file extension
                            return CreateBitmapSourceFromBitmap(System.IO.Path.GetExtension(((ConversationItem)value).FileName));

                        // User
                        case "User":
                            return DependencyProperty.UnsetValue;
                    }
                }
            }
            catch (Exception)
            {
                // failure
            }


            return DependencyProperty.UnsetValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return DependencyProperty.UnsetValue;
        }

        #endregion

        /// <summary>
        /// Static, so one cache is shared by every converter instance, and the shown code never
        /// removes entries. Keys are either an extension such as ".txt" or the path of an existing
        /// file.
        /// </summary>
        private static Dictionary<string, BitmapSource> BitmapCache = new Dictionary<string, BitmapSource>();

        /// <summary>
        /// A spec that does not start with a dot and names no existing file is reduced to its
        /// extension. For example, a missing "C:\Apps\tool.exe" becomes ".exe" and shares the
        /// extension icon, while an existing path keeps its own key and icon. A name without an
        /// extension becomes an empty string, and the first-character test below then throws.
        /// </summary>
        private BitmapSource CreateBitmapSourceFromBitmap(string fileSpec)
        {
            // is it a filespec?
            if (fileSpec[0] != '.' && !File.Exists(fileSpec))
            {
                // just get the file
                fileSpec = Path.GetExtension(fileSpec);
            }

            // already cached?
            if (BitmapCache.ContainsKey(fileSpec))
            {
                // return the cached bitmap
                return BitmapCache[fileSpec];
            }

            // determine if extension?
            Icon lIcon;
            // After the normalisation above, a leading dot means an extension and anything else is
            // an existing file path.
            if (fileSpec[0] == '.')
            {
                // not in cache, look it up by extension
                lIcon = FileTypeImage.IconFromExtensionShell(fileSpec, FileTypeImage.SystemIconSize.Small);
            }
            else
            {
                // not in cache, look it up by filespec
                lIcon = FileTypeImage.IconFromShell(fileSpec, FileTypeImage.SystemIconSize.Small);
            }

            // convert to bitmapsource; the icon and the bitmap are released once converted
            using (lIcon)
            using (Bitmap bmp = lIcon.ToBitmap())
            using (var memory = new MemoryStream())
            {
                // convert to source via memory
                bmp.Save(memory, ImageFormat.Png);

                // reset memory 
                memory.Seek(0, System.IO.SeekOrigin.Begin);

                // create a decoder
                BitmapDecoder lbmpDec = BitmapDecoder.Create(memory, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad);

                // take the single frame
                WriteableBitmap writeableImg = new System.Windows.Media.Imaging.WriteableBitmap(lbmpDec.Frames.Single());
                // Freezing makes the bitmap immutable and usable from any thread, which matters
                // because the same cached instance is returned to every later request for this
                // key.
                writeableImg.Freeze();

                // cache
                BitmapCache[fileSpec] = writeableImg;

                // return converted image
                return writeableImg;
            }
        }
    }
}
