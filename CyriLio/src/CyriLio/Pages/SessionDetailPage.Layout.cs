/*
 * Builds the session detail page in code: command-bound toolbar buttons, a timer panel with a
 * pause/play button straddling its lower edge, index/tree tabs, then the session item list.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CyriLio.Behaviors;
using CyriLio.Enums;
using CyriLio.Resources;
using CyriLio.ViewModels;

namespace CyriLio.Pages
{
    public partial class SessionDetailPage : ContentPage
    {
        private Grid TopControls;
        private Button PausePlayImage;
        private Grid TabView;
        private Image TabletDrillDownImageView;

        /// <summary>
        /// Page resources take precedence over application-wide ones with the same key.
        /// </summary>
        private object FindResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out object value))
                return value;
            return Application.Current.Resources[key];
        }

        private void InitializeComponent()
        {
            TabletDrillDownImageView = new Image();

            // Page resources
            Resources = new ResourceDictionary();
            var tabTextStyle = new Style(typeof(Label));
            tabTextStyle.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = 15d });
            tabTextStyle.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = FindResource("CrDarkGray") });
            tabTextStyle.Setters.Add(new Setter { Property = Label.HorizontalTextAlignmentProperty, Value = TextAlignment.Center });
            tabTextStyle.Setters.Add(new Setter { Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.Center });
            tabTextStyle.Setters.Add(new Setter { Property = View.MarginProperty, Value = new Thickness(0, 5) });
            Resources.Add("TabTextStyle", tabTextStyle);

            // Title view
            var titleView = new StackLayout { Orientation = StackOrientation.Horizontal };

            var titleLabel = new Label { LineBreakMode = LineBreakMode.TailTruncation };
            titleLabel.Style = (Style)FindResource("PageTitle");
            titleLabel.SetBinding(Label.TextProperty, "Title");
            titleLabel.WidthRequest = 150;
            titleView.Children.Add(titleLabel);

            var commentsGrid = new Grid();

            var commentsButton = new Button();
            commentsButton.SetBinding(Button.CommandProperty, "OpenSessionCommentsCommand");
            commentsButton.FontFamily = (string)FindResource("FontAwesomeRegular");
            commentsButton.Style = (Style)FindResource("ToolbarIconStyle");
            commentsButton.Text = "\uF0F3";
            commentsGrid.Children.Add(commentsButton);

            var messageCountLabel = new Label
            {
                FontAttributes = FontAttributes.Bold,
                FontSize = 12,
                HorizontalTextAlignment = TextAlignment.Center,
                TextColor = Color.White,
                VerticalTextAlignment = TextAlignment.Center
            };
            messageCountLabel.SetBinding(Label.TextProperty, "UnresolvedMessageCount");

            var messageBadge = new Frame
            {
                BackgroundColor = Color.Red,
                CornerRadius = 9,
                HeightRequest = 18,
                HorizontalOptions = LayoutOptions.End,
                InputTransparent = true,
                Padding = new Thickness(0),
                VerticalOptions = LayoutOptions.Start,
                WidthRequest = 18,
                Content = messageCountLabel
            };
            messageBadge.SetBinding(VisualElement.IsVisibleProperty, "HasMessages");
            commentsGrid.Children.Add(messageBadge);
            titleView.Children.Add(commentsGrid);

            var trialsButton = new Button();
            trialsButton.SetBinding(Button.CommandProperty, "GotoTrialsPageCommand");
            trialsButton.FontFamily = (string)FindResource("FontAwesomeRegular");
            trialsButton.Style = (Style)FindResource("ToolbarIconStyle");
            trialsButton.Text = "\uF036";
            titleView.Children.Add(trialsButton);

            var refreshButton = new Button();
            refreshButton.SetBinding(Button.CommandProperty, "RefreshSessionDetailCommand");
            refreshButton.Margin = new Thickness(0, 0, 10, 0);
            refreshButton.Style = (Style)FindResource("ToolbarIconStyle");
            refreshButton.Text = "\uF2F9";
            refreshButton.Behaviors.Add(new RotateOnTapBehavior());
            titleView.Children.Add(refreshButton);

            NavigationPage.SetTitleView(this, titleView);

            // Content
            var layout = new RelativeLayout { Margin = new Thickness(-7) };

            // Top controls
            TopControls = new Grid();
            TopControls.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            TopControls.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            TopControls.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var timerPanel = new StackLayout();
            Grid.SetRow(timerPanel, 0);
            timerPanel.BackgroundColor = (Color)FindResource("CrExtraLightBlue");
            timerPanel.Padding = new Thickness(0, 10);

            var durationLabel = new Label
            {
                FontSize = 30,
                HorizontalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(0, 0, 0, 10)
            };
            durationLabel.SetBinding(Label.TextProperty, new Binding("SessionDuration", stringFormat: "{0:hh\\:mm\\:ss}"));
            durationLabel.TextColor = (Color)FindResource("CrDarkGray");
            timerPanel.Children.Add(durationLabel);

            var actionsGrid = new Grid { HeightRequest = 25 };
            actionsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            actionsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var endSessionPanel = new StackLayout();
            Grid.SetColumn(endSessionPanel, 0);
            endSessionPanel.HorizontalOptions = LayoutOptions.Center;
            endSessionPanel.SetBinding(VisualElement.IsVisibleProperty, "TimerIsEnabled");
            endSessionPanel.Orientation = StackOrientation.Horizontal;
            endSessionPanel.Style = (Style)FindResource("HapticFeedbackStyle");
            var endSessionTap = new TapGestureRecognizer();
            endSessionTap.SetBinding(TapGestureRecognizer.CommandProperty, "EndSessionCommand");
            endSessionPanel.GestureRecognizers.Add(endSessionTap);

            var endSessionIcon = new BoxView
            {
                BackgroundColor = Color.Black,
                HeightRequest = 18,
                WidthRequest = 18,
                VerticalOptions = LayoutOptions.Center
            };
            endSessionPanel.Children.Add(endSessionIcon);

            var endSessionLabel = new Label();
            endSessionLabel.FontFamily = (string)FindResource("OpenSansSemiBold");
            endSessionLabel.FontSize = 14;
            endSessionLabel.SetBinding(Label.TextProperty, new Binding(".",
                converter: (IValueConverter)FindResource("StringCaseConverter"),
                converterParameter: "Upper",
                source: Resource.EndSession));
            endSessionLabel.TextColor = (Color)FindResource("CrMediumGray");
            endSessionLabel.VerticalTextAlignment = TextAlignment.Center;
            endSessionPanel.Children.Add(endSessionLabel);
            actionsGrid.Children.Add(endSessionPanel);

            var graphAllPanel = new StackLayout();
            Grid.SetColumn(graphAllPanel, 1);
            graphAllPanel.HorizontalOptions = LayoutOptions.Center;
            graphAllPanel.SetBinding(VisualElement.IsVisibleProperty, "TimerIsEnabled");
            graphAllPanel.Orientation = StackOrientation.Horizontal;
            graphAllPanel.Style = (Style)FindResource("HapticFeedbackStyle");
            var graphAllTap = new TapGestureRecognizer();
            graphAllTap.SetBinding(TapGestureRecognizer.CommandProperty, "OpenGraphAllPageCommand");
            graphAllPanel.GestureRecognizers.Add(graphAllTap);

            var graphAllIcon = new Label();
            graphAllIcon.FontFamily = (string)FindResource("FontAwesomeRegular");
            graphAllIcon.FontSize = 25;
            graphAllIcon.Margin = new Thickness(0, 0, 5, 0);
            graphAllIcon.Text = "\uF201";
            graphAllIcon.TextColor = Color.Black;
            graphAllIcon.VerticalTextAlignment = TextAlignment.Center;
            graphAllPanel.Children.Add(graphAllIcon);

            var graphAllLabel = new Label();
            graphAllLabel.FontFamily = (string)FindResource("OpenSansSemiBold");
            graphAllLabel.FontSize = 14;
            graphAllLabel.SetBinding(Label.TextProperty, new Binding(".",
                converter: (IValueConverter)FindResource("StringCaseConverter"),
                converterParameter: "Upper",
                source: Resource.GraphAll));
            graphAllLabel.TextColor = (Color)FindResource("CrMediumGray");
            graphAllLabel.VerticalTextAlignment = TextAlignment.Center;
            graphAllPanel.Children.Add(graphAllLabel);
            actionsGrid.Children.Add(graphAllPanel);

            timerPanel.Children.Add(actionsGrid);
            TopControls.Children.Add(timerPanel);

            layout.Children.Add(TopControls,
                null,
                Constraint.Constant(0),
                Constraint.RelativeToParent(parent => parent.Width));

            // Pause / play button
            PausePlayImage = new Button();
            PausePlayImage.BackgroundColor = (Color)FindResource("CrDarkGray");
            PausePlayImage.SetBinding(Button.CommandProperty, "SessionPlayButtonCommand");
            PausePlayImage.CornerRadius = 30;
            PausePlayImage.FontSize = 30;
            PausePlayImage.HeightRequest = 60;
            PausePlayImage.HorizontalOptions = LayoutOptions.Center;
            PausePlayImage.SetBinding(Button.PaddingProperty, "PausePlayImagePadding");
            PausePlayImage.Style = (Style)FindResource("FontAwesomeSolidButton");
            PausePlayImage.SetBinding(Button.TextProperty, "PausePlayImage");
            PausePlayImage.TextColor = Color.White;
            PausePlayImage.WidthRequest = 60;

            layout.Children.Add(PausePlayImage,
                null,
                Constraint.RelativeToView(TopControls, (parent, view) => view.Height - 38),
                Constraint.RelativeToParent(parent => parent.Width));

            // Tabs
            TabView = new Grid();
            TabView.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            TabView.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            TabView.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            var indexTab = new StackLayout();
            Grid.SetColumn(indexTab, 0);
            var indexTabTap = new TapGestureRecognizer { CommandParameter = IndexTreeTabType.Index };
            indexTabTap.SetBinding(TapGestureRecognizer.CommandProperty, "TabTappedCommand");
            indexTab.GestureRecognizers.Add(indexTabTap);

            var indexTabLabel = new Label { Margin = new Thickness(0, 5) };
            indexTabLabel.Style = (Style)FindResource("TabTextStyle");
            indexTabLabel.Text = Resource.IndexView;
            indexTab.Children.Add(indexTabLabel);

            var indexTabUnderline = new BoxView();
            indexTabUnderline.BackgroundColor = (Color)FindResource("CrDarkBlue");
            indexTabUnderline.HeightRequest = 3;
            indexTabUnderline.SetBinding(VisualElement.IsVisibleProperty, "IndexViewTabIsActive");
            indexTabUnderline.VerticalOptions = LayoutOptions.End;
            indexTab.Children.Add(indexTabUnderline);
            TabView.Children.Add(indexTab);

            var treeTab = new StackLayout();
            Grid.SetColumn(treeTab, 1);
            var treeTabTap = new TapGestureRecognizer { CommandParameter = IndexTreeTabType.Tree };
            treeTabTap.SetBinding(TapGestureRecognizer.CommandProperty, "TabTappedCommand");
            treeTab.GestureRecognizers.Add(treeTabTap);

            var treeTabLabel = new Label();
            treeTabLabel.Style = (Style)FindResource("TabTextStyle");
            treeTabLabel.Text = Resource.TreeView;
            treeTab.Children.Add(treeTabLabel);

            var treeTabUnderline = new BoxView();
            treeTabUnderline.BackgroundColor = (Color)FindResource("CrDarkBlue");
            treeTabUnderline.HeightRequest = 3;
            treeTabUnderline.SetBinding(VisualElement.IsVisibleProperty, new Binding("IndexViewTabIsActive",
                converter: (IValueConverter)FindResource("BoolInverter")));
            treeTabUnderline.VerticalOptions = LayoutOptions.End;
            treeTab.Children.Add(treeTabUnderline);
            TabView.Children.Add(treeTab);

            layout.Children.Add(TabView,
                null,
                Constraint.RelativeToView(TopControls, (parent, view) => view.Height),
                Constraint.RelativeToParent(parent => parent.Width));

            // Session items
            var sessionItems = new CollectionView();
            sessionItems.SetBinding(ItemsView.ItemsSourceProperty, "ExpandedGroupedIndexTreeViewItems");
            sessionItems.SetBinding(SelectableItemsView.SelectedItemProperty, "SelectedSessionItem");
            sessionItems.SetBinding(SelectableItemsView.SelectionChangedCommandProperty, "SelectedSessionItemChangedCommand");
            sessionItems.SelectionMode = SelectionMode.Single;
            sessionItems.ItemTemplate = new DataTemplate(LoadDataTemplate);

            layout.Children.Add(sessionItems,
                null,
                Constraint.RelativeToView(TabView, (parent, view) => view.Y + 40),
                Constraint.RelativeToParent(parent => parent.Width),
                Constraint.RelativeToParent(parent => parent.Height - 150));

            Content = layout;
        }
    }
}
