/*
 * Builds the view for one answer prompt: a frame holding a horizontal row with a title label and
 * an icon label. The frame starts hidden, and two triggers on the bound IsPositive value are the
 * only things that make it visible. Colors, the font and the converter are read from
 * App.Current.Resources each time a view is built.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CyriLio.Models.Trials;

namespace CyriLio.Views.Templates.Trial {
	public partial class PercentCorrectTrialTemplate : DataTemplate {
		private sealed partial class CardLoader { internal sealed partial class AnswerLoader { internal sealed partial class AnswerPromptLoader {
			internal object[] parentValues;
			internal PercentCorrectTrialTemplate root;

			// Each call builds a new prompt chip, so every prompt gets its own view and triggers.
			internal object LoadDataTemplate() {
				var result = new Frame {
					BackgroundColor = (Color)App.Current.Resources["CrExtraLightBlue"],
					IsVisible = false,
					Margin = 15,
					Padding = 5
				};
				// The two triggers differ only in the value they match. Either one shows the
				// frame, so it stays hidden only while IsPositive matches neither "True" nor
				// "False".
				result.Triggers.Add(
					new DataTrigger(typeof(Frame)) {
						Binding = new Binding("IsPositive"),
						Value = "True",
						Setters = { new Setter { Property = Frame.IsVisibleProperty, Value = true } }
					}
				);
				result.Triggers.Add(
					new DataTrigger(typeof(Frame)) {
						Binding = new Binding("IsPositive"),
						Value = "False",
						Setters = { new Setter { Property = Frame.IsVisibleProperty, Value = true } }
					}
				);
				var stack = new StackLayout {
					Orientation = StackOrientation.Horizontal,
				};
				var title = new Label {
					HorizontalTextAlignment = TextAlignment.Center,
				};
				// The binding path is just the Title property name, resolved against whatever
				// BindingContext the frame receives.
				title.SetBinding(Label.TextProperty, nameof(PercentCorrectTrialPrompt.Title));
				stack.Children.Add(title);
				var icon = new Label {
					FontFamily = (string)App.Current.Resources["FontAwesomeRegular"],
					FontSize = 15,
					HeightRequest = 20,
					TextColor = (Color)App.Current.Resources["CrDarkGray"],
					WidthRequest = 20,
				};
				// The glyph text is not bound directly: the converter turns IsPositive into the
				// icon text, which is drawn in the font set above.
				icon.SetBinding(Label.TextProperty,
					new Binding {
						Converter = (IValueConverter)App.Current.Resources["BoolToPosNegImageConverter"],
						Path = "IsPositive"
					}
				);
				stack.Children.Add(icon);
				result.Content = stack;
				return result;
			}
		} } }
	}
}
