namespace CyriLio.Pages;

/// <summary>Arguments of a row layout's property-change handler (Xamarin.Forms 5 has no such type).</summary>
public class BindableLayoutPropertyChangedEventArgs : EventArgs
{
}
