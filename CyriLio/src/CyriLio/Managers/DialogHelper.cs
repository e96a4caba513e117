/*
 * Implements IDialogHelper on the shared UserDialogs instance. The loading overlay is shown and
 * hidden by separate calls, and the confirm dialog's answer is the returned bool.
 */
using Acr.UserDialogs;
using CyriLio.Interfaces;

namespace CyriLio.Managers
{
    public class DialogHelper : IDialogHelper
    {
        public void ShowDialog(string message) => UserDialogs.Instance.ShowLoading(message);

        public void HideDialog() => UserDialogs.Instance.HideLoading();

        public Task<bool> PromptWithResponse(ConfirmConfig config) => UserDialogs.Instance.ConfirmAsync(config);
    }
}
