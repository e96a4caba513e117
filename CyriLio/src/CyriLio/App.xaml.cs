/*
 * Sets up the Xamarin.Forms app. The constructor adds two shared resources: a list-item template,
 * and an implicit ContentPage style that puts every page inside an offline-banner grid. It then
 * registers services in FreshIOC and creates MainPage, so anything resolved from the container
 * while MainPage is built finds its registration. OnStart loads the current user and tells
 * ViewModelBase whether that sync worked. OnResume broadcasts a foreground message.
 */
using Bramenex.Api.Client.Proxies;
using CyriLio.Interfaces;
using CyriLio.Managers;
using CyriLio.ViewModels;
using CyriLio.Views;
using ElteFen.Core.Database;
using ElteFen.Core.Interfaces;
using FreshMvvm;
using Xamarin.Forms;

namespace CyriLio
{
    /// <summary>
    /// RegisterServices reads these fields once, when the proxies are created, so later changes do
    /// not reach the proxies already registered.
    /// </summary>
    public static class Config
    {
        public static string ApiKey = "API_KEY";
        public static string BackendServiceEndpoint = "BACKEND_SERVICE_ENDPOINT";
        public static string DatabasePath = "cyrilio.db";
    }

	public partial class App : Application
    {
        public App()
        {
            InitializeComponent();

            // The template reads FontAwesomeRegular, CrDarkGray and FramedListItem from the
            // application resources each time it is applied, not here, so those keys must exist by
            // then.
            Resources.Add("NavigationListItem", GetChevronListItemTemplate());
            // Every page shows the offline banner above its content while its page model asks for it.
            Resources.Add(new Style(typeof(ContentPage))
            {
                ApplyToDerivedTypes = true,
                Setters = { new Setter { Property = TemplatedPage.ControlTemplateProperty, Value = GetOfflineBannerTemplate() } }
            });

            RegisterServices();

            MainPage = new MainPage();
        }

        /// <summary>
        /// Only HttpRequestException is handled, and it is treated as a failed sync.
        /// </summary>
        protected override async void OnStart()
        {
            try
            {
                await FreshIOC.Container.Resolve<IUserManager>().LoadCurrentUserAsync();
                // Reached only after LoadCurrentUserAsync completes without throwing.
                ViewModelBase.ReportSync(true);
            }
            catch (System.Net.Http.HttpRequestException)
            {
                ViewModelBase.ReportSync(false);
            }
        }

        protected override void OnResume()
        {
            // Subscribers must subscribe with Application as the sender type and this exact
            // message string to receive it.
            MessagingCenter.Send<Application>(this, "APP_ENTERING_FOREGROUND");
        }

        /// <summary>The database, the backend's proxies from the settings, and the managers over them.</summary>
        private static void RegisterServices()
        {
            var container = FreshIOC.Container;
            // Each proxy is registered as an instance built here with the Config values.
            container.Register<IDatabaseProxy>(new DatabaseProxy(Config.DatabasePath));
            container.Register(new SessionProxy(Config.BackendServiceEndpoint, Config.ApiKey));
            container.Register(new AppointmentProxy(Config.BackendServiceEndpoint, Config.ApiKey));
            container.Register(new UserProxy(Config.BackendServiceEndpoint, Config.ApiKey));
            // The managers are registered by type, so the container builds them and fills their
            // constructors from the registrations.
            container.Register<IUserManager, UserManager>();
            container.Register<ISessionManager, SessionManager>();
            container.Register<ITrialTimerManager, TrialTimerManager>();
            container.Register<ISessionTimerManager, SessionTimerManager>();
            container.Register<ITrialManager, TrialManager>();
            container.Register<IGraphingManager, GraphingManager>();
            container.Register<IAppointmentManager, AppointmentManager>();
            container.Register<IDialogHelper, DialogHelper>();
        }

        #region Private Members

        private static ControlTemplate GetChevronListItemTemplate()
        {
            // The factory runs once for each templated item, so each item gets its own presenter
            // and label.
            return new ControlTemplate(() =>
            {
                var presenter = new ContentPresenter();
                // The item's own content goes in the star-width column, and the label takes the
                // fixed 25-unit column.
                Grid.SetColumn(presenter, 0);

                var chevron = new Label
                {
                    Text = "\uF054",
                    FontFamily = (string)Application.Current.Resources["FontAwesomeRegular"],
                    FontSize = 20,
                    TextColor = (Color)Application.Current.Resources["CrDarkGray"],
                    VerticalTextAlignment = TextAlignment.Center
                };
                Grid.SetColumn(chevron, 1);

                // Wrapping the grid in a ContentView that uses FramedListItem puts the two-column
                // row inside that frame template.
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
                // The binding looks upward for the nearest ancestor whose BindingContext is a
                // ViewModelBase. If none is found, FallbackValue false keeps the banner hidden.
                offlineBanner.SetBinding(
                    VisualElement.IsVisibleProperty,
                    new Binding(
                        "ShowOfflineBanner",
                        source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(ViewModelBase)))
                    {
                        FallbackValue = false
                    });

                var presenter = new ContentPresenter();
                Grid.SetRow(presenter, 1);

                // The banner's Auto row shrinks to nothing while the banner is hidden, and
                // RowSpacing 0 leaves no gap above the page content.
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
