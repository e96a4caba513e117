using System.Collections;
using System.Collections.Specialized;
using CyriLio.Models.Map;
using Xamarin.Forms.Maps;

namespace CyriLio.Views;

/// <summary>
/// The appointment map. A tap on a pin sends MAP_PAGE_MARKER_TAPPED with the appointment's CrPin
/// (the MapPins item the pin was made from); a tap on the map elsewhere sends it without a pin.
/// </summary>
public class CrMap : Xamarin.Forms.Maps.Map
{
    public const string MarkerTappedMessage = "MAP_PAGE_MARKER_TAPPED";

    public static readonly BindableProperty MapPinsProperty =
        BindableProperty.Create(nameof(MapPins), typeof(IEnumerable), typeof(CrMap));

    /// <summary>The appointments' pins, as the page model holds them.</summary>
    public IEnumerable MapPins
    {
        get => (IEnumerable)GetValue(MapPinsProperty);
        set => SetValue(MapPinsProperty, value);
    }

    private readonly List<Pin> _tappablePins = new List<Pin>();

    public CrMap()
    {
        ((INotifyCollectionChanged)Pins).CollectionChanged += OnPinsChanged;
        MapClicked += OnMapClicked;
    }

    /// <summary>Pins are remade whenever the items change, so every current pin is hooked anew.</summary>
    private void OnPinsChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        foreach (var pin in _tappablePins)
            pin.MarkerClicked -= OnMarkerClicked;
        _tappablePins.Clear();

        foreach (var pin in Pins)
        {
            pin.MarkerClicked += OnMarkerClicked;
            _tappablePins.Add(pin);
        }
    }

    private void OnMarkerClicked(object sender, PinClickedEventArgs e)
    {
        // The drawer of the map page shows the appointment instead of the info window.
        e.HideInfoWindow = true;

        var pin = (Pin)sender;
        var crPin = MapPins?.OfType<CrPin>().FirstOrDefault(p => ReferenceEquals(p, pin.BindingContext)) ?? pin as CrPin;
        if (crPin != null)
            MessagingCenter.Send<Xamarin.Forms.Maps.Map, CrPin>(this, MarkerTappedMessage, crPin);
    }

    private void OnMapClicked(object sender, MapClickedEventArgs e) =>
        MessagingCenter.Send<Xamarin.Forms.Maps.Map>(this, MarkerTappedMessage);
}
