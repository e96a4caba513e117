// Stand-in for the Syncfusion.SfListView.XForms package (not served here): only what CyriLio calls, sets or binds.
// A scrolling list on plain Xamarin.Forms: one row per ItemsSource item through ItemTemplate (or its selector),
// grouped by DataSource.GroupDescriptors under GroupHeaderTemplate rows; rebuilt whenever the items change.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Syncfusion.DataSource;
using Xamarin.Forms;
using SfDataSource = Syncfusion.DataSource.DataSource;

namespace Syncfusion.ListView.XForms
{
    public enum AutoFitMode { None, Height, DynamicHeight }

    /// <summary>Type of SfListView.ListViewCachingStrategy (named apart from Xamarin.Forms.ListViewCachingStrategy).</summary>
    public enum CachingStrategy { CreateNewTemplate, RecycleTemplate }

    public enum SelectionMode { None, Single, Multiple }

    /// <summary>Same values as Xamarin.Forms.ScrollToPosition.</summary>
    public enum ScrollToPosition { MakeVisible, Start, Center, End }

    public enum ScrollState { Idle, Dragging, Programmatic }

    public class ScrollStateChangedEventArgs : EventArgs
    {
        public ScrollStateChangedEventArgs(ScrollState scrollState) => ScrollState = scrollState;

        public ScrollState ScrollState { get; }
    }

    public class SfListView : ScrollView
    {
        public static readonly BindableProperty ItemsSourceProperty = Create(nameof(ItemsSource), typeof(IEnumerable));
        public static readonly BindableProperty ItemTemplateProperty = Create(nameof(ItemTemplate), typeof(DataTemplate));
        public static readonly BindableProperty GroupHeaderTemplateProperty = Create(nameof(GroupHeaderTemplate), typeof(DataTemplate));
        public static readonly BindableProperty DataSourceProperty = Create(nameof(DataSource), typeof(SfDataSource));

        private readonly StackLayout _rows = new StackLayout { Spacing = 0 };
        private readonly List<KeyValuePair<object, View>> _itemRows = new List<KeyValuePair<object, View>>();
        private bool _scrollingToItem;

        public SfListView()
        {
            Content = _rows;
            Scrolled += (sender, e) =>
            {
                // A scroll that ScrollTo did not ask for comes from the user.
                if (_scrollingToItem) return;
                OnScrollStateChanged(ScrollState.Dragging);
                OnScrollStateChanged(ScrollState.Idle);
            };
        }

        public event EventHandler<ScrollStateChangedEventArgs> ScrollStateChanged;

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        /// <summary>Template of an item row; a DataTemplateSelector picks one per item.</summary>
        public DataTemplate ItemTemplate
        {
            get => (DataTemplate)GetValue(ItemTemplateProperty);
            set => SetValue(ItemTemplateProperty, value);
        }

        /// <summary>Template of a group header row; its binding context is a GroupResult.</summary>
        public DataTemplate GroupHeaderTemplate
        {
            get => (DataTemplate)GetValue(GroupHeaderTemplateProperty);
            set => SetValue(GroupHeaderTemplateProperty, value);
        }

        public SfDataSource DataSource
        {
            get => (SfDataSource)GetValue(DataSourceProperty);
            set => SetValue(DataSourceProperty, value);
        }

        /// <summary>Rows always take their content's height here.</summary>
        public AutoFitMode AutoFitMode { get; set; }

        /// <summary>Rows are rebuilt from their templates on every change here.</summary>
        public CachingStrategy ListViewCachingStrategy { get; set; }

        public SelectionMode SelectionMode { get; set; } = SelectionMode.Single;

        public Color SelectionBackgroundColor { get; set; }

        public void ScrollTo(object item) => ScrollTo(item, ScrollToPosition.Start, false);

        /// <summary>Scrolls the item's row into view, at the given place.</summary>
        public void ScrollTo(object item, ScrollToPosition position, bool disableAnimation)
        {
            var row = _itemRows.FirstOrDefault(r => Equals(r.Key, item)).Value;
            if (row == null) return;

            OnScrollStateChanged(ScrollState.Programmatic);
            _scrollingToItem = true;
            try
            {
                // The returned task ends when the platform reports the scroll done; nothing waits for it.
                _ = ScrollToAsync(row, (Xamarin.Forms.ScrollToPosition)(int)position, !disableAnimation);
            }
            finally
            {
                _scrollingToItem = false;
            }
            OnScrollStateChanged(ScrollState.Idle);
        }

        private void OnScrollStateChanged(ScrollState state) =>
            ScrollStateChanged?.Invoke(this, new ScrollStateChangedEventArgs(state));

        private static BindableProperty Create(string name, Type type) =>
            BindableProperty.Create(name, type, typeof(SfListView), null, propertyChanged: OnSourceChanged);

        private static void OnSourceChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var list = (SfListView)bindable;
            if (oldValue is INotifyCollectionChanged oldItems) oldItems.CollectionChanged -= list.OnItemsChanged;
            if (newValue is INotifyCollectionChanged newItems) newItems.CollectionChanged += list.OnItemsChanged;
            if (oldValue is SfDataSource oldSource) oldSource.GroupDescriptors.CollectionChanged -= list.OnItemsChanged;
            if (newValue is SfDataSource newSource) newSource.GroupDescriptors.CollectionChanged += list.OnItemsChanged;
            list.Rebuild();
        }

        private void OnItemsChanged(object sender, NotifyCollectionChangedEventArgs e) => Rebuild();

        private void Rebuild()
        {
            _rows.Children.Clear();
            _itemRows.Clear();
            var items = ItemsSource?.Cast<object>().ToList() ?? new List<object>();
            var groupBy = DataSource?.GroupDescriptors.Select(d => d.PropertyName).ToList() ?? new List<string>();
            AddRows(items, groupBy, 0);
        }

        /// <summary>Groups by groupBy[level] (groups in order of first appearance) and recurses; item rows at the last level.</summary>
        private void AddRows(List<object> items, List<string> groupBy, int level)
        {
            if (level == groupBy.Count)
            {
                foreach (var item in items)
                    _itemRows.Add(new KeyValuePair<object, View>(item, AddRow(ItemTemplate, item)));
                return;
            }

            foreach (var group in items.GroupBy(item => item?.GetType().GetProperty(groupBy[level])?.GetValue(item)))
            {
                var members = group.ToList();
                AddRow(GroupHeaderTemplate, new GroupResult(group.Key, members));
                AddRows(members, groupBy, level + 1);
            }
        }

        private View AddRow(DataTemplate template, object context)
        {
            if (template is DataTemplateSelector selector) template = selector.SelectTemplate(context, this);
            var content = template?.CreateContent();
            var row = (content as ViewCell)?.View ?? content as View
                      ?? new Label { Text = (context as GroupResult)?.Key?.ToString() ?? context?.ToString() };
            row.BindingContext = context;
            _rows.Children.Add(row);
            return row;
        }
    }
}
