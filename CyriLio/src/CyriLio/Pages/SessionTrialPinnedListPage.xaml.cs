/*
 * Page that, while shown, scrolls its pinned list to a trial when a
 * SessionTrialPinnedListViewModel sends a "SCROLL_TO_TRIAL" message, and hides the on-screen
 * keyboard when the user starts dragging the list.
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
   public partial class SessionTrialPinnedListPage : ContentPage
   {
      #region Constructors

      public SessionTrialPinnedListPage()
      {
         InitializeComponent();
      }

      #endregion

      #region Methods

      protected override void OnAppearing()
      {
         base.OnAppearing();

         // A null source accepts this message from any sender of that view model type; the null
         // check skips scrolling if the list view is not set.
         MessagingCenter.Instance.Subscribe<SessionTrialPinnedListViewModel, BaseTrialViewModel>(this,
            "SCROLL_TO_TRIAL", (vm, trial) => { this.pinnedListView?.ScrollTo(trial); }, null);
      }

      protected override void OnDisappearing()
      {
         // Removing the subscription here, paired with OnAppearing, stops scroll messages from
         // being handled while the page is hidden.
         MessagingCenter.Instance
                        .Unsubscribe<SessionTrialPinnedListViewModel, BaseTrialViewModel>(this,
                                                                                          "SCROLL_TO_TRIAL");
         base.OnDisappearing();
      }

      #endregion

      #region Event Handlers

      private void PinnedListView_OnScrollStateChanged(object sender, ScrollStateChangedEventArgs e)
      {
         // Only the Dragging state hides the keyboard.
         if (e.ScrollState == ScrollState.Dragging)
         {
            DependencyService.Get<IKeyboardHelper>()
                             .HideKeyboard();
         }
      }

      #endregion
   }
}
