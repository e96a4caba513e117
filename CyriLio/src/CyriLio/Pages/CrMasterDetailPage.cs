using Xamarin.Forms;

namespace CyriLio.Pages;

/// <summary>
/// The app's master-detail page: the drawer menu as Master, the chosen screen's navigation stack as Detail.
/// </summary>
#pragma warning disable CS0618 // MasterDetailPage is what the pages cast Application.MainPage to.
public class CrMasterDetailPage : MasterDetailPage
{
}
#pragma warning restore CS0618
