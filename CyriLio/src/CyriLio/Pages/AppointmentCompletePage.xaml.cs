/*
 * Builds the appointment summary page in code rather than XAML. It first registers local styles
 * and a template selector. It then lays out a three-row grid: a header with the worked duration
 * and start/end time pickers, a scrolling body with client, signature and session-note cards, and
 * a fixed-height footer with cancel and confirm buttons. Every dynamic value comes from a binding
 * path on a binding context that this code never sets. The helper methods build the repeated
 * pieces and look up resources through FindStaticResource.
 */
using CyriLio.Resources;
using CyriLio.ViewModels;
using CyriLio.Views;
using CyriLio.Views.Templates.TemplateSelectors;
using Syncfusion.XForms.TextInputLayout;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CyriLio.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AppointmentCompletePage : ContentPage
    {
        /// <summary>
        /// The whole visual tree exists once the constructor returns, but the bindings show nothing
        /// until a BindingContext is assigned from outside.
        /// </summary>
        public AppointmentCompletePage()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Resources is assigned before anything else so that later FindStaticResource calls can
        /// find the page-local keys, such as the template selector, "CardFrameStyle" and
        /// "HeaderBarLabelStyle".
        /// </summary>
        private void InitializeComponent()
        {
            var resources = new ResourceDictionary();
            this.Resources = resources;

            resources.Add("SessionNoteItemAppointmentSummaryTemplateSelector", new SessionNoteItemReadOnlyTemplateSelector());

            var cardFrameStyle = new Style(typeof(Frame));
            cardFrameStyle.Setters.Add(new Setter { Property = Frame.CornerRadiusProperty, Value = 5f });
            cardFrameStyle.Setters.Add(new Setter { Property = View.MarginProperty, Value = new Thickness(10, 5, 10, 0) });
            cardFrameStyle.Setters.Add(new Setter { Property = Xamarin.Forms.Layout.PaddingProperty, Value = new Thickness(10, 5) });
            resources.Add("CardFrameStyle", cardFrameStyle);

            var headerBarLabelStyle = new Style(typeof(Label));
            headerBarLabelStyle.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = Color.White });
            headerBarLabelStyle.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = 18d });
            headerBarLabelStyle.Setters.Add(new Setter { Property = Label.FontFamilyProperty, Value = this.FindStaticResource("OpenSansSemiBold") });
            resources.Add("HeaderBarLabelStyle", headerBarLabelStyle);

            var dataTitleLabelStyle = new Style(typeof(Label));
            dataTitleLabelStyle.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = Color.DimGray });
            dataTitleLabelStyle.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = 14d });
            resources.Add("DataTitleLabelStyle", dataTitleLabelStyle);

            var dataInfoLabelStyle = new Style(typeof(Label));
            dataInfoLabelStyle.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = Color.Black });
            dataInfoLabelStyle.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = 16d });
            dataInfoLabelStyle.Setters.Add(new Setter { Property = View.MarginProperty, Value = new Thickness(0, 0, 0, 10) });
            resources.Add("DataInfoLabelStyle", dataInfoLabelStyle);

            var durationLabelStyle = new Style(typeof(Label));
            durationLabelStyle.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = Color.White });
            durationLabelStyle.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = 35d });
            durationLabelStyle.Setters.Add(new Setter { Property = Label.HorizontalTextAlignmentProperty, Value = TextAlignment.Center });
            durationLabelStyle.Setters.Add(new Setter { Property = Label.FontFamilyProperty, Value = this.FindStaticResource("OpenSansSemiBold") });
            resources.Add("DurationLabelStyle", durationLabelStyle);

            var durationSubTitleLabelStyle = new Style(typeof(Label));
            durationSubTitleLabelStyle.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = Color.White });
            durationSubTitleLabelStyle.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = 15d });
            durationSubTitleLabelStyle.Setters.Add(new Setter { Property = Label.HorizontalTextAlignmentProperty, Value = TextAlignment.Center });
            resources.Add("DurationSubTitleLabelStyle", durationSubTitleLabelStyle);

            this.Title = Resource.AppointmentSummaryPageTitle;

            var editToolbarItem = new ToolbarItem();
            editToolbarItem.SetBinding(Xamarin.Forms.MenuItem.CommandProperty, "EditButtonTappedCommand");
            editToolbarItem.IconImageSource = new FontImageSource
            {
                FontFamily = (string)this.FindStaticResource("FontAwesomeRegular"),
                Glyph = "\uF303",
                Size = (double)this.FindStaticResource("ToolbarIconImageSourceSize")
            };
            this.ToolbarItems.Add(editToolbarItem);

            var rootGrid = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Star },
                    new RowDefinition { Height = new GridLength(75) }
                },
                Margin = new Thickness(-7)
            };

            // Header with the worked duration and the start/end times
            var header = new ContentView
            {
                BackgroundColor = (Color)this.FindStaticResource("CrDarkGray"),
                Padding = new Thickness(0)
            };
            Grid.SetRow(header, 0);

            var headerStack = new StackLayout { Padding = new Thickness(0, 0, 0, 10) };

            var durationGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                RowSpacing = 0,
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = new GridLength(20) }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Auto }
                }
            };

            var hoursLabel = new Label { Style = durationLabelStyle };
            Grid.SetColumn(hoursLabel, 0);
            hoursLabel.SetBinding(Label.TextProperty, new Binding("TotalTimeWorked", stringFormat: "{0:hh}"));
            durationGrid.Children.Add(hoursLabel);

            var hoursCaptionLabel = new Label { Text = Resource.Hours, Style = durationSubTitleLabelStyle };
            Grid.SetColumn(hoursCaptionLabel, 0);
            Grid.SetRow(hoursCaptionLabel, 1);
            durationGrid.Children.Add(hoursCaptionLabel);

            var separatorLabel = new Label { Text = ":", Style = durationLabelStyle, Margin = new Thickness(10, 0) };
            Grid.SetColumn(separatorLabel, 1);
            durationGrid.Children.Add(separatorLabel);

            var minutesLabel = new Label { Style = durationLabelStyle };
            Grid.SetColumn(minutesLabel, 2);
            minutesLabel.SetBinding(Label.TextProperty, new Binding("TotalTimeWorked", stringFormat: "{0:mm}"));
            durationGrid.Children.Add(minutesLabel);

            var minutesCaptionLabel = new Label { Style = durationSubTitleLabelStyle, Text = Resource.Minutes };
            Grid.SetColumn(minutesCaptionLabel, 2);
            Grid.SetRow(minutesCaptionLabel, 1);
            durationGrid.Children.Add(minutesCaptionLabel);

            headerStack.Children.Add(durationGrid);

            var timeRangeStack = new StackLayout
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Orientation = StackOrientation.Horizontal
            };

            timeRangeStack.Children.Add(this.CreateTimeInputLayout(Resource.StartTime, "StartTime"));

            var dashLabel = new Label
            {
                Text = "-",
                VerticalTextAlignment = TextAlignment.Center,
                FontFamily = (string)this.FindStaticResource("OpenSansSemiBold"),
                Margin = new Thickness(5, 5, 5, 0),
                TextColor = Color.White
            };
            timeRangeStack.Children.Add(dashLabel);

            timeRangeStack.Children.Add(this.CreateTimeInputLayout(Resource.EndTime, "EndTime"));

            headerStack.Children.Add(timeRangeStack);
            header.Content = headerStack;
            rootGrid.Children.Add(header);

            // Scrollable body with the appointment details
            var bodyScrollView = new ScrollView
            {
                BackgroundColor = (Color)this.FindStaticResource("BackgroundColor"),
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetRow(bodyScrollView, 1);

            var bodyStack = new StackLayout();

            var clientFrame = new Frame { Style = cardFrameStyle };
            var clientCard = new CollapsableCardView();
            clientCard.SetValue(CollapsableCardView.TitleTextProperty, Resource.ClientInformation);
            clientCard.SetValue(CollapsableCardView.ShowChildrenProperty, false);

            var clientGrid = new Grid
            {
                RowSpacing = 0,
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                }
            };

            var clientNameTitleLabel = new Label { Text = Resource.Name, Style = dataTitleLabelStyle };
            Grid.SetRow(clientNameTitleLabel, 0);
            Grid.SetColumn(clientNameTitleLabel, 0);
            clientGrid.Children.Add(clientNameTitleLabel);

            var clientNameLabel = new Label { Style = dataInfoLabelStyle };
            Grid.SetRow(clientNameLabel, 1);
            Grid.SetColumn(clientNameLabel, 0);
            clientNameLabel.SetBinding(Label.TextProperty, "ClientName");
            clientGrid.Children.Add(clientNameLabel);

            clientCard.Children.Add(clientGrid);
            clientFrame.Content = clientCard;
            bodyStack.Children.Add(clientFrame);

            var signaturesFrame = new Frame { Style = cardFrameStyle };
            signaturesFrame.SetBinding(VisualElement.IsVisibleProperty, "HasAnySignature");
            var signaturesCard = new CollapsableCardView();
            signaturesCard.SetValue(CollapsableCardView.TitleTextProperty, Resource.SignaturesCaptured);

            var signaturesStack = new StackLayout { Orientation = StackOrientation.Horizontal };
            signaturesStack.Children.Add(this.CreateSignatureRow(Resource.ClientSignature, "HasClientSignature", new Thickness(0)));
            signaturesStack.Children.Add(this.CreateSignatureRow(Resource.ProviderSignature, "HasProviderSignature", new Thickness(10, 0, 0, 0)));

            signaturesCard.Children.Add(signaturesStack);
            signaturesFrame.Content = signaturesCard;
            bodyStack.Children.Add(signaturesFrame);

            var sessionNotesStack = new StackLayout { VerticalOptions = LayoutOptions.FillAndExpand };
            sessionNotesStack.SetBinding(BindableLayout.ItemsSourceProperty, "SessionNoteSummaryGroups");
            sessionNotesStack.SetBinding(VisualElement.IsVisibleProperty, "HasSessionNoteResponses");
            BindableLayout.SetItemTemplate(sessionNotesStack, new DataTemplate(this.CreateSessionNoteGroupView));
            bodyStack.Children.Add(sessionNotesStack);

            bodyScrollView.Content = bodyStack;
            rootGrid.Children.Add(bodyScrollView);

            // Footer with the cancel and confirm buttons
            var footerGrid = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Star }
                },
                ColumnSpacing = 10,
                Padding = new Thickness(10, 0, 10, 30)
            };
            Grid.SetRow(footerGrid, 2);

            var cancelButton = new Button
            {
                HeightRequest = 45,
                BackgroundColor = Color.White,
                CornerRadius = 5,
                BorderColor = (Color)this.FindStaticResource("CrBlue"),
                BorderWidth = 2,
                TextColor = (Color)this.FindStaticResource("CrBlue")
            };
            Grid.SetColumn(cancelButton, 0);
            cancelButton.SetBinding(Button.TextProperty, new Binding(
                ".",
                converter: (IValueConverter)this.FindStaticResource("StringCaseConverter"),
                converterParameter: "Upper",
                source: Resource.Cancel));
            cancelButton.SetBinding(Button.CommandProperty, "CloseCompletePageCommand");
            footerGrid.Children.Add(cancelButton);

            var confirmButton = new Button
            {
                CornerRadius = 5,
                HeightRequest = 45
            };
            Grid.SetColumn(confirmButton, 1);
            confirmButton.SetBinding(Button.TextProperty, new Binding(
                ".",
                converter: (IValueConverter)this.FindStaticResource("StringCaseConverter"),
                converterParameter: "Upper",
                source: Resource.Confirm));
            confirmButton.SetBinding(Button.CommandProperty, "ConfirmCommand");
            footerGrid.Children.Add(confirmButton);

            rootGrid.Children.Add(footerGrid);

            this.Content = rootGrid;
        }

        /// <summary>
        /// Returns an input layout that wraps a TimePicker bound to the view-model property named
        /// by timePath, with the caption shown as its hint.
        /// </summary>
        private SfTextInputLayout CreateTimeInputLayout(string hint, string timePath)
        {
            var inputLayout = new SfTextInputLayout
            {
                Style = (Style)this.FindStaticResource("TimePickerInputLayoutStyle"),
                Hint = hint
            };

            // These setters apply only while the bound EditModeEnabled value matches Value, and
            // they revert when it stops matching. Together they hide the outline colours, pull in
            // the margins and block touches, so the picker reads as plain text.
            var readOnlyTrigger = new DataTrigger(typeof(SfTextInputLayout))
            {
                Binding = new Binding("EditModeEnabled"),
                Value = "False"
            };
            readOnlyTrigger.Setters.Add(new Setter { Property = SfTextInputLayout.UnfocusedColorProperty, Value = Color.Transparent });
            readOnlyTrigger.Setters.Add(new Setter { Property = SfTextInputLayout.FocusedColorProperty, Value = Color.Transparent });
            readOnlyTrigger.Setters.Add(new Setter { Property = View.MarginProperty, Value = new Thickness(-10, -8, -18, 0) });
            readOnlyTrigger.Setters.Add(new Setter { Property = VisualElement.InputTransparentProperty, Value = true });
            inputLayout.Triggers.Add(readOnlyTrigger);

            var timePicker = new TimePicker { Style = (Style)this.FindStaticResource("TimePickerStyle") };
            timePicker.SetBinding(TimePicker.TimeProperty, timePath);
            inputLayout.InputView = timePicker;

            return inputLayout;
        }

        /// <summary>
        /// One SessionNoteSummaryGroups entry: a card with the note's title in a header bar over its
        /// answers, each shown through the read-only template selector.
        /// </summary>
        private View CreateSessionNoteGroupView()
        {
            var groupFrame = new Frame { Style = (Style)this.FindStaticResource("CardFrameStyle"), Padding = new Thickness(0) };

            var groupStack = new StackLayout { Spacing = 0 };

            var headerBar = new ContentView
            {
                BackgroundColor = (Color)this.FindStaticResource("CrDarkGray"),
                Padding = new Thickness(10, 8)
            };
            var titleLabel = new Label { Style = (Style)this.FindStaticResource("HeaderBarLabelStyle") };
            titleLabel.SetBinding(Label.TextProperty, "Title");
            headerBar.Content = titleLabel;
            groupStack.Children.Add(headerBar);

            var itemsStack = new StackLayout { Padding = new Thickness(10, 5, 10, 10) };
            itemsStack.SetBinding(BindableLayout.ItemsSourceProperty, "Items");
            // The selector is the instance registered under this key at the start of
            // InitializeComponent. Each item in Items gets its template from it.
            BindableLayout.SetItemTemplateSelector(itemsStack, (DataTemplateSelector)this.FindStaticResource("SessionNoteItemAppointmentSummaryTemplateSelector"));
            groupStack.Children.Add(itemsStack);

            groupFrame.Content = groupStack;
            return groupFrame;
        }

        /// <summary>
        /// Builds a check icon followed by a caption. The row shows only while the property named
        /// by visibilityPath is true, and the margin lets the second row sit 10 units to the right
        /// of the first.
        /// </summary>
        private StackLayout CreateSignatureRow(string text, string visibilityPath, Thickness margin)
        {
            var row = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Margin = margin
            };
            row.SetBinding(VisualElement.IsVisibleProperty, visibilityPath);

            var checkIconLabel = new Label
            {
                FontFamily = (string)this.FindStaticResource("FontAwesomeRegular"),
                FontSize = 25,
                WidthRequest = 30,
                HeightRequest = 30,
                Text = "\uF058",
                TextColor = Color.Green
            };
            row.Children.Add(checkIconLabel);

            var signatureLabel = new Label
            {
                Text = text,
                Style = (Style)this.FindStaticResource("DataInfoLabelStyle"),
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.StartAndExpand
            };
            row.Children.Add(signatureLabel);

            return row;
        }

        /// <summary>
        /// Checks the page dictionary first and then the application dictionary, so a page key
        /// hides an application key with the same name.
        /// </summary>
        private object FindStaticResource(string key)
        {
            if (this.Resources != null && this.Resources.TryGetValue(key, out object value))
            {
                return value;
            }

            // When neither dictionary has the key, value stays null. Keys that callers cast to
            // Color or double must therefore exist in one of them.
            Application.Current.Resources.TryGetValue(key, out value);
            return value;
        }
    }
}
