// Stand-in for the Syncfusion.Core.XForms package's SfTextInputLayout (not served here): only what CyriLio sets.
// A hint label over an input view; the hint takes FocusedColor while the input has focus, else UnfocusedColor.
using Xamarin.Forms;

namespace Syncfusion.XForms.TextInputLayout
{
    [ContentProperty(nameof(InputView))]
    public class SfTextInputLayout : ContentView
    {
        public static readonly BindableProperty HintProperty = BindableProperty.Create(nameof(Hint), typeof(string),
            typeof(SfTextInputLayout), null, propertyChanged: (b, o, n) => ((SfTextInputLayout)b)._hint.Text = (string)n);

        public static readonly BindableProperty InputViewProperty = BindableProperty.Create(nameof(InputView), typeof(View),
            typeof(SfTextInputLayout), null, propertyChanged: (b, o, n) => ((SfTextInputLayout)b).OnInputViewChanged((View)o, (View)n));

        public static readonly BindableProperty FocusedColorProperty = BindableProperty.Create(nameof(FocusedColor), typeof(Color),
            typeof(SfTextInputLayout), Color.Default, propertyChanged: (b, o, n) => ((SfTextInputLayout)b).UpdateHintColor());

        public static readonly BindableProperty UnfocusedColorProperty = BindableProperty.Create(nameof(UnfocusedColor), typeof(Color),
            typeof(SfTextInputLayout), Color.Default, propertyChanged: (b, o, n) => ((SfTextInputLayout)b).UpdateHintColor());

        /// <summary>
        /// The hint is always a fixed 12-point label above the input here, whereas Syncfusion's
        /// layout floats it over an empty input and moves it up on focus.
        /// </summary>
        private readonly Label _hint = new Label { FontSize = 12 };
        private readonly StackLayout _stack = new StackLayout { Spacing = 0 };

        public SfTextInputLayout()
        {
            _stack.Children.Add(_hint);
            Content = _stack;
        }

        public string Hint
        {
            get => (string)GetValue(HintProperty);
            set => SetValue(HintProperty, value);
        }

        /// <summary>The input shown under the hint (an Entry, TimePicker...).</summary>
        public View InputView
        {
            get => (View)GetValue(InputViewProperty);
            set => SetValue(InputViewProperty, value);
        }

        public Color FocusedColor
        {
            get => (Color)GetValue(FocusedColorProperty);
            set => SetValue(FocusedColorProperty, value);
        }

        public Color UnfocusedColor
        {
            get => (Color)GetValue(UnfocusedColorProperty);
            set => SetValue(UnfocusedColorProperty, value);
        }

        private void OnInputViewChanged(View oldView, View newView)
        {
            if (oldView != null)
            {
                oldView.Focused -= OnFocusChanged;
                oldView.Unfocused -= OnFocusChanged;
                _stack.Children.Remove(oldView);
            }
            if (newView != null)
            {
                newView.Focused += OnFocusChanged;
                newView.Unfocused += OnFocusChanged;
                _stack.Children.Add(newView);
            }
            UpdateHintColor();
        }

        private void OnFocusChanged(object sender, FocusEventArgs e) => UpdateHintColor();

        /// <summary>
        /// Only the hint changes color here; in Syncfusion's control the focus colors also tint the
        /// input's border or underline.
        /// </summary>
        private void UpdateHintColor() => _hint.TextColor = InputView?.IsFocused == true ? FocusedColor : UnfocusedColor;
    }
}
