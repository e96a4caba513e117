using System.Windows.Input;

namespace CyriLio.ViewModels.Items.SessionNotes;

/// <summary>
/// A row of a session note section (SessionNoteTappableSection): a tap opens the row's own page,
/// and the row is complete once that page gave it what it needs.
/// </summary>
public abstract class SessionNoteTappableItemViewModel : BaseItem
{
    protected SessionNoteTappableItemViewModel(string title, bool isRequired, Func<Task> tapped)
    {
        Title = title;
        IsRequired = isRequired;
        SectionTappedCommand = new CanExecuteCommand(tapped);
    }

    public string Title { get; }

    public bool IsRequired { get; }

    public abstract bool IsComplete { get; }

    public ICommand SectionTappedCommand { get; }
}

/// <summary>A titled list of rows, as SessionNoteTappableSection shows it.</summary>
public class SessionNoteTappableSectionViewModel
{
    public SessionNoteTappableSectionViewModel(string title, IEnumerable<SessionNoteTappableItemViewModel> items)
    {
        Title = title;
        SignatureItems = items.ToList();
    }

    public string Title { get; }

    public List<SessionNoteTappableItemViewModel> SignatureItems { get; }
}
