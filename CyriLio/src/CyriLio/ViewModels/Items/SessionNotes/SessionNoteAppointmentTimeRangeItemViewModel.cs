namespace CyriLio.ViewModels.Items.SessionNotes;

/// <summary>
/// The time range a session note covers, as local times of the appointment's day. An end before the
/// start is an error.
/// </summary>
public class SessionNoteAppointmentTimeRangeItemViewModel : BaseItem
{
    private TimeSpan _startTime;
    private TimeSpan _endTime;

    public SessionNoteAppointmentTimeRangeItemViewModel(TimeSpan startTime, TimeSpan endTime, bool isRequired, bool isEditable)
    {
        _startTime = startTime;
        _endTime = endTime;
        IsRequired = isRequired;
        IsEditable = isEditable;
    }

    public bool IsRequired { get; }

    /// <summary>False shows the times without letting them change.</summary>
    public bool IsEditable { get; }

    public TimeSpan StartTime
    {
        get => _startTime;
        set
        {
            if (_startTime == value) return;
            _startTime = value;
            OnPropertyChanged();
            OnTimesChanged();
        }
    }

    public TimeSpan EndTime
    {
        get => _endTime;
        set
        {
            if (_endTime == value) return;
            _endTime = value;
            OnPropertyChanged();
            OnTimesChanged();
        }
    }

    public bool HasError => EndTime < StartTime;

    /// <summary>The length between the times, e.g. "1 hour 30 minutes"; nothing while HasError.</summary>
    public string DurationVerbose
    {
        get
        {
            if (HasError)
                return string.Empty;

            var duration = EndTime - StartTime;
            var hours = (int)duration.TotalHours;
            var minutes = duration.Minutes;
            var minutesText = $"{minutes} minute{(minutes == 1 ? "" : "s")}";
            if (hours == 0)
                return minutesText;

            var hoursText = $"{hours} hour{(hours == 1 ? "" : "s")}";
            return minutes == 0 ? hoursText : $"{hoursText} {minutesText}";
        }
    }

    private void OnTimesChanged()
    {
        OnPropertyChanged(nameof(HasError));
        OnPropertyChanged(nameof(DurationVerbose));
    }
}
