using Bramenex.Api.Client.Enums;

namespace CyriLio.ViewModels.Items.SessionNotes;

/// <summary>
/// One signature of a session note: who signs (the client by name, a provider picked from the
/// list) and the pad's strokes. Complete when it has both a name and strokes.
/// </summary>
public class SessionNoteSignatureItemViewModel : SessionNoteTappableItemViewModel
{
    private string _name;
    private int? _contactId;
    private List<Point> _points = new List<Point>();

    public SessionNoteSignatureItemViewModel(string title, ContactType signerType, bool isRequired, Func<Task> tapped)
        : base(title, isRequired, tapped)
    {
        SignerType = signerType;
    }

    public ContactType SignerType { get; }

    public string Name
    {
        get => _name;
        set
        {
            if (_name == value) return;
            _name = value;
            OnPropertyChanged();
            OnPropertyChanged(nameof(IsComplete));
        }
    }

    /// <summary>The provider's contact; null for the client.</summary>
    public int? ContactId
    {
        get => _contactId;
        set
        {
            if (_contactId == value) return;
            _contactId = value;
            OnPropertyChanged();
        }
    }

    public List<Point> Points
    {
        get => _points;
        set
        {
            _points = value ?? new List<Point>();
            OnPropertyChanged();
            OnPropertyChanged(nameof(IsComplete));
        }
    }

    public override bool IsComplete => !string.IsNullOrWhiteSpace(Name) && Points.Any();
}
