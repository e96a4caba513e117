/*
 * Extends the Xamarin.Forms.Maps Pin with bindable appointment details for the map page's drawer.
 * FullName, DurationForUi and HasAddress are computed getters with no storage of their own. The
 * change callbacks of their source properties, and the OnPropertyChanged override for the base
 * Address, raise their change notifications by hand.
 */
using Xamarin.Forms.Maps;

namespace CyriLio.Models.Map;

/// <summary>
/// A map pin for one appointment: the pin's position and address plus what the map page's drawer
/// shows about the appointment. FullName, DurationForUi and HasAddress follow the properties they
/// are made from.
/// </summary>
public class CrPin : Pin
{
    public static readonly BindableProperty AppointmentIdProperty =
        BindableProperty.Create(nameof(AppointmentId), typeof(int), typeof(CrPin), 0);

    public static readonly BindableProperty DayNameProperty =
        BindableProperty.Create(nameof(DayName), typeof(string), typeof(CrPin));

    /// <summary>Local start of the appointment.</summary>
    public static readonly BindableProperty StartTimeProperty =
        BindableProperty.Create(nameof(StartTime), typeof(DateTime), typeof(CrPin), default(DateTime));

    /// <summary>
    /// A new Duration raises a change for DurationForUi, so bound labels re-read its text.
    /// </summary>
    public static readonly BindableProperty DurationProperty =
        BindableProperty.Create(nameof(Duration), typeof(TimeSpan), typeof(CrPin), TimeSpan.Zero,
            propertyChanged: (b, o, n) => ((CrPin)b).OnPropertyChanged(nameof(DurationForUi)));

    /// <summary>
    /// The first and the last name part each raise a change for FullName, since FullName joins the
    /// two.
    /// </summary>
    public static readonly BindableProperty ClientFirstNameProperty =
        BindableProperty.Create(nameof(ClientFirstName), typeof(string), typeof(CrPin),
            propertyChanged: (b, o, n) => ((CrPin)b).OnPropertyChanged(nameof(FullName)));

    public static readonly BindableProperty ClientLastNameProperty =
        BindableProperty.Create(nameof(ClientLastName), typeof(string), typeof(CrPin),
            propertyChanged: (b, o, n) => ((CrPin)b).OnPropertyChanged(nameof(FullName)));

    public static readonly BindableProperty ImageUrlProperty =
        BindableProperty.Create(nameof(ImageUrl), typeof(string), typeof(CrPin));

    public static readonly BindableProperty EventNameProperty =
        BindableProperty.Create(nameof(EventName), typeof(string), typeof(CrPin));

    public int AppointmentId
    {
        get => (int)GetValue(AppointmentIdProperty);
        set => SetValue(AppointmentIdProperty, value);
    }

    public string DayName
    {
        get => (string)GetValue(DayNameProperty);
        set => SetValue(DayNameProperty, value);
    }

    public DateTime StartTime
    {
        get => (DateTime)GetValue(StartTimeProperty);
        set => SetValue(StartTimeProperty, value);
    }

    public TimeSpan Duration
    {
        get => (TimeSpan)GetValue(DurationProperty);
        set => SetValue(DurationProperty, value);
    }

    public string ClientFirstName
    {
        get => (string)GetValue(ClientFirstNameProperty);
        set => SetValue(ClientFirstNameProperty, value);
    }

    public string ClientLastName
    {
        get => (string)GetValue(ClientLastNameProperty);
        set => SetValue(ClientLastNameProperty, value);
    }

    /// <summary>The client's picture; null shows the placeholder.</summary>
    public string ImageUrl
    {
        get => (string)GetValue(ImageUrlProperty);
        set => SetValue(ImageUrlProperty, value);
    }

    public string EventName
    {
        get => (string)GetValue(EventNameProperty);
        set => SetValue(EventNameProperty, value);
    }

    /// <summary>
    /// Trim drops the joining space when a part is missing: a first name with a null last name
    /// gives the first name alone, and two nulls give an empty string.
    /// </summary>
    public string FullName => $"{ClientFirstName} {ClientLastName}".Trim();

    /// <summary>The length as the drawer shows it: "45 min", "2 hr", "1 hr 30 min".</summary>
    public string DurationForUi
    {
        get
        {
            // Whole hours come from TotalHours, so durations over a day keep counting hours;
            // Minutes is the minute part within the hour. For 135 minutes, hours is 2 and minutes
            // is 15, giving "2 hr 15 min"; for 26 hours it gives "26 hr".
            var hours = (int)Duration.TotalHours;
            var minutes = Duration.Minutes;
            // Under an hour the hour part is left out, and a zero Duration gives "0 min".
            if (hours == 0)
                return $"{minutes} min";
            return minutes == 0 ? $"{hours} hr" : $"{hours} hr {minutes} min";
        }
    }

    /// <summary>
    /// An address that is only whitespace counts as none.
    /// </summary>
    public bool HasAddress => !string.IsNullOrWhiteSpace(Address);

    /// <summary>
    /// Address is declared by Pin and has no change callback here, so HasAddress is re-announced
    /// from this override each time an Address change comes through.
    /// </summary>
    protected override void OnPropertyChanged(string propertyName = null)
    {
        base.OnPropertyChanged(propertyName);

        // Address is the base Pin's property.
        if (propertyName == nameof(Address))
            base.OnPropertyChanged(nameof(HasAddress));
    }
}
