/*
 * Holds one bindable graph-all row; its four backing-field properties raise PropertyChanged
 * through BaseItem, but only when a setter receives a different value.
 */
namespace CyriLio.ViewModels.Items;

/// <summary>
/// One target on the graph-all page: its title, the value collected so far, and whether it is
/// checked (and may be) for graphing.
/// </summary>
public class GraphAllItemViewModel : BaseItem
{
    /// <summary>
    /// These two are plain auto-properties that notify nothing, so a bound view does not see later
    /// changes to them.
    /// </summary>
    public int BundleItemId { get; set; }

    public int SortOrder { get; set; }

    private string _targetTitle;
    public string TargetTitle
    {
        get => _targetTitle;
        set
        {
            if (_targetTitle == value) return;
            _targetTitle = value;
            // CallerMemberName supplies "TargetTitle" as the property name, so no name is passed
            // here.
            OnPropertyChanged();
        }
    }

    private string _targetValue;
    public string TargetValue
    {
        get => _targetValue;
        set
        {
            if (_targetValue == value) return;
            _targetValue = value;
            OnPropertyChanged();
        }
    }

    private bool _targetCheckBoxEnabled;
    public bool TargetCheckBoxEnabled
    {
        get => _targetCheckBoxEnabled;
        set
        {
            if (_targetCheckBoxEnabled == value) return;
            _targetCheckBoxEnabled = value;
            OnPropertyChanged();
        }
    }

    private bool _targetIsChecked;
    public bool TargetIsChecked
    {
        get => _targetIsChecked;
        set
        {
            // Assigning the current value again, such as re-checking an already checked row,
            // raises no event.
            if (_targetIsChecked == value) return;
            _targetIsChecked = value;
            OnPropertyChanged();
        }
    }
}
