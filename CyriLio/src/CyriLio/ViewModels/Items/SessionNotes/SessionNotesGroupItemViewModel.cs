namespace CyriLio.ViewModels.Items.SessionNotes;

/// <summary>
/// One billing line of an appointment in the session notes list: its service as the title and the
/// note templates of that service as the group's items.
/// </summary>
public class SessionNotesGroupItemViewModel : ObservableCollection<SessionNotesListItemViewModel>
{
    public string Title { get; set; }

    /// <summary>The billing line's segment; saved notes are kept per segment.</summary>
    public int SegmentId { get; set; }

    /// <summary>The group itself, as the card template lists it.</summary>
    public ObservableCollection<SessionNotesListItemViewModel> SessionNotesItems => this;
}
