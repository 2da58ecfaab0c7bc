/*
 * Maps a changelog tag's text to a translucent background brush for XAML bindings.
 */
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace CynoRa.Views;

public class ChangelogTagBackgroundConverter : IValueConverter
{
    private static readonly SolidColorBrush RedBg = new(Color.FromArgb(102, 185, 28, 28));
    private static readonly SolidColorBrush HotBg = new(Color.FromArgb(115, 225, 29, 72));
    private static readonly SolidColorBrush GoldBg = new(Color.FromArgb(102, 202, 138, 4));
    private static readonly SolidColorBrush DefaultBg = new(Color.FromArgb(102, 127, 29, 29));

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Matching ignores case through ToUpperInvariant, and checks run in order, so a tag
        // containing both "HOT" and "BẢN VÁ" gets the hot brush. Null or non-string values get the
        // default brush.
        var tag = (value as string ?? "").ToUpperInvariant();
        if (tag.Contains("NÓNG") || tag.Contains("HOT")) return HotBg;
        if (tag.Contains("SỰ KIỆN") || tag.Contains("ƯU ĐÃI")) return GoldBg;
        if (tag.Contains("BẢN VÁ")) return RedBg;
        return DefaultBg;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}
