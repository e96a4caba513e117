// Stand-in for the FreshMvvm package (not served here): only what CyriLio calls.
// The page model base, and the resolver that pairs a page model with its page.
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace FreshMvvm
{
    public abstract class FreshBasePageModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>Navigation and alerts through this model's page; set by FreshPageModelResolver.</summary>
        public IPageModelCoreMethods CoreMethods { get; set; }

        public Page CurrentPage { get; set; }

        /// <summary>Called once, after the page is built and bound, with the data given to the push.</summary>
        public virtual void Init(object initData) { }

        protected virtual void ViewIsAppearing(object sender, EventArgs e) { }

        protected virtual void ViewIsDisappearing(object sender, EventArgs e) { }

        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        internal void Attach(Page page)
        {
            CurrentPage = page;
            CoreMethods = new PageModelCoreMethods(page);
            page.BindingContext = this;
            page.Appearing += ViewIsAppearing;
            page.Disappearing += ViewIsDisappearing;
        }
    }

    public static class FreshPageModelResolver
    {
        public static Page ResolvePageModel<T>(object initData) where T : FreshBasePageModel =>
            ResolvePageModel(typeof(T), initData);

        /// <summary>
        /// Builds the page model and its page through FreshIOC (a page constructor that takes the page model gets
        /// this instance), binds them, then calls Init(initData).
        /// </summary>
        public static Page ResolvePageModel(Type pageModelType, object initData)
        {
            var pageModel = (FreshBasePageModel)FreshIOC.Container.Resolve(pageModelType);
            var page = (Page)FreshIOC.Container.Create(GetPageType(pageModelType), pageModel);
            pageModel.Attach(page);
            pageModel.Init(initData);
            return page;
        }

        /// <summary>X.ViewModels.FooViewModel (or X.PageModels.FooPageModel) -> X.Pages.FooPage, in the same assembly.</summary>
        private static Type GetPageType(Type pageModelType)
        {
            var pageName = pageModelType.FullName.Replace("ViewModel", "Page").Replace("PageModel", "Page");
            return pageModelType.Assembly.GetType(pageName)
                   ?? throw new InvalidOperationException($"FreshPageModelResolver: no page {pageName} for {pageModelType.FullName}.");
        }
    }

    /// <summary>A NavigationPage that roots a page stack.</summary>
    public class FreshNavigationContainer : NavigationPage
    {
        public FreshNavigationContainer(Page root) : base(root)
        {
        }
    }
}
