namespace CyriLio.ViewModels.Items.SessionNotes;

/// <summary>
/// One saved session note on the appointment summary: its template and service as the title, and
/// its answers (the time range and the notes) as read-only items.
/// </summary>
public class SessionNoteSummaryGroupItemViewModel
{
    public SessionNoteSummaryGroupItemViewModel(string title, IEnumerable<BaseItem> items)
    {
        Title = title;
        Items = items.ToList();
    }

    public string Title { get; }

    public List<BaseItem> Items { get; }
}
