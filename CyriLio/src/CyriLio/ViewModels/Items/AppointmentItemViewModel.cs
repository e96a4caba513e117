using System.Globalization;
using System.Windows.Input;
using Bramenex.Api.Client.Models;

namespace CyriLio.ViewModels.Items;

/// <summary>
/// One appointment in the appointment list, in local time, grouped under its day (GroupKey).
/// A tap opens the appointment's session.
/// </summary>
public class AppointmentItemViewModel : BaseItem
{
    public AppointmentItemViewModel(Appointment appointment, Func<AppointmentItemViewModel, Task> tapped)
    {
        Appointment = appointment;
        StartTime = appointment.StartUtc.ToLocalTime();
        EndTime = appointment.EndUtc.ToLocalTime();
        AppointmentTappedCommand = new CanExecuteCommand(() => tapped(this));
    }

    public Appointment Appointment { get; }

    public int EventId => Appointment.EventId;

    public int? SessionId => Appointment.SessionId;

    public bool HasSession => SessionId.HasValue;

    public string ClientName => $"{Appointment.ClientFirstName} {Appointment.ClientLastName}".Trim();

    public string EventName => Appointment.EventName;

    public string EventDescription => Appointment.EventDescription;

    public string Address => Appointment.Address;

    public bool IsFinal => Appointment.IsFinal;

    public DateTime StartTime { get; }

    public DateTime EndTime { get; }

    public string TimeRange => $"{StartTime.ToString("h:mm tt", CultureInfo.CurrentCulture)} - {EndTime.ToString("h:mm tt", CultureInfo.CurrentCulture)}";

    /// <summary>The appointment's day; the list groups by it.</summary>
    public string GroupKey => StartTime.ToString("dddd, MMMM d, yyyy", CultureInfo.CurrentCulture);

    /// <summary>True when the text is empty or found (ignoring case) in the client's name, the event or the address.</summary>
    public bool Matches(string searchText)
    {
        if (string.IsNullOrWhiteSpace(searchText))
            return true;

        var text = searchText.Trim();
        return new[] { ClientName, EventName, EventDescription, Address }
            .Any(field => field?.IndexOf(text, StringComparison.CurrentCultureIgnoreCase) >= 0);
    }

    public ICommand AppointmentTappedCommand { get; }
}
