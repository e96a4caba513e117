namespace CyriLio.Pages;

/// <summary>Arguments of an item-tap handler (Xamarin.Forms 5 has no ItemEventArgs).</summary>
public class ItemEventArgs : EventArgs
{
}
