// Stand-in for the FreshMvvm package (not served here): only what CyriLio calls.
// Navigation and alerts for a page model, done through its page's Navigation and alert methods.
using System.Threading.Tasks;
using Xamarin.Forms;

namespace FreshMvvm
{
    public interface IPageModelCoreMethods
    {
        Task PushPageModel<T>(object data, bool modal = false, bool animate = true) where T : FreshBasePageModel;
        Task PopPageModel(bool modal = false, bool animate = true);
        Task PushPageModelWithNewNavigation<T>(object data, bool animate = true) where T : FreshBasePageModel;
        Task<bool> DisplayAlert(string title, string message, string accept, string cancel);
        Task DisplayAlert(string title, string message, string cancel);
        Task<string> DisplayActionSheet(string title, string cancel, string destruction, params string[] buttons);
    }

    public class PageModelCoreMethods : IPageModelCoreMethods
    {
        private readonly Page _page;

        public PageModelCoreMethods(Page page)
        {
            _page = page;
        }

        /// <summary>
        /// Pushes onto the page's own Navigation and sets no PreviousPageModel, unlike FreshMvvm,
        /// which pushes through its navigation service and sets it.
        /// </summary>
        public Task PushPageModel<T>(object data, bool modal = false, bool animate = true) where T : FreshBasePageModel
        {
            var page = FreshPageModelResolver.ResolvePageModel(typeof(T), data);
            return modal ? _page.Navigation.PushModalAsync(page, animate) : _page.Navigation.PushAsync(page, animate);
        }

        public Task PopPageModel(bool modal = false, bool animate = true) =>
            modal ? _page.Navigation.PopModalAsync(animate) : _page.Navigation.PopAsync(animate);

        /// <summary>Shows the page model's page as the root of a new navigation stack, pushed modally.</summary>
        public Task PushPageModelWithNewNavigation<T>(object data, bool animate = true) where T : FreshBasePageModel
        {
            var page = FreshPageModelResolver.ResolvePageModel(typeof(T), data);
            return _page.Navigation.PushModalAsync(new FreshNavigationContainer(page), animate);
        }

        /// <summary>
        /// A null page throws here, while FreshMvvm returns false.
        /// </summary>
        public Task<bool> DisplayAlert(string title, string message, string accept, string cancel) =>
            _page.DisplayAlert(title, message, accept, cancel);

        public Task DisplayAlert(string title, string message, string cancel) =>
            _page.DisplayAlert(title, message, cancel);

        public Task<string> DisplayActionSheet(string title, string cancel, string destruction, params string[] buttons) =>
            _page.DisplayActionSheet(title, cancel, destruction, buttons);
    }
}
