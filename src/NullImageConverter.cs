/*
 * Converts a bound value for an image: null stays null, a Stream passes through unchanged, and any
 * other value becomes a fixed resource path; converting back always throws NotSupportedException.
 */
namespace FenroRex
{
    using System;
    using System.Globalization;
    using System.IO;
    using System.Windows.Data;

    public class NullImageConverter : IValueConverter
    {
        #region Public Methods and Operators

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }

            if (value is Stream)
            {
                return value;
            }

            return @"/Resources/bg_content_whitearea.png";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
