/*
 * Draws a rounded Frame around one centred Label as a chip, and turns a tap into a run of Command
 * with CommandParameter. Setting Text writes straight into the label, and each change of Selected
 * repaints the background, border and text colour through UpdateColors.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace CyriLio.Controls;

/// <summary>
/// A tappable chip (a prompt choice). A tap runs Command with CommandParameter; Selected == true
/// shows it filled, false or null shows it outlined (Selected is bound to a bool? IsPositive).
/// </summary>
public class CrChipButton : Frame
{
    public static readonly BindableProperty CommandProperty = BindableProperty.Create(
        nameof(Command), typeof(ICommand), typeof(CrChipButton));

    public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(
        nameof(CommandParameter), typeof(object), typeof(CrChipButton));

    public static readonly BindableProperty SelectedProperty = BindableProperty.Create(
        nameof(Selected), typeof(bool?), typeof(CrChipButton), null, propertyChanged: (b, o, n) => ((CrChipButton)b).UpdateColors());

    /// <summary>
    /// Each change copies the new value into _label.Text; the label is not bound to this property.
    /// </summary>
    public static readonly BindableProperty TextProperty = BindableProperty.Create(
        nameof(Text), typeof(string), typeof(CrChipButton), null, propertyChanged: (b, o, n) => ((CrChipButton)b)._label.Text = (string)n);

    private static readonly Color SelectedColor = Color.FromHex("#1F4E79");
    private static readonly Color UnselectedTextColor = Color.FromHex("#4A4A4A");

    private readonly Label _label;

    public CrChipButton()
    {
        CornerRadius = 16;
        HasShadow = false;
        Margin = new Thickness(4);
        Padding = new Thickness(14, 8);
        Content = _label = new Label { FontSize = 14, HorizontalTextAlignment = TextAlignment.Center, VerticalTextAlignment = TextAlignment.Center };

        var tap = new TapGestureRecognizer();
        tap.Tapped += (sender, e) =>
        {
            // A null Command gives null here, and null == true is false, so a chip without a
            // command ignores taps; a command whose CanExecute returns false is skipped too.
            if (Command?.CanExecute(CommandParameter) == true)
                Command.Execute(CommandParameter);
        };
        GestureRecognizers.Add(tap);

        // Selected starts at its default null, which raises no propertyChanged, so the unselected
        // colours are set here once; _label must already exist, which is why Content is built
        // first.
        UpdateColors();
    }

    public ICommand Command
    {
        get => (ICommand)GetValue(CommandProperty);
        set => SetValue(CommandProperty, value);
    }

    public object CommandParameter
    {
        get => GetValue(CommandParameterProperty);
        set => SetValue(CommandParameterProperty, value);
    }

    public bool? Selected
    {
        get => (bool?)GetValue(SelectedProperty);
        set => SetValue(SelectedProperty, value);
    }

    public string Text
    {
        get => (string)GetValue(TextProperty);
        set => SetValue(TextProperty, value);
    }

    private void UpdateColors()
    {
        // Only true counts as selected; false and null both give the white background, light grey
        // border and grey text.
        var selected = Selected == true;
        BackgroundColor = selected ? SelectedColor : Color.White;
        BorderColor = selected ? SelectedColor : Color.LightGray;
        _label.TextColor = selected ? Color.White : UnselectedTextColor;
    }
}
