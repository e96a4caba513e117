namespace CyriLio.Views.Templates.Trial {
    using System.Collections.Generic;
    using Xamarin.Forms;
    using Xamarin.Forms.Internals;
    using Xamarin.Forms.Xaml;
    
    
    public partial class PercentCorrectTrialTemplate : Xamarin.Forms.DataTemplate {
        
        private sealed partial class CardLoader {
            
            internal sealed partial class PromptLoader {
                /// <summary>
                /// The chain runs from promptTemplate to the card and then the template;
                /// FindResource and FindReference walk it nearest first.
                /// </summary>
                internal object[] parentValues;
                /// <summary>
                /// This is the owning template, passed unchanged from CardLoader.
                /// </summary>
                internal PercentCorrectTrialTemplate root;

                /// <summary>
                /// Builds one prompt row: the title in the star column, then the minus and plus
                /// frames in two auto columns. Each call returns a new tree.
                /// </summary>
                internal object LoadDataTemplate() {
                    var grid = new Grid();
                    // A new scope per row keeps names registered in one row apart from every other
                    // row.
                    NameScope.SetNameScope(grid, new NameScope());
                    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                    
                    var titleLabel = new Label {
                        Margin = new Thickness(20, 0, 0, 0),
                        TextColor = Color.Black,
                        VerticalTextAlignment = TextAlignment.Center
                    };
                    Grid.SetColumn(titleLabel, 0);
                    titleLabel.SetBinding(Label.TextProperty, new Binding("Title"));
                    grid.Children.Add(titleLabel);
                    
                    // The minus frame stands for negative. It calls
                    // NegativeSelectedForPromptCommand and turns red while IsPositive reads
                    // "False".
                    var negativeFrame = CreateSelectionFrame(1, "BindingContext.NegativeSelectedForPromptCommand", "False", Color.Red, "\uF068");
                    grid.Children.Add(negativeFrame);
                    
                    // The plus frame mirrors the minus frame, turning green while IsPositive reads
                    // "True".
                    var positiveFrame = CreateSelectionFrame(2, "BindingContext.PositiveSelectedForPromptCommand", "True", Color.Green, "\uF067");
                    grid.Children.Add(positiveFrame);
                    
                    return grid;
                }
                
                /// <summary>
                /// column places the frame, and commandPath is resolved against the PcParentView
                /// card rather than the prompt. selectedValue is the IsPositive text that
                /// highlights the frame and whitens the glyph.
                /// </summary>
                private Frame CreateSelectionFrame(int column, string commandPath, string selectedValue, Color selectedColor, string glyph) {
                    var frame = new Frame {
                        BackgroundColor = (Color)FindResource("CrExtraLightBlue"),
                        CornerRadius = 15,
                        HeightRequest = 20,
                        Margin = new Thickness(5),
                        Padding = new Thickness(5),
                        Style = (Style)FindResource("HapticFeedbackStyle"),
                        WidthRequest = 20
                    };
                    Grid.SetColumn(frame, column);
                    
                    var tapGesture = new TapGestureRecognizer();
                    // The source is the card registered as PcParentView, so the command comes from
                    // the card's binding context, not from the prompt. FindReference runs while
                    // the row is built and throws if the card cannot be found.
                    tapGesture.SetBinding(TapGestureRecognizer.CommandProperty, new Binding(commandPath, source: FindReference("PcParentView")));
                    // "." passes the prompt item itself, so the card-level command knows which
                    // prompt was tapped.
                    tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                    frame.GestureRecognizers.Add(tapGesture);
                    
                    var frameTrigger = new DataTrigger(typeof(Frame)) {
                        Binding = new Binding("IsPositive"),
                        Value = selectedValue
                    };
                    // Only the background changes here; the glyph colour is swapped by the
                    // separate trigger on the label.
                    frameTrigger.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = selectedColor });
                    frame.Triggers.Add(frameTrigger);
                    
                    var glyphLabel = new Label {
                        FontFamily = (string)FindResource("FontAwesomeRegular"),
                        FontSize = 20,
                        HorizontalTextAlignment = TextAlignment.Center,
                        Text = glyph,
                        TextColor = (Color)FindResource("CrDarkGray")
                    };
                    
                    var labelTrigger = new DataTrigger(typeof(Label)) {
                        Binding = new Binding("IsPositive"),
                        Value = selectedValue
                    };
                    // White text stays readable on the red or green background that the frame
                    // trigger sets for the same value.
                    labelTrigger.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = Color.White });
                    glyphLabel.Triggers.Add(labelTrigger);
                    
                    frame.Content = glyphLabel;
                    return frame;
                }
                
                /// <summary>
                /// Searches the chain nearest first and then the application resources. A
                /// VisualElement with null Resources is skipped, and a null Application.Current
                /// only skips that last step. A key found nowhere throws KeyNotFoundException.
                /// </summary>
                private object FindResource(string key) {
                    foreach (var parent in parentValues) {
                        if (parent is VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out var elementValue)) {
                            return elementValue;
                        }
                        if (parent is ResourceDictionary dictionary && dictionary.TryGetValue(key, out var dictionaryValue)) {
                            return dictionaryValue;
                        }
                    }
                    if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out var applicationValue)) {
                        return applicationValue;
                    }
                    throw new KeyNotFoundException($"StaticResource not found for key {key}");
                }
                
                /// <summary>
                /// Returns the first object with this name in any parent's name scope, nearest
                /// first. In this chain that is the card's scope, where CardLoader registers
                /// PcParentView.
                /// </summary>
                private object FindReference(string name) {
                    foreach (var parent in parentValues) {
                        if (parent is BindableObject bindable) {
                            // Elements without their own scope give null here and are passed over.
                            var found = NameScope.GetNameScope(bindable)?.FindByName(name);
                            if (found != null) {
                                return found;
                            }
                        }
                    }
                    throw new KeyNotFoundException($"Can not find the object referenced by {name}");
                }
            }
        }
    }
}
