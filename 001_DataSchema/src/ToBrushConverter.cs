/*
 * Maps a bool to red for true and blue for false, for one-way bindings only.
 */
using System;
using System.Windows.Data;
using System.Windows.Media;

namespace DataSchema
{
    public class ToBrushConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Casting fails if value is null or not a bool.
            return (bool)value ? Brushes.Red : Brushes.Blue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
