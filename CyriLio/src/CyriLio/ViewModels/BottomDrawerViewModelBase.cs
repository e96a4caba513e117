using System.Windows.Input;

namespace CyriLio.ViewModels;

/// <summary>
/// A page with a bottom drawer of options (BottomDrawerHeaderView over BottomDrawerContentView).
/// OpenBottomDrawer loads the options and opens it; tapping one closes it and hands its title to
/// BottomDrawerOptionSelected.
/// </summary>
public abstract class BottomDrawerViewModelBase : ViewModelBase
{
    public BottomDrawerViewModelBase(bool hideOfflineBanner, bool drawerGestureEnabled) : base(hideOfflineBanner, drawerGestureEnabled)
    {
    }

    private bool _bottomDrawerIsOpen;
    public bool BottomDrawerIsOpen
    {
        get => _bottomDrawerIsOpen;
        set
        {
            if (_bottomDrawerIsOpen == value)
                return;
            _bottomDrawerIsOpen = value;
            RaisePropertyChanged(nameof(BottomDrawerIsOpen));
        }
    }

    private string _bottomDrawerTitle;
    public string BottomDrawerTitle
    {
        get => _bottomDrawerTitle;
        private set
        {
            if (_bottomDrawerTitle == value)
                return;
            _bottomDrawerTitle = value;
            RaisePropertyChanged(nameof(BottomDrawerTitle));
        }
    }

    private IEnumerable<BottomDrawerOption> _bottomDrawerOptions = Enumerable.Empty<BottomDrawerOption>();
    public IEnumerable<BottomDrawerOption> BottomDrawerOptions
    {
        get => _bottomDrawerOptions;
        private set
        {
            _bottomDrawerOptions = value;
            RaisePropertyChanged(nameof(BottomDrawerOptions));
        }
    }

    public void OpenBottomDrawer(string title)
    {
        BottomDrawerTitle = title;
        BottomDrawerOptions = GetBottomDrawerOptions()?.ToList() ?? new List<BottomDrawerOption>();
        BottomDrawerIsOpen = true;
    }

    private ICommand _bottomDrawerOptionTappedCommand;
    /// <summary>Takes the tapped BottomDrawerOption; anything else is ignored.</summary>
    public ICommand BottomDrawerOptionTappedCommand => _bottomDrawerOptionTappedCommand ??= new CanExecuteCommand(async parameter =>
    {
        if (parameter is not BottomDrawerOption option)
            return;

        BottomDrawerIsOpen = false;
        await BottomDrawerOptionSelected(option.Title);
    });

    protected virtual IEnumerable<BottomDrawerOption> GetBottomDrawerOptions() => Enumerable.Empty<BottomDrawerOption>();

    protected virtual Task BottomDrawerOptionSelected(string option) => Task.CompletedTask;
}

/// <summary>One row of the bottom drawer: an icon glyph and the title handed to the selection.</summary>
public class BottomDrawerOption
{
    public string Icon { get; set; }
    public string Title { get; set; }
}
