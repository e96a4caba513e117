using System;
using Xamarin.Forms;

namespace CyriLio.Behaviors;

/// <summary>
/// Turns the attached view once around when it is clicked (Button) or tapped (any other view),
/// e.g. the refresh icon; taps during a turn are ignored.
/// </summary>
public class RotateOnTapBehavior : Behavior<View>
{
    private TapGestureRecognizer _tapGesture;
    private bool _isRotating;

    protected override void OnAttachedTo(View view)
    {
        base.OnAttachedTo(view);
        if (view is Button button)
        {
            button.Clicked += OnTapped;
            return;
        }

        _tapGesture = new TapGestureRecognizer();
        _tapGesture.Tapped += OnTapped;
        view.GestureRecognizers.Add(_tapGesture);
    }

    protected override void OnDetachingFrom(View view)
    {
        if (view is Button button)
            button.Clicked -= OnTapped;
        else if (_tapGesture != null)
        {
            _tapGesture.Tapped -= OnTapped;
            view.GestureRecognizers.Remove(_tapGesture);
            _tapGesture = null;
        }

        base.OnDetachingFrom(view);
    }

    private async void OnTapped(object sender, EventArgs e)
    {
        if (_isRotating || !(sender is View view))
            return;

        _isRotating = true;
        try
        {
            await view.RelRotateTo(360, 500, Easing.CubicInOut);
        }
        finally
        {
            view.Rotation %= 360;
            _isRotating = false;
        }
    }
}
