using Xamarin.Forms;

namespace CyriLio.Views;

/// <summary>
/// The card frame of the trial templates; everything they set is plain Frame.
/// </summary>
public class CrFrame : Frame
{
}
