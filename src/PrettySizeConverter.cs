using System;
using System.Globalization;
using System.Windows.Data;

namespace Recap
{
    /// <summary>
    /// Shows a byte count in ToPrettySize's form, such as "12.3 GB"; a null count shows as 0 B.
    /// </summary>
    public class PrettySizeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return System.Convert.ToUInt64(value).ToPrettySize(2);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
