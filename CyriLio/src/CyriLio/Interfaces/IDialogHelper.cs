/*
 * Lets page models show a loading overlay and a yes/no confirm prompt without calling the dialog
 * library directly.
 */
using Acr.UserDialogs;

namespace CyriLio.Interfaces;

public interface IDialogHelper
{
    void ShowDialog(string message);
    void HideDialog();
    Task<bool> PromptWithResponse(ConfirmConfig config);
}
