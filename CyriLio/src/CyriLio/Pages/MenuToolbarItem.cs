using Xamarin.Forms;

namespace CyriLio.Pages;

/// <summary>
/// The toolbar's menu button: a tap opens the main page's drawer.
/// </summary>
public class MenuToolbarItem : ToolbarItem
{
    public MenuToolbarItem(Page page)
    {
        object fontFamily = null;
        Application.Current?.Resources.TryGetValue("FontAwesomeSolid", out fontFamily);

        Text = "Menu";
        IconImageSource = new FontImageSource { Glyph = "\uF0C9", FontFamily = fontFamily as string };
        Command = new Command(() => CyriLio.MainPage.Instance.IsPresented = true);
    }
}
