using System.Windows.Input;

namespace CyriLio.ViewModels.Items.SessionNotes;

/// <summary>
/// One note template of a billing line. RequiredInfoComplete is true once a response is saved for
/// it; a tap sends SESSION_NOTE_SELECTED so the list opens the note.
/// </summary>
public class SessionNotesListItemViewModel : BaseItem
{
    private bool _requiredInfoComplete;

    public SessionNotesListItemViewModel(string templateId, string title, string description, bool isRequired, int segmentId,
        bool requiredInfoComplete)
    {
        TemplateId = templateId;
        Title = title;
        Description = description;
        IsRequired = isRequired;
        SegmentId = segmentId;
        _requiredInfoComplete = requiredInfoComplete;

        SessionNoteListItemTappedCommand = new Command(() => MessagingCenter.Send(this, "SESSION_NOTE_SELECTED"));
    }

    public string TemplateId { get; }

    public int SegmentId { get; }

    public string Title { get; }

    public string Description { get; }

    public bool HasDescription => !string.IsNullOrWhiteSpace(Description);

    public bool IsRequired { get; }

    public bool RequiredInfoComplete
    {
        get => _requiredInfoComplete;
        set
        {
            if (_requiredInfoComplete == value) return;
            _requiredInfoComplete = value;
            OnPropertyChanged();
        }
    }

    public ICommand SessionNoteListItemTappedCommand { get; }
}
