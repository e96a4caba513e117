using CyriLio.ViewModels;
using CyriLio.Views;
using Xamarin.Forms;

namespace CyriLio
{
    public static class Config
    {
        public static string ApiKey = "API_KEY";
        public static string BackendServiceEndpoint = "BACKEND_SERVICE_ENDPOINT";
    }

	public partial class App : Application
    {
        #region Private Members

        private static ControlTemplate GetChevronListItemTemplate()
        {
            return new ControlTemplate(() =>
            {
                var presenter = new ContentPresenter();
                Grid.SetColumn(presenter, 0);

                // Font and color come from app resources when each row is built, so a missing key
                // throws there.
                var chevron = new Label
                {
                    Text = "\uF054",
                    FontFamily = (string)Application.Current.Resources["FontAwesomeRegular"],
                    FontSize = 20,
                    TextColor = (Color)Application.Current.Resources["CrDarkGray"],
                    VerticalTextAlignment = TextAlignment.Center
                };
                Grid.SetColumn(chevron, 1);

                // Wraps the row in the FramedListItem template; the star column takes all width
                // left after the 25-unit chevron column.
                return new ContentView
                {
                    ControlTemplate = (ControlTemplate)Application.Current.Resources["FramedListItem"],
                    Content = new Grid
                    {
                        ColumnDefinitions = new ColumnDefinitionCollection()
                        {
                            new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star)},
                            new ColumnDefinition {Width = new GridLength(25, GridUnitType.Absolute)}
                        },
                        Children =
                        {
                            presenter,
                            chevron
                        }
                    }
                };
            });
        }

        private static ControlTemplate GetOfflineBannerTemplate()
        {
            return new ControlTemplate(() =>
            {
                var offlineBanner = new OfflineBannerView();
                Grid.SetRow(offlineBanner, 0);
                // Looks up ShowOfflineBanner on the nearest ancestor whose BindingContext is a
                // ViewModelBase, not on the banner's own context.
                offlineBanner.SetBinding(
                    VisualElement.IsVisibleProperty,
                    new Binding(
                        "ShowOfflineBanner",
                        source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(ViewModelBase)))
                    {
                        // Keeps the banner hidden when no ancestor ViewModelBase binding context
                        // is found or the property can't be resolved.
                        FallbackValue = false
                    });

                var presenter = new ContentPresenter();
                Grid.SetRow(presenter, 1);

                // The Auto row collapses while the banner is hidden, and zero RowSpacing leaves no
                // gap above the content.
                return new Grid
                {
                    RowSpacing = 0,
                    RowDefinitions = new RowDefinitionCollection()
                    {
                        new RowDefinition {Height = GridLength.Auto},
                        new RowDefinition {Height = new GridLength(1, GridUnitType.Star)}
                    },
                    Children =
                    {
                        offlineBanner,
                        presenter
                    }
                };
            });
        }

        #endregion
    }
}
