using System;
using System.Globalization;
using Xamarin.Forms;

namespace CyriLio.Converters;

/// <summary>
/// Changes the case of a string: parameter "Upper" or "Lower"; any other parameter leaves it as is.
/// </summary>
public class StringCaseConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        var text = value as string;
        if (text == null)
            return value;

        culture ??= CultureInfo.CurrentCulture;
        return (parameter as string) switch
        {
            "Upper" => text.ToUpper(culture),
            "Lower" => text.ToLower(culture),
            _ => text
        };
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
}
