/*
 * Builds in code the row view for one group item: a Grid with an icon glyph, the group name and an
 * expand/collapse button, with a thin border row beneath. Each displayed value is bound by
 * property name to SessionIndexTreeViewItemGroup, so the grid shows whichever item becomes its
 * binding context. The button's command comes from the page's binding context, and its parameter
 * is the item itself. Styles, fonts and colours are looked up through GetStaticResource.
 */
using System;
using FFImageLoading.Svg.Forms;
using FreshMvvm;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CyriLio.Models;

namespace CyriLio.Pages
{
    public partial class SessionDetailPage 
    {
        /// <summary>
        /// Each call returns a new Grid. The columns are a fixed 50, the remaining width and a
        /// fixed 55, so in a row 400 wide inside its padding the title gets 295.
        /// </summary>
        private object LoadDataTemplate()
        {
            //Session Type Icon
            var sessionTypeIcon = new Label
            {
                FontFamily = (string)GetStaticResource("FontAwesomeRegular"), FontSize = 25,HeightRequest = 35,HorizontalTextAlignment = TextAlignment.Center,
                TextColor = (Color)GetStaticResource("CrDarkGray"), VerticalTextAlignment = TextAlignment.Center
            };
            Grid.SetColumn(sessionTypeIcon, 0);
            Grid.SetRow(sessionTypeIcon, 0);
            // The label uses an icon font, so the ImageSource string is drawn as a glyph and not
            // loaded as an image.
            sessionTypeIcon.SetBinding(Label.TextProperty, nameof(SessionIndexTreeViewItemGroup.ImageSource));

            //Title
            var title = new Label
            {
                TextColor = (Color)GetStaticResource("CrDarkGray"), VerticalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetColumn(title, 1);
            Grid.SetRow(title, 0);
            title.SetBinding(Label.TextProperty, nameof(SessionIndexTreeViewItemGroup.Name));

            //Expandable button (trigger changes the icon when expanded)
            var expandButton = new Button
            {
                HeightRequest = 40,
                Margin = new Thickness(0,0,10,0), Padding = new Thickness(0),
                Style = (GetStaticResource("FontAwesomeRegularButton") as Style),Text="\uF054",
                WidthRequest = 40,
                Triggers =
                {
                    new DataTrigger (typeof (Button))
                    {
                        // While the bound IsExpanded value matches "True", the setter swaps the
                        // glyph; once it stops matching, Text reverts to the initial glyph.
                        Binding = new Binding(nameof (SessionIndexTreeViewItemGroup.IsExpanded)),
                        Value = "True",
                        Setters = {
                            new Setter {
                                Property = Button.TextProperty,
                                Value = "\uF078"
                            }
                        }
                    }
                }
            };
            Grid.SetColumn(expandButton, 2);
            Grid.SetRow(expandButton, 0);
            // The source is the page because the cell's own binding context is the group item, and
            // the command lives on the page's binding context.
            expandButton.SetBinding(Button.CommandProperty, new Binding("BindingContext.ExpandCollapseGroupCommand", source: this));
            // Binding to "." passes the group item itself, so the shared command knows which group
            // to toggle.
            expandButton.SetBinding(Button.CommandParameterProperty, new Binding(".",mode: BindingMode.OneWay));
            // A hidden button still leaves column 2 at its fixed 55 width, which keeps titles
            // aligned across rows.
            expandButton.SetBinding(VisualElement.IsVisibleProperty, new Binding(nameof(SessionIndexTreeViewItemGroup.ShowExpandableIcon),mode: BindingMode.OneWay));

            // Grid Border
            var border = new BoxView
            {
                Margin = new Thickness(0,3,0,0),
                Style = (Style)GetStaticResource("BoxViewBorderStyle"), 
            };
            Grid.SetColumn(border, 0);
            Grid.SetColumnSpan(border, 3);
            Grid.SetRow(border, 1);

            // RowSpacing 0 keeps the 4-high border row directly under the content row.
            var grid = new Grid
            {
                Style = (Style)GetStaticResource("SelectableViewStyle"),
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(1,GridUnitType.Auto)},
                    new RowDefinition { Height = new GridLength(4)}
                },
                RowSpacing = 0,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(50)},
                    new ColumnDefinition { Width = new GridLength(1,GridUnitType.Star)},
                    new ColumnDefinition { Width = new GridLength(55)},
                },
                Children =
                {
                    sessionTypeIcon,
                    title,
                    expandButton,
                    border
                }
            };
            grid.SetBinding(Xamarin.Forms.Layout.PaddingProperty, nameof(SessionIndexTreeViewItemGroup.CellPadding));
            return grid;
        }

        private object GetStaticResource(string key)
        {
            // Page resources override application resources that use the same key. A key found in
            // neither falls through to the application dictionary and fails there.
            if (Resources.TryGetValue(key, out var value))
                return value;
            return Application.Current.Resources[key];
        }
    }
}
