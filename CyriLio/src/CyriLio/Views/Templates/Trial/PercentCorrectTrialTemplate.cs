/*
 * Builds in code a card view for one percent-correct trial, to be used as a data template. The
 * constructor hooks CardLoader.LoadDataTemplate in as the template's loader, so each instantiation
 * builds a fresh CrFrame holding a six-row grid: a header, title, description, a row of response
 * buttons, a progress bar, and a bottom row. The bottom row holds either the answers list or the
 * prompts panel, chosen by IsExpandedView. Style, font and converter lookups go through
 * FindResource, which walks the chain of parents in parentValues and then the application
 * resources. The nested answer and prompt templates get a longer chain built by WithParents.
 */
using CyriLio.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace CyriLio.Views.Templates.Trial {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PercentCorrectTrialTemplate : DataTemplate {
        public PercentCorrectTrialTemplate() {
            InitializeComponent();
        }

        /// <summary>
        /// The chain starts as just the template itself. A DataTemplate is neither a VisualElement
        /// nor a ResourceDictionary, so FindResource skips it and lookups at this level resolve
        /// from Application.Current.Resources.
        /// </summary>
        private void InitializeComponent() {
            CardLoader loader = new CardLoader { parentValues = new object[] { this }, root = this };
            ((IDataTemplate)this).LoadTemplate = loader.LoadDataTemplate;
        }

        private sealed partial class CardLoader {
            /// <summary>
            /// Resource search chain, innermost first. FindResource checks entries in array order,
            /// so earlier entries win when keys clash.
            /// </summary>
            internal object[] parentValues;
            /// <summary>
            /// Not read by CardLoader itself; it is only handed on unchanged to the nested loaders.
            /// </summary>
            internal PercentCorrectTrialTemplate root;

            /// <summary>
            /// Runs once per templated item, so every card gets its own controls, bindings and
            /// triggers. All bindings are relative to the item's BindingContext.
            /// </summary>
            internal object LoadDataTemplate() {
                CrFrame parentView = new CrFrame();
                NameScope nameScope = new NameScope();
                // The frame becomes the root of a new name scope, so the name registered next is
                // unique per card, not shared across cards.
                NameScope.SetNameScope(parentView, nameScope);
                ((INameScope)nameScope).RegisterName("PcParentView", parentView);
                // Assigns the name as StyleId only when nothing has set one yet, so an existing
                // value is kept.
                if (parentView.StyleId == null) {
                    parentView.StyleId = "PcParentView";
                }
                parentView.Background = new SolidColorBrush(Color.White);
                // Each FindResource call throws XamlParseException if the key is in neither the
                // chain nor the application resources, so a missing key aborts building the whole
                // card.
                parentView.BorderColor = (Color)FindResource("FrameBorderColor");
                parentView.CornerRadius = 5f;
                parentView.HasShadow = false;
                parentView.Margin = new Thickness(12d, 6d);
                parentView.Padding = new Thickness(1d);

                Grid mainGrid = new Grid();
                mainGrid.RowSpacing = 0d;
                // All six rows are Auto, so a row whose content is hidden collapses to no height
                // rather than leaving a gap.
                for (int row = 0; row < 6; row++) {
                    mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                }

                // Header: trial type title with eye and menu buttons
                Grid headerGrid = new Grid();
                Grid.SetRow(headerGrid, 0);
                headerGrid.Margin = new Thickness(15d, 5d, 15d, 10d);
                headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                // Star, fixed 50 and star columns. The eye and menu buttons below get no column in
                // code, so unless their styles set one they sit in column 0 with the title.
                headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50d) });
                headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

                Label typeTitleLabel = new Label();
                Grid.SetColumn(typeTitleLabel, 0);
                typeTitleLabel.Style = (Style)FindResource("TrialTypeTitleStyle");
                typeTitleLabel.Text = Resource.PercentCorrect_Title;
                typeTitleLabel.VerticalTextAlignment = TextAlignment.Center;
                headerGrid.Children.Add(typeTitleLabel);

                Button eyeButton = new Button();
                eyeButton.SetBinding(Button.CommandProperty, new Binding("PercentCorrectEyeTappedCommand"));
                eyeButton.Style = (Style)FindResource("TrialEyeButtonStyle");
                headerGrid.Children.Add(eyeButton);

                Button menuButton = new Button();
                menuButton.Style = (Style)FindResource("TrialDetailsMenuButtonStyle");
                headerGrid.Children.Add(menuButton);

                mainGrid.Children.Add(headerGrid);

                Label titleLabel = new Label();
                Grid.SetRow(titleLabel, 1);
                titleLabel.Style = (Style)FindResource("TrialTitleStyle");
                titleLabel.SetBinding(Label.TextProperty, new Binding("Title"));
                mainGrid.Children.Add(titleLabel);

                Label descriptionLabel = new Label();
                Grid.SetRow(descriptionLabel, 2);
                descriptionLabel.Style = (Style)FindResource("TrialDescriptionStyle");
                descriptionLabel.SetBinding(Label.TextProperty, new Binding("Description"));
                mainGrid.Children.Add(descriptionLabel);

                // Response row: previous, correct, trial count, incorrect, next
                StackLayout responseStack = new StackLayout();
                Grid.SetRow(responseStack, 3);
                responseStack.HorizontalOptions = LayoutOptions.Center;
                // BoolInverter makes the response row visible only while IsExpandedView is false.
                responseStack.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsExpandedView", converter: (IValueConverter)FindResource("BoolInverter")));
                responseStack.Orientation = StackOrientation.Horizontal;
                responseStack.Padding = new Thickness(10d);

                Button previousButton = new Button();
                previousButton.Style = (Style)FindResource("TrialPreviousButton");
                responseStack.Children.Add(previousButton);

                Button correctButton = new Button();
                correctButton.SetBinding(Button.CommandProperty, new Binding("CurrentTrialItem.ResponseSelectedFromTrialAnswerCommand"));
                // The parameter is the string "True", not a bool, so the command receives text.
                // The incorrect button sends "False" the same way.
                correctButton.CommandParameter = bool.TrueString;
                correctButton.Style = (Style)FindResource("FontAwesomeCircularButton");
                correctButton.Text = "\uf00c";
                correctButton.TextColor = Color.Green;
                // While CurrentTrialItem.IsCorrect matches "True", the button fills green with
                // white text. When it stops matching, the setters are undone and the button
                // returns to green text on its styled background.
                DataTrigger correctTrigger = new DataTrigger(typeof(Button));
                correctTrigger.Binding = new Binding("CurrentTrialItem.IsCorrect");
                correctTrigger.Value = "True";
                correctTrigger.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.Green });
                correctTrigger.Setters.Add(new Setter { Property = Button.TextColorProperty, Value = Color.White });
                correctButton.Triggers.Add(correctTrigger);
                responseStack.Children.Add(correctButton);

                Label trialCountLabel = new Label();
                trialCountLabel.VerticalOptions = LayoutOptions.Center;
                FormattedString trialCountText = new FormattedString();
                Span trialNumberSpan = new Span();
                trialNumberSpan.FontFamily = (string)FindResource("OpenSansSemiBold");
                trialNumberSpan.FontSize = 15d;
                // The two spans are joined with no separator. With TrialNumber 3 and TrialMax 10,
                // the first span reads "3 /" and the label shows "3 /10".
                trialNumberSpan.SetBinding(Span.TextProperty, new Binding("CurrentTrialItem.TrialNumber", stringFormat: "{0} /"));
                trialCountText.Spans.Add(trialNumberSpan);
                Span trialMaxSpan = new Span();
                trialMaxSpan.FontFamily = (string)FindResource("OpenSansSemiBold");
                trialMaxSpan.FontSize = 15d;
                trialMaxSpan.SetBinding(Span.TextProperty, new Binding("CurrentTrialItem.TrialMax"));
                trialCountText.Spans.Add(trialMaxSpan);
                trialCountLabel.FormattedText = trialCountText;
                responseStack.Children.Add(trialCountLabel);

                Button incorrectButton = new Button();
                incorrectButton.SetBinding(Button.CommandProperty, new Binding("CurrentTrialItem.ResponseSelectedFromTrialAnswerCommand"));
                incorrectButton.CommandParameter = bool.FalseString;
                incorrectButton.Style = (Style)FindResource("FontAwesomeCircularButton");
                incorrectButton.Text = "\uf00d";
                incorrectButton.TextColor = Color.Red;
                // Mirrors the correct trigger: the button turns red with white text only while
                // IsCorrect matches "False", so at most one of the two buttons is highlighted at a
                // time.
                DataTrigger incorrectTrigger = new DataTrigger(typeof(Button));
                incorrectTrigger.Binding = new Binding("CurrentTrialItem.IsCorrect");
                incorrectTrigger.Value = "False";
                incorrectTrigger.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.Red });
                incorrectTrigger.Setters.Add(new Setter { Property = Button.TextColorProperty, Value = Color.White });
                incorrectButton.Triggers.Add(incorrectTrigger);
                responseStack.Children.Add(incorrectButton);

                Button nextButton = new Button();
                nextButton.Style = (Style)FindResource("TrialNextButton");
                responseStack.Children.Add(nextButton);

                mainGrid.Children.Add(responseStack);

                TrialProgressBar progressBar = new TrialProgressBar();
                Grid.SetRow(progressBar, 4);
                progressBar.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShowProgressBar"));
                // Padding is set through the bindable property Layout.PaddingProperty rather than
                // a property setter.
                progressBar.SetValue(Layout.PaddingProperty, new Thickness(15d));
                // The percent and the width both come from the item, so the bar redraws when
                // either value changes.
                progressBar.SetBinding(TrialProgressBar.PercentProperty, new Binding("PercentCorrectCompleteValue"));
                progressBar.SetBinding(TrialProgressBar.ProgressBarWidthProperty, new Binding("ProgressBarWidth"));
                mainGrid.Children.Add(progressBar);

                // Expanded view: list of answers
                StackLayout answersContainer = new StackLayout();
                // The answers container and the prompts container both sit in row 5. Their
                // visibility is bound to IsExpandedView and to its inverse, so exactly one of them
                // shows at a time.
                Grid.SetRow(answersContainer, 5);
                answersContainer.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsExpandedView"));
                answersContainer.Padding = new Thickness(5d);

                StackLayout answersStack = new StackLayout();
                answersStack.SetBinding(BindableLayout.ItemsSourceProperty, new Binding("PercentCompleteAnswers"));
                DataTemplate answerTemplate = new DataTemplate();
                AnswerLoader answerLoader = new AnswerLoader();
                // Puts the nested template and its enclosing elements in front of this loader's
                // chain. Here that gives six entries: the template, answersStack,
                // answersContainer, mainGrid, parentView and then the card template. Resources on
                // those elements are searched before the application resources.
                answerLoader.parentValues = WithParents(answerTemplate, answersStack, answersContainer, mainGrid, parentView);
                answerLoader.root = root;
                ((IDataTemplate)answerTemplate).LoadTemplate = answerLoader.LoadDataTemplate;
                BindableLayout.SetItemTemplate(answersStack, answerTemplate);
                answersContainer.Children.Add(answersStack);

                mainGrid.Children.Add(answersContainer);

                // Collapsed view: prompts
                StackLayout promptsContainer = new StackLayout();
                Grid.SetRow(promptsContainer, 5);
                promptsContainer.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsExpandedView", converter: (IValueConverter)FindResource("BoolInverter")));

                StackLayout promptsStack = new StackLayout();
                promptsStack.SetBinding(BindableLayout.ItemsSourceProperty, new Binding("CurrentTrialPrompts"));
                // Prompts can exist yet be hidden. The stack and its border follow
                // PromptsAreVisible, while the toggle label below follows HasPrompts, so the label
                // stays visible when the list is collapsed.
                promptsStack.SetBinding(VisualElement.IsVisibleProperty, new Binding("PromptsAreVisible"));
                DataTemplate promptTemplate = new DataTemplate();
                PromptLoader promptLoader = new PromptLoader();
                // Same chain shape as for the answers, with the prompt elements in place of the
                // answer ones.
                promptLoader.parentValues = WithParents(promptTemplate, promptsStack, promptsContainer, mainGrid, parentView);
                promptLoader.root = root;
                ((IDataTemplate)promptTemplate).LoadTemplate = promptLoader.LoadDataTemplate;
                BindableLayout.SetItemTemplate(promptsStack, promptTemplate);
                promptsContainer.Children.Add(promptsStack);

                BoxView promptsBorder = new BoxView();
                promptsBorder.SetBinding(VisualElement.IsVisibleProperty, new Binding("PromptsAreVisible"));
                promptsBorder.Margin = new Thickness(0d);
                promptsBorder.Style = (Style)FindResource("BoxViewBorderStyle");
                promptsContainer.Children.Add(promptsBorder);

                Label togglePromptsLabel = new Label();
                togglePromptsLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("HasPrompts"));
                togglePromptsLabel.Margin = new Thickness(20d, 10d);
                togglePromptsLabel.Padding = new Thickness(5d);
                // This text is the default. The trigger below swaps it to "HIDE PROMPTS" while
                // PromptsAreVisible is true, and it returns to "VIEW PROMPTS" when that becomes
                // false.
                togglePromptsLabel.Text = "VIEW PROMPTS";
                togglePromptsLabel.VerticalTextAlignment = TextAlignment.Center;
                TapGestureRecognizer togglePromptsTap = new TapGestureRecognizer();
                // Tapping the label runs the item's ToggleViewPromptsCommand. That command is
                // expected to flip PromptsAreVisible, which in turn drives the list, the border
                // and the label text.
                togglePromptsTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("ToggleViewPromptsCommand"));
                togglePromptsLabel.GestureRecognizers.Add(togglePromptsTap);
                DataTrigger promptsVisibleTrigger = new DataTrigger(typeof(Label));
                promptsVisibleTrigger.Binding = new Binding("PromptsAreVisible");
                promptsVisibleTrigger.Value = "True";
                promptsVisibleTrigger.Setters.Add(new Setter { Property = Label.TextProperty, Value = "HIDE PROMPTS" });
                togglePromptsLabel.Triggers.Add(promptsVisibleTrigger);
                promptsContainer.Children.Add(togglePromptsLabel);

                mainGrid.Children.Add(promptsContainer);

                // The content is attached last, after every child and binding is in place, and the
                // frame is returned as the template's root.
                parentView.Content = mainGrid;
                return parentView;
            }

            private object[] WithParents(params object[] elements) {
                // Concatenates the two arrays, given elements first, then the existing chain. For
                // 5 elements and a 1-entry chain the result has 6 entries. An empty call returns a
                // copy of the chain.
                object[] values = new object[elements.Length + parentValues.Length];
                elements.CopyTo(values, 0);
                parentValues.CopyTo(values, elements.Length);
                return values;
            }

            /// <summary>
            /// Only VisualElement entries (through their Resources) and ResourceDictionary entries
            /// are searched; any other entry type is skipped. The search reads only each
            /// dictionary's own TryGetValue result.
            /// </summary>
            private object FindResource(string key) {
                foreach (object parent in parentValues) {
                    ResourceDictionary resources = null;
                    if (parent is VisualElement element) {
                        resources = element.Resources;
                    } else if (parent is ResourceDictionary dictionary) {
                        resources = dictionary;
                    }
                    if (resources != null && resources.TryGetValue(key, out object value)) {
                        return value;
                    }
                }
                // Falls back to the application resources when no entry in the chain has the key;
                // this is skipped if there is no current Application.
                if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out object appValue)) {
                    return appValue;
                }
                // Reaching this line means the key was found nowhere. The exception propagates out
                // of LoadDataTemplate and the card is not built.
                throw new XamlParseException($"StaticResource not found for key {key}");
            }
        }
    }
}
