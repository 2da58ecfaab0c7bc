/*
 * Maps a changelog tag's text to a text brush, with the same case-insensitive, first-match-wins
 * tag rules as the background and border converters.
 */
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace CynoRa.Views;

public class ChangelogTagForegroundConverter : IValueConverter
{
    private static readonly SolidColorBrush RedFg = new(Color.FromRgb(252, 165, 165));
    private static readonly SolidColorBrush HotFg = new(Color.FromRgb(254, 205, 211));
    private static readonly SolidColorBrush GoldFg = new(Color.FromRgb(254, 240, 138));
    /// <summary>
    /// Same color as GoldFg, so event tags, offer tags and unmatched tags share one text color.
    /// </summary>
    private static readonly SolidColorBrush DefaultFg = new(Color.FromRgb(254, 240, 138));

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        var tag = (value as string ?? "").ToUpperInvariant();
        if (tag.Contains("NÓNG") || tag.Contains("HOT")) return HotFg;
        if (tag.Contains("SỰ KIỆN") || tag.Contains("ƯU ĐÃI")) return GoldFg;
        if (tag.Contains("BẢN VÁ")) return RedFg;
        return DefaultFg;
    }

    /// <summary>
    /// Bindings must be one-way; a write-back throws.
    /// </summary>
    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}
