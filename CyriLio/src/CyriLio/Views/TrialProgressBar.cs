/*
 * Draws a fixed-width bar split into a filled and an empty grid column, with the rounded percent
 * as text beside it. A change to either bindable property calls UpdateBar. UpdateBar clamps
 * Percent to 0–100 and gives the two columns star widths of percent and 100 minus percent, so
 * their ratio is the fill. The bar sits in a star column of an outer grid, and the label sits in
 * an auto column.
 */
using System;
using Xamarin.Forms;

namespace CyriLio.Views;

/// <summary>
/// The progress bar of a trial card. The bar is ProgressBarWidth wide (the view models set it to
/// the share of trials answered, in units of the screen width) and filled to Percent (0-100, e.g.
/// percent correct), which the label beside it shows.
/// </summary>
public class TrialProgressBar : ContentView
{
    /// <summary>
    /// Default 0m; every change, including one made by a binding, re-runs UpdateBar.
    /// </summary>
    public static readonly BindableProperty PercentProperty = BindableProperty.Create(
        nameof(Percent), typeof(decimal), typeof(TrialProgressBar), 0m, propertyChanged: OnBarChanged);

    public static readonly BindableProperty ProgressBarWidthProperty = BindableProperty.Create(
        nameof(ProgressBarWidth), typeof(double), typeof(TrialProgressBar), 0d, propertyChanged: OnBarChanged);

    private readonly Grid _bar;
    /// <summary>
    /// Star widths act as weights: with Percent 30 the columns become 30* and 70*, so the green
    /// part covers 30% of the bar.
    /// </summary>
    private readonly ColumnDefinition _filledColumn = new ColumnDefinition { Width = new GridLength(0, GridUnitType.Star) };
    private readonly ColumnDefinition _emptyColumn = new ColumnDefinition { Width = new GridLength(100, GridUnitType.Star) };
    private readonly Label _percentLabel;

    public TrialProgressBar()
    {
        _bar = new Grid
        {
            ColumnSpacing = 0,
            HeightRequest = 8,
            HorizontalOptions = LayoutOptions.Start,
            VerticalOptions = LayoutOptions.Center,
            BackgroundColor = Color.FromHex("#E8E8ED"),
            ColumnDefinitions = { _filledColumn, _emptyColumn }
        };
        // The green box sits only in column 0, the filled column; the empty column shows the
        // grid's grey background.
        _bar.Children.Add(new BoxView { Color = Color.FromHex("#4CAF50") }, 0, 0);

        _percentLabel = new Label { FontSize = 13, VerticalTextAlignment = TextAlignment.Center };

        // Clipping keeps a bar whose WidthRequest exceeds the available space from drawing outside
        // the view.
        var layout = new Grid
        {
            ColumnSpacing = 8,
            IsClippedToBounds = true,
            ColumnDefinitions =
            {
                new ColumnDefinition { Width = GridLength.Star },
                new ColumnDefinition { Width = GridLength.Auto }
            }
        };
        layout.Children.Add(_bar, 0, 0);
        layout.Children.Add(_percentLabel, 1, 0);
        Content = layout;

        // Runs once at construction, so the label reads 0% and the bar is empty before any binding
        // sets a value.
        UpdateBar();
    }

    public decimal Percent
    {
        get => (decimal)GetValue(PercentProperty);
        set => SetValue(PercentProperty, value);
    }

    public double ProgressBarWidth
    {
        get => (double)GetValue(ProgressBarWidthProperty);
        set => SetValue(ProgressBarWidthProperty, value);
    }

    private static void OnBarChanged(BindableObject bindable, object oldValue, object newValue) =>
        ((TrialProgressBar)bindable).UpdateBar();

    private void UpdateBar()
    {
        // Clamping before the conversion keeps both star widths non-negative: Percent 120 gives
        // 100* and 0*, and -5 gives 0* and 100*.
        var percent = (double)Math.Max(0m, Math.Min(100m, Percent));
        _filledColumn.Width = new GridLength(percent, GridUnitType.Star);
        _emptyColumn.Width = new GridLength(100 - percent, GridUnitType.Star);
        // A negative width is treated as 0.
        _bar.WidthRequest = Math.Max(0d, ProgressBarWidth);
        // The "0" format rounds to whole numbers: 66.6 shows as 67%.
        _percentLabel.Text = $"{percent:0}%";
    }
}
