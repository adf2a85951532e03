using System;
using System.Windows.Data;

namespace CalmeRia.AppBrowser
{
    /// <summary>
    /// Turns a module's ArchiveName into the address the app browser downloads its archive from.
    /// </summary>
    [ValueConversion(typeof(string), typeof(Uri))]
    public class ArchiveNameToUriConverter : IValueConverter
    {
        /// <summary>
        /// ModuleServer is concatenated directly with the page name, so it must end with "/".
        /// </summary>
        public object Convert(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            return new Uri(WindowAppBrowser.ModuleServer + "moduledownload.aspx?v=016&archivename=" + value);
        }

        /// <summary>
        /// Returns the value unchanged; there is no mapping from an address back to a name.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            return value;
        }
    }
}
