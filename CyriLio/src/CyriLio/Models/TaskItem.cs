/*
 * Holds one checklist task's state for data binding. IsComplete, Title and IsRequired each keep
 * their value in a backing field. Each raises a change through BaseItem's OnPropertyChanged only
 * when the new value differs, so setting the same value again notifies nothing.
 */
using CyriLio.ViewModels.Items;

namespace CyriLio.Models;

/// <summary>One task of a checklist row (TaskItemTemplate): done or not, and whether it is required.</summary>
public class TaskItem : BaseItem
{
    private bool _isComplete;
    public bool IsComplete
    {
        get => _isComplete;
        set
        {
            if (_isComplete == value) return;
            _isComplete = value;
            OnPropertyChanged();
        }
    }

    private string _title;
    public string Title
    {
        get => _title;
        set
        {
            if (_title == value) return;
            _title = value;
            OnPropertyChanged();
        }
    }

    private bool _isRequired;
    public bool IsRequired
    {
        get => _isRequired;
        set
        {
            if (_isRequired == value) return;
            _isRequired = value;
            OnPropertyChanged();
        }
    }
}
