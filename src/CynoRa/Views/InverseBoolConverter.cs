/*
 * Negates a bound bool for one-way bindings. Any value that is not true, including null, converts
 * to true.
 */
using System.Globalization;
using System.Windows.Data;

namespace CynoRa.Views;

public class InverseBoolConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
        !(value is bool b && b);

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}
