using Xamarin.Forms;

namespace CyriLio.Pages;

/// <summary>
/// A row of the session index: a Grid whose background is a left-to-right gradient from
/// StartColor to EndColor, and whose CellPadding is its Padding.
/// </summary>
public class TappableLayout : Grid
{
    private Color _startColor = Color.Transparent;
    private Color _endColor = Color.Transparent;

    public Color StartColor
    {
        get => _startColor;
        set { _startColor = value; UpdateBackground(); }
    }

    public Color EndColor
    {
        get => _endColor;
        set { _endColor = value; UpdateBackground(); }
    }

    public Thickness CellPadding
    {
        get => Padding;
        set => Padding = value;
    }

    private void UpdateBackground() =>
        Background = new LinearGradientBrush(
            new GradientStopCollection { new GradientStop(_startColor, 0f), new GradientStop(_endColor, 1f) },
            new Point(0, 0), new Point(1, 0));
}
