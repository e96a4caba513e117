using System;
using System.Globalization;
using Xamarin.Forms;

namespace CyriLio.Converters;

/// <summary>
/// bool -> !bool (App resource "BoolInverter"). Anything that is not true counts as false.
/// </summary>
public class InverseBoolConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => !(value is true);

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => !(value is true);
}
