using CyriLio.ViewModels.Items;

namespace CyriLio.Models;

/// <summary>
/// One row of the session page's index or tree: a goal area, which expands to the rows under it,
/// or a target, which opens the trial list at that target.
/// </summary>
public class SessionIndexTreeViewItemGroup : BaseItem
{
    /// <summary>Font glyph of the row's kind, shown as text.</summary>
    public string ImageSource { get; set; }

    public string Name { get; set; }

    /// <summary>Left padding grows with the row's depth in the tree.</summary>
    public Thickness CellPadding { get; set; }

    /// <summary>The target's local id (BundleItemModel.DbId); Guid.Empty for a goal area.</summary>
    public Guid BundleItemDbId { get; set; }

    /// <summary>The rows shown under this one while it is expanded.</summary>
    public List<SessionIndexTreeViewItemGroup> Children { get; } = new List<SessionIndexTreeViewItemGroup>();

    public bool ShowExpandableIcon => Children.Any();

    private bool _isExpanded;
    public bool IsExpanded
    {
        get => _isExpanded;
        set
        {
            if (_isExpanded == value) return;
            _isExpanded = value;
            OnPropertyChanged();
        }
    }
}
