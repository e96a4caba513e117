// Stand-in for the Acr.UserDialogs package (not served here): only what CyriLio calls.
// Confirmations go through the main page's DisplayAlert; loading state and toasts are kept for callers to see.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Acr.UserDialogs
{
    public class ConfirmConfig
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public string OkText { get; set; } = "Ok";
        public string CancelText { get; set; } = "Cancel";
    }

    public interface IUserDialogs
    {
        /// <summary>True between ShowLoading and HideLoading.</summary>
        bool IsLoading { get; }

        /// <summary>Every toast message shown, oldest first.</summary>
        IReadOnlyList<string> Toasts { get; }

        Task<bool> ConfirmAsync(ConfirmConfig config);
        void ShowLoading(string title = null);
        void HideLoading();
        void Toast(string message, TimeSpan? duration = null);
    }

    public static class UserDialogs
    {
        public static IUserDialogs Instance { get; set; } = new UserDialogsImplementation();
    }

    public class UserDialogsImplementation : IUserDialogs
    {
        private readonly List<string> _toasts = new List<string>();

        public bool IsLoading { get; private set; }

        public IReadOnlyList<string> Toasts
        {
            get { lock (_toasts) return _toasts.ToArray(); }
        }

        public Task<bool> ConfirmAsync(ConfirmConfig config) =>
            Application.Current.MainPage.DisplayAlert(config.Title, config.Message, config.OkText, config.CancelText);

        public void ShowLoading(string title = null)
        {
            IsLoading = true;
            Debug.WriteLine($"UserDialogs: loading {title}");
        }

        public void HideLoading() => IsLoading = false;

        public void Toast(string message, TimeSpan? duration = null)
        {
            lock (_toasts) _toasts.Add(message);
            Debug.WriteLine($"UserDialogs: toast {message}");
        }
    }
}
