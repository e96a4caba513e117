using CyriLio.Pages;
using CyriLio.ViewModels;
using FreshMvvm;

namespace CyriLio;

/// <summary>The entries of the main page's drawer menu.</summary>
public enum MenuItem
{
    /// <summary>The appointment list (AppointmentSearchPage); the session page returns to it.</summary>
    Epas,
    Map
}

/// <summary>
/// The main page: a drawer menu whose entries each show their screen, in a navigation stack of its own, as Detail.
/// </summary>
public class MainPage : CrMasterDetailPage
{
    private static readonly Dictionary<MenuItem, (string Title, Type PageModel)> MenuEntries = new()
    {
        [MenuItem.Epas] = ("Appointments", typeof(AppointmentSearchViewModel)),
        [MenuItem.Map] = (Resource.MapView, typeof(MapViewModel))
    };

    private readonly Dictionary<MenuItem, Button> _menuButtons = new();

    public static MainPage Instance { get; private set; }

    public MenuItem SelectedMenuItem { get; private set; }

    public MainPage()
    {
        Instance = this;

        var menu = new StackLayout { Padding = new Thickness(0, 20) };
        foreach (var entry in MenuEntries)
        {
            var item = entry.Key;
            var button = new Button { Text = entry.Value.Title, Command = new Command(() => SelectMenuItem(item)) };
            _menuButtons[item] = button;
            menu.Children.Add(button);
        }

        Master = new ContentPage { Title = "Menu", Content = menu };
        SelectMenuItem(MenuItem.Epas);
    }

    /// <summary>Shows the entry's screen as the root of a new navigation stack and closes the drawer.</summary>
    public void SelectMenuItem(MenuItem item)
    {
        SelectedMenuItem = item;
        var page = FreshPageModelResolver.ResolvePageModel(MenuEntries[item].PageModel, null);
        Detail = new FreshNavigationContainer(page);
        InvalidateDrawer();
    }

    /// <summary>Closes the drawer and marks the entry whose screen is shown.</summary>
    public void InvalidateDrawer()
    {
        IsPresented = false;
        foreach (var button in _menuButtons)
        {
            button.Value.FontAttributes = button.Key == SelectedMenuItem ? FontAttributes.Bold : FontAttributes.None;
        }
    }
}
