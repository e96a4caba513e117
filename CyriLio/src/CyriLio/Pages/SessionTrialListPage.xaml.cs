/*
 * While visible, the page scrolls its list to a trial whenever the session trial list view model
 * sends the scroll message, and hides the keyboard when the user drags the list; the subscription
 * made on appearing is removed on disappearing.
 */
using CyriLio.Interfaces;
using CyriLio.ViewModels;
using CyriLio.ViewModels.Items.Trials;
using Syncfusion.ListView.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CyriLio.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SessionTrialListPage
    {
        public SessionTrialListPage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Places the trial at the top without animation; the null-conditional skips scrolling
            // when the list is unset.
            MessagingCenter.Instance.Subscribe<SessionTrialListViewModel, BaseTrialViewModel>(this, "SCROLL_TO_TRIAL",
                (vm, trial) => { netCollectionView?.ScrollTo(trial, Syncfusion.ListView.XForms.ScrollToPosition.Start, false); }, null);
        }

        protected override void OnDisappearing()
        {
            MessagingCenter.Instance.Unsubscribe<SessionTrialListViewModel, BaseTrialViewModel>(this, "SCROLL_TO_TRIAL");
            base.OnDisappearing();
        }

        private void NetCollectionView_OnScrollStateChanged(object sender, ScrollStateChangedEventArgs e)
        {
            // Other scroll states leave the keyboard as it is.
            if (e.ScrollState == ScrollState.Dragging)
            {
                DependencyService.Get<IKeyboardHelper>().HideKeyboard();
            }
        }
    }
}
