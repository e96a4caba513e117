/*
 * Builds the visual content for a trial-answer item as a three-row grid. The rows hold a centred
 * strip with a correct button, a trial counter and an incorrect button, then a horizontally
 * scrolling list of prompt choices, then a divider. Everything binds to the item's binding
 * context. Prompt-choice items are built lazily by a nested loader, which receives this loader's
 * root and an extended ancestor chain.
 */
using System.Linq;
using Xamarin.Forms;

namespace CyriLio.Views.Templates.Trial
{
	public partial class PercentCorrectTrialTemplate : DataTemplate
	{
		private sealed partial class CardLoader
		{
			internal sealed partial class AnswerLoader
			{
				/// <summary>
				/// Ancestor objects handed down by the enclosing loader; this method prepends its
				/// own containers before passing the chain to the prompt loader.
				/// </summary>
				internal object[] parentValues;
				internal PercentCorrectTrialTemplate root;

				internal object LoadDataTemplate()
				{
					var grid = new Grid();
					grid.RowSpacing = 0.0;
					// Each of the three rows sizes to its content, so the grid's height is their
					// sum plus no spacing.
					grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
					grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
					grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

					var answerStack = new StackLayout();
					Grid.SetRow(answerStack, 0);
					answerStack.HorizontalOptions = LayoutOptions.Center;
					answerStack.Orientation = StackOrientation.Horizontal;

					var correctButton = new Button();
					// Both buttons invoke the same command and differ only by their parameter
					// string, "True" here and "False" on the other button.
					correctButton.SetBinding(Button.CommandProperty, "ResponseSelectedFromTrialAnswerCommand");
					correctButton.CommandParameter = bool.TrueString;
					correctButton.Style = (Style)Application.Current.Resources["FontAwesomeCircularButton"];
					correctButton.Text = "\uf00C";
					correctButton.TextColor = Color.Green;
					var correctTrigger = new DataTrigger(typeof(Button));
					// The button fills green with white text only when IsCorrect matches "True";
					// for any other value it keeps the style's background and green text.
					correctTrigger.Binding = new Binding("IsCorrect");
					correctTrigger.Value = "True";
					correctTrigger.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.Green });
					correctTrigger.Setters.Add(new Setter { Property = Button.TextColorProperty, Value = Color.White });
					correctButton.Triggers.Add(correctTrigger);
					answerStack.Children.Add(correctButton);

					var trialLabel = new Label();
					trialLabel.VerticalOptions = LayoutOptions.Center;
					var trialText = new FormattedString();
					var trialNumberSpan = new Span();
					trialNumberSpan.FontFamily = (string)Application.Current.Resources["OpenSansSemiBold"];
					trialNumberSpan.FontSize = 15.0;
					// The two spans join without a space, so TrialNumber 3 and TrialMax 10 render
					// as "3 /10".
					trialNumberSpan.SetBinding(Span.TextProperty, new Binding("TrialNumber", stringFormat: "{0} /"));
					trialText.Spans.Add(trialNumberSpan);
					var trialMaxSpan = new Span();
					trialMaxSpan.FontFamily = (string)Application.Current.Resources["OpenSansSemiBold"];
					trialMaxSpan.FontSize = 15.0;
					trialMaxSpan.SetBinding(Span.TextProperty, "TrialMax");
					trialText.Spans.Add(trialMaxSpan);
					trialLabel.FormattedText = trialText;
					answerStack.Children.Add(trialLabel);

					var incorrectButton = new Button();
					incorrectButton.SetBinding(Button.CommandProperty, "ResponseSelectedFromTrialAnswerCommand");
					incorrectButton.CommandParameter = bool.FalseString;
					incorrectButton.Style = (Style)Application.Current.Resources["FontAwesomeCircularButton"];
					incorrectButton.Text = "\uf00D";
					incorrectButton.TextColor = Color.Red;
					var incorrectTrigger = new DataTrigger(typeof(Button));
					incorrectTrigger.Binding = new Binding("IsCorrect");
					incorrectTrigger.Value = "False";
					incorrectTrigger.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.Red });
					incorrectTrigger.Setters.Add(new Setter { Property = Button.TextColorProperty, Value = Color.White });
					incorrectButton.Triggers.Add(incorrectTrigger);
					answerStack.Children.Add(incorrectButton);
					grid.Children.Add(answerStack);

					var promptScroll = new ScrollView();
					Grid.SetRow(promptScroll, 1);
					promptScroll.HorizontalScrollBarVisibility = ScrollBarVisibility.Never;
					promptScroll.Orientation = ScrollOrientation.Horizontal;
					var promptStack = new StackLayout();
					// Items come from PromptChoices on the binding context, one generated view per
					// choice.
					promptStack.SetBinding(BindableLayout.ItemsSourceProperty, "PromptChoices");
					promptStack.HorizontalOptions = LayoutOptions.Center;
					promptStack.Orientation = StackOrientation.Horizontal;
					var promptLoader = new AnswerPromptLoader();
					var promptTemplate = new DataTemplate(promptLoader.LoadDataTemplate);
					// The fields are assigned before SetItemTemplate attaches the template, so the
					// factory sees them when items are created.
					promptLoader.parentValues = new object[] { promptTemplate, promptStack, promptScroll, grid }.Concat(parentValues).ToArray();
					promptLoader.root = root;
					BindableLayout.SetItemTemplate(promptStack, promptTemplate);
					promptScroll.Content = promptStack;
					grid.Children.Add(promptScroll);

					var divider = new BoxView();
					Grid.SetRow(divider, 2);
					divider.Margin = new Thickness(0.0, 5.0, 0.0, 0.0);
					// Application.Current.Resources must contain this key; a missing entry makes
					// the indexer throw while the template loads.
					divider.Style = (Style)Application.Current.Resources["BoxViewBorderStyle"];
					grid.Children.Add(divider);
					return grid;
				}
			}
		}
	}
}
