/*
 * Value converter that inverts a bool in both directions, so a view can show an element exactly
 * when a flag is false.
 */
using System;
using System.Globalization;
using Xamarin.Forms;


namespace welviTec.Helpers
{
    public class BooleanNegationConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(bool)value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(bool)value;
        }
    }
}
