/*
 * One-way converter that picks an image for a ConversationItem, choosing the column by the string
 * parameter. "Status" yields a relative resource Uri to one of two packaged icons, for Allow and
 * Block. "Process" and "File" ask FileTypeImage for a cached shell icon at small size. "User" asks
 * it for the user's tile image. Any other input, parameter or status returns
 * DependencyProperty.UnsetValue.
 */
using ZALLAFEN.PrivacyFence.Models;
using System;
using System.Windows;
using System.Windows.Data;

namespace ZALLAFEN.PrivacyFence.UI.Converters
{
    public class ConversationItemImageConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Both type checks guard the casts below, so a null or non-string parameter returns
            // UnsetValue without throwing.
            if (value is ConversationItem && parameter is string)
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
                        // A status other than Allow or Block leaves this switch and ends at
                        // UnsetValue.
                        break;

                    // Process
                    case "Process":
                        // get the program's file extension
                        return FileTypeImage.CachedBitmapUriFromShell(((ConversationItem)value).ProcessName, FileTypeImage.SystemIconSize.Small);

                    // File
                    case "File":
                        // get the file extension
                        return FileTypeImage.CachedBitmapUriFromShell(System.IO.Path.GetExtension(((ConversationItem)value).FileName), FileTypeImage.SystemIconSize.Small);

                    // User
                    case "User":
                        return FileTypeImage.GetUserTileImage(((ConversationItem)value).UserName);
                }
            }

            // default
            return DependencyProperty.UnsetValue;
        }

        /// <summary>
        /// Converting back is not supported; UnsetValue tells the binding that no value was
        /// produced.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return DependencyProperty.UnsetValue;
        }

        #endregion
    }
}
