namespace CyriLio.ViewModels.Items.SessionNotes;

/// <summary>The text notes of a session note; edited on the notes page, complete when not blank.</summary>
public class SessionNoteNotesItemViewModel : SessionNoteTappableItemViewModel
{
    private string _notes;

    public SessionNoteNotesItemViewModel(string title, string notes, bool isRequired, bool isReadOnly, Func<Task> tapped)
        : base(title, isRequired, tapped)
    {
        _notes = notes;
        IsReadOnly = isReadOnly;
    }

    public bool IsReadOnly { get; }

    public string Notes
    {
        get => _notes;
        set
        {
            if (_notes == value) return;
            _notes = value;
            OnPropertyChanged();
            OnPropertyChanged(nameof(IsComplete));
        }
    }

    public override bool IsComplete => !string.IsNullOrWhiteSpace(Notes);
}
