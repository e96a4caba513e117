/*
 * Keeps a signature pad and a provider picker in step with a SessionNoteSignatureViewModel set as
 * the page's binding context. When the context is set, the view model gets a delegate that reads
 * the pad's live points; on appearing, saved points are put back on the pad. OnPointsChange copies
 * the points back and recomputes HasSignature. Changing from one provider to another while a
 * signature exists, or clearing while both are set, asks for confirmation through the injected
 * dialog helper before the pad is wiped. A stored last-accepted index lets a declined picker
 * change be rolled back.
 */
using CyriLio.Interfaces;
using CyriLio.Resources;
using CyriLio.ViewModels;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CyriLio.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SessionNoteSignaturePage : ContentPage
    {
        /// <summary>
        /// Last accepted picker index, -1 while no provider is chosen, used to detect a real change
        /// and to revert a declined one.
        /// </summary>
        private int _providerPickerCurrentSelectedIndex = -1;

        /// <summary>
        /// Raises a property change only when the stored index really differs.
        /// </summary>
        private int ProviderPickerCurrentSelectedIndex
        {
            get => _providerPickerCurrentSelectedIndex;
            set
            {
                if (_providerPickerCurrentSelectedIndex == value) return;

                _providerPickerCurrentSelectedIndex = value;
                OnPropertyChanged(nameof(ProviderPickerCurrentSelectedIndex));
            }
        }

        private readonly IDialogHelper _dialogHelper;

        public SessionNoteSignaturePage(IDialogHelper dialogHelper)
        {
            InitializeComponent();
            _dialogHelper = dialogHelper;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Restores only when the view model holds saved points. HasSignature then goes through
            // the delegate set in OnBindingContextChanged.
            if (BindingContext is SessionNoteSignatureViewModel viewModel && viewModel.Points != null)
            {
                SignaturePad.Points = viewModel.Points;
                viewModel.HasSignature = viewModel.GetSignaturePoints.Invoke()?.Any() == true;
            }
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            if (BindingContext is SessionNoteSignatureViewModel viewModel)
            {
                // The view model reads the pad through this delegate on demand. A null or empty
                // result makes HasSignature false, because ?.Any() gives null or false and the
                // result is compared to true.
                viewModel.GetSignaturePoints = () => SignaturePad.Points;
                viewModel.HasSignature = viewModel.GetSignaturePoints.Invoke()?.Any() == true;
            }
        }

        private void OnPointsChange(object sender, EventArgs e)
        {
            if (BindingContext is SessionNoteSignatureViewModel viewModel)
            {
                // Saving the points here lets OnAppearing put them back on the pad when the page
                // is shown again.
                viewModel.Points = SignaturePad.Points;
                viewModel.HasSignature = viewModel.GetSignaturePoints.Invoke()?.Any() == true;
            }
        }

        private async void ClearButton_Pressed(object sender, EventArgs e)
        {
            if (BindingContext is SessionNoteSignatureViewModel viewModel)
            {
                // If there is a signature and a provider is chosen, both are cleared only after
                // confirmation. With no signature, the picker is reset without a prompt. If no
                // provider is chosen, nothing changes, even when a signature exists.
                if (viewModel.HasSignature && ProviderPicker.SelectedIndex != -1)
                {
                    var response =
                        await _dialogHelper.PromptWithResponse(new Acr.UserDialogs.ConfirmConfig
                        {
                            Title = Resource.ClearNameAndSignature,
                            Message = Resource.ClearingTheParticipantNameWillAlsoClearTheirSignature,
                            OkText = Resource.ClearBoth,
                            CancelText = Resource.Cancel
                        });
                    // Declining leaves both the picker and the signature as they were.
                    if (response)
                    {
                        // The handler asks nothing for -1, so this raises no second prompt.
                        ProviderPicker.SelectedIndex = -1;
                        SignaturePad.Clear();
                    }
                }
                else if (ProviderPicker.SelectedIndex != -1)
                    ProviderPicker.SelectedIndex = -1;
            }
        }

        /// <summary>
        /// Example with stored index 2, a signature present, and the user picking 5: the prompt
        /// appears. OK stores 5 and clears the pad. Cancel sets the picker back to 2, which
        /// re-enters this handler, where 2 equals the stored index, so nothing more happens. A
        /// first pick from -1 is stored without a prompt.
        /// </summary>
        private async void ProviderPicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (BindingContext is SessionNoteSignatureViewModel viewModel)
            {
                // Prompt only when a signature would be lost and the index really moved from one
                // provider to another; -1 comes from clearing and is handled by ClearButton_Pressed.
                if (viewModel.HasSignature && ProviderPicker.SelectedIndex != -1 && ProviderPickerCurrentSelectedIndex != -1
                && ProviderPicker.SelectedIndex != ProviderPickerCurrentSelectedIndex)
                {
                    var response =
                        await _dialogHelper.PromptWithResponse(new Acr.UserDialogs.ConfirmConfig
                        {
                            Title = Resource.ClearSignature,
                            Message = Resource.ChangingTheParticipantNameWillClearTheirSignature,
                            OkText = Resource.ChangeAndClear,
                            CancelText = Resource.Cancel
                        });
                    // On confirmation, the new index becomes the accepted one before the pad is
                    // cleared, and unfocusing closes the picker.
                    if (response)
                    {
                        ProviderPickerCurrentSelectedIndex = ProviderPicker.SelectedIndex;
                        ((Picker)sender)?.Unfocus();
                        SignaturePad.Clear();
                    }
                    else
                        ProviderPicker.SelectedIndex = ProviderPickerCurrentSelectedIndex;
                }
                else if (ProviderPicker.SelectedIndex != ProviderPickerCurrentSelectedIndex)
                    ProviderPickerCurrentSelectedIndex = ProviderPicker.SelectedIndex;
            }
        }
    }
}
