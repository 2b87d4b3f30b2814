/*
 * Value converter that upper-cases a string with the binding culture; null passes through as null,
 * while a non-string value throws on the cast.
 */
using System;
using System.Globalization;
using Xamarin.Forms;
namespace welviTec.Helpers
{
    public class UppercaseConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return ((string)value)?.ToUpper(culture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) =>
            ((string)value)?.ToUpper(culture);
    }
}
