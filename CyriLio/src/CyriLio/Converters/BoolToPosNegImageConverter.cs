using System;
using System.Globalization;
using Xamarin.Forms;

namespace CyriLio.Converters;

/// <summary>
/// bool? -> FontAwesome glyph: true is plus, false is minus, null is no glyph.
/// </summary>
public class BoolToPosNegImageConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => value switch
    {
        true => "\uF067",
        false => "\uF068",
        _ => string.Empty
    };

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
}
