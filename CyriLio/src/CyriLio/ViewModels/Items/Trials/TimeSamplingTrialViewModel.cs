using System.ComponentModel;
using System.Timers;
using System.Windows.Input;

namespace CyriLio.ViewModels.Items.Trials;

/// <summary>
/// Time sampling trial: the trial timer's span is cut into MaxIntervalCount intervals of
/// SingleIntervalDuration seconds, each answered correct or incorrect. While the timer runs, the
/// shown interval follows the elapsed time.
/// </summary>
public class TimeSamplingTrialViewModel : BaseTimeTrialViewModel
{
    private int _currentTrialNumber = 1;
    private int _lastElapsedIntervalNumber;
    private int _singleIntervalDuration;
    private int _maxIntervalCount;
    private List<TimeSampleTrialAnswer> _timeSampleIntervalResponses;
    private double _cellRotation;
    private bool _isExpandedView;
    private double _progressBarWidth;
    private ICommand _timeSamplingEyeTappedCommand;
    private ICommand _previousIntervalCommand;
    private ICommand _nextIntervalCommand;

    public TimeSamplingTrialViewModel(BundleItemModel bundle, ViewModelBase parentVm) : base(bundle, parentVm)
    {
    }

    /// <summary>1-based number of the interval shown; CurrentIntervalItem is its answer.</summary>
    public int CurrentTrialNumber
    {
        get => _currentTrialNumber;
        set
        {
            if (_currentTrialNumber == value)
                return;
            _currentTrialNumber = value;
            OnPropertyChanged(nameof(CurrentIntervalItem));
            OnPropertyChanged();
        }
    }

    public TimeSampleTrialAnswer CurrentIntervalItem => TimeSampleIntervalResponses?.FirstOrDefault(i => i.TrialNumber == CurrentTrialNumber);

    /// <summary>Length of one interval in seconds; 0 when the item has no intervals.</summary>
    public int SingleIntervalDuration
    {
        get => _singleIntervalDuration;
        set
        {
            if (_singleIntervalDuration == value)
                return;
            _singleIntervalDuration = value;
            OnPropertyChanged();
        }
    }

    public int MaxIntervalCount
    {
        get => _maxIntervalCount;
        set
        {
            if (_maxIntervalCount == value)
                return;
            _maxIntervalCount = value;
            OnPropertyChanged(nameof(TimeSampleCorrectValue));
            OnPropertyChanged();
        }
    }

    public List<TimeSampleTrialAnswer> TimeSampleIntervalResponses
    {
        get => _timeSampleIntervalResponses;
        set
        {
            if (Equals(_timeSampleIntervalResponses, value))
                return;

            // An answer changing its IsCorrect changes the share of correct intervals.
            _timeSampleIntervalResponses?.ForEach(i => i.PropertyChanged -= OnIntervalResponseChanged);
            _timeSampleIntervalResponses = value;
            _timeSampleIntervalResponses?.ForEach(i => i.PropertyChanged += OnIntervalResponseChanged);

            OnPropertyChanged(nameof(CurrentIntervalItem));
            OnPropertyChanged(nameof(TimeSampleCorrectValue));
            OnPropertyChanged();
        }
    }

    private void OnIntervalResponseChanged(object sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(TimeSampleTrialAnswer.IsCorrect))
            OnPropertyChanged(nameof(TimeSampleCorrectValue));
    }

    public double CellRotation
    {
        get => _cellRotation;
        set
        {
            if (_cellRotation == value)
                return;
            _cellRotation = value;
            OnPropertyChanged();
        }
    }

    /// <summary>True lists every interval; false shows the current one with previous/next.</summary>
    public bool IsExpandedView
    {
        get => _isExpandedView;
        set
        {
            if (_isExpandedView == value)
                return;
            _isExpandedView = value;
            OnPropertyChanged(nameof(TimeSamplingEyeTappedCommand));
            OnPropertyChanged();
        }
    }

    public double ProgressBarWidth
    {
        get => _progressBarWidth;
        set
        {
            if (_progressBarWidth == value)
                return;
            _progressBarWidth = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Percentage of the answered intervals marked correct: 3 correct of 4 answered gives 75, and
    /// nothing answered gives 0. The getter also sets ProgressBarWidth to the answered share of
    /// MaxIntervalCount, so 4 answered of 10 on a 360-wide screen gives 144.
    /// </summary>
    public decimal TimeSampleCorrectValue
    {
        get
        {
            decimal answered = TimeSampleIntervalResponses?.Count(i => i.IsCorrect != null) ?? 0;
            var value = answered > 0 ? TimeSampleIntervalResponses.Count(i => i.IsCorrect == true) / answered : 0;

            if (MaxIntervalCount > 0)
                ProgressBarWidth = Device.Info.ScaledScreenSize.Width * (double)(answered / MaxIntervalCount);

            return value * 100;
        }
    }

    /// <summary>
    /// After the base adds the second, moves to the interval the elapsed time has reached. It moves
    /// only when that interval changes, so an interval picked with previous/next stays shown until
    /// the time enters the next one.
    /// </summary>
    protected override void OnTimerElapsed(object sender, ElapsedEventArgs e)
    {
        base.OnTimerElapsed(sender, e);

        if (SingleIntervalDuration <= 0 || MaxIntervalCount <= 0)
            return;

        var elapsedIntervalNumber = Math.Min(MaxIntervalCount, (int)DurationSpan.TotalSeconds / SingleIntervalDuration + 1);
        if (elapsedIntervalNumber == _lastElapsedIntervalNumber)
            return;

        _lastElapsedIntervalNumber = elapsedIntervalNumber;
        CurrentTrialNumber = elapsedIntervalNumber;
    }

    public ICommand TimeSamplingEyeTappedCommand => _timeSamplingEyeTappedCommand ??= new CanExecuteCommand(() =>
    {
        IsExpandedView = !IsExpandedView;
        TrackTrialEyeTappedCommand("TimeSamplingTrialViewModel.TimeSamplingEyeTappedCommand", IsExpandedView);
    });

    public ICommand PreviousIntervalCommand => _previousIntervalCommand ??= new CanExecuteCommand(() =>
    {
        // Intervals are numbered from 1.
        if (CurrentTrialNumber <= 1)
            return;

        CurrentTrialNumber--;
    });

    public ICommand NextIntervalCommand => _nextIntervalCommand ??= new CanExecuteCommand(() =>
    {
        if (CurrentTrialNumber >= MaxIntervalCount)
            return;

        CurrentTrialNumber++;
    });
}
