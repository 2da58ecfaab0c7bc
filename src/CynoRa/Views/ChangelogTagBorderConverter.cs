/*
 * Maps a changelog tag's text to a border brush. It uses the same tag rules and order as the
 * background converter, so each tag's border matches its fill.
 */
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace CynoRa.Views;

public class ChangelogTagBorderConverter : IValueConverter
{
    private static readonly SolidColorBrush RedBorder = new(Color.FromArgb(153, 239, 68, 68));
    private static readonly SolidColorBrush HotBorder = new(Color.FromArgb(179, 244, 63, 94));
    private static readonly SolidColorBrush GoldBorder = new(Color.FromArgb(153, 234, 179, 8));
    private static readonly SolidColorBrush DefaultBorder = new(Color.FromArgb(128, 202, 138, 4));

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Null or non-string input becomes empty and returns the default border. "patch hot"
        // upper-cases to contain "HOT" and returns the hot border.
        var tag = (value as string ?? "").ToUpperInvariant();
        if (tag.Contains("NÓNG") || tag.Contains("HOT")) return HotBorder;
        if (tag.Contains("SỰ KIỆN") || tag.Contains("ƯU ĐÃI")) return GoldBorder;
        if (tag.Contains("BẢN VÁ")) return RedBorder;
        return DefaultBorder;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}
