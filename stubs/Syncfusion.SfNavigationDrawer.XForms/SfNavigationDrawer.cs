// Stand-in for the Syncfusion.SfNavigationDrawer.XForms package (not served here): only what CyriLio sets or binds.
// The page content (ContentView) with a drawer (DrawerHeaderView over DrawerContentView) laid over it at the
// Position edge, shown only while IsOpen; tapping the dimmed content closes it.
using Xamarin.Forms;

namespace Syncfusion.SfNavigationDrawer.XForms
{
    public enum Position { Left, Right, Top, Bottom }

    public class SfNavigationDrawer : Xamarin.Forms.ContentView
    {
        public static readonly BindableProperty ContentViewProperty = Create(nameof(ContentView), typeof(View), null);
        public static readonly BindableProperty DrawerHeaderViewProperty = Create(nameof(DrawerHeaderView), typeof(View), null);
        public static readonly BindableProperty DrawerContentViewProperty = Create(nameof(DrawerContentView), typeof(View), null);
        public static readonly BindableProperty DrawerHeightProperty = Create(nameof(DrawerHeight), typeof(double), 200d);
        public static readonly BindableProperty DrawerWidthProperty = Create(nameof(DrawerWidth), typeof(double), 200d);
        public static readonly BindableProperty DrawerHeaderHeightProperty = Create(nameof(DrawerHeaderHeight), typeof(double), 100d);
        public static readonly BindableProperty DrawerFooterHeightProperty = Create(nameof(DrawerFooterHeight), typeof(double), 0d);
        public static readonly BindableProperty PositionProperty = Create(nameof(Position), typeof(Position), Position.Left);
        public static readonly BindableProperty EnableSwipeGestureProperty = Create(nameof(EnableSwipeGesture), typeof(bool), true);
        public static readonly BindableProperty IsOpenProperty = BindableProperty.Create(nameof(IsOpen), typeof(bool),
            typeof(SfNavigationDrawer), false, BindingMode.TwoWay, propertyChanged: (b, o, n) => ((SfNavigationDrawer)b).ShowDrawer());

        private readonly Grid _root = new Grid();
        private readonly BoxView _backdrop = new BoxView { Color = Color.Black, Opacity = 0.3 };
        private readonly Grid _drawer = new Grid { BackgroundColor = Color.White, RowSpacing = 0 };

        public SfNavigationDrawer()
        {
            var tap = new TapGestureRecognizer();
            tap.Tapped += (s, e) => IsOpen = false;
            _backdrop.GestureRecognizers.Add(tap);

            var swipe = new SwipeGestureRecognizer { Direction = SwipeDirection.Left | SwipeDirection.Right | SwipeDirection.Up | SwipeDirection.Down };
            swipe.Swiped += OnSwiped;
            _root.GestureRecognizers.Add(swipe);

            Content = _root;
            Arrange();
        }

        /// <summary>The page content under the drawer.</summary>
        public View ContentView
        {
            get => (View)GetValue(ContentViewProperty);
            set => SetValue(ContentViewProperty, value);
        }

        public View DrawerHeaderView
        {
            get => (View)GetValue(DrawerHeaderViewProperty);
            set => SetValue(DrawerHeaderViewProperty, value);
        }

        public View DrawerContentView
        {
            get => (View)GetValue(DrawerContentViewProperty);
            set => SetValue(DrawerContentViewProperty, value);
        }

        /// <summary>Drawer size for Position Top and Bottom.</summary>
        public double DrawerHeight
        {
            get => (double)GetValue(DrawerHeightProperty);
            set => SetValue(DrawerHeightProperty, value);
        }

        /// <summary>Drawer size for Position Left and Right.</summary>
        public double DrawerWidth
        {
            get => (double)GetValue(DrawerWidthProperty);
            set => SetValue(DrawerWidthProperty, value);
        }

        public double DrawerHeaderHeight
        {
            get => (double)GetValue(DrawerHeaderHeightProperty);
            set => SetValue(DrawerHeaderHeightProperty, value);
        }

        /// <summary>Space kept empty at the drawer's foot.</summary>
        public double DrawerFooterHeight
        {
            get => (double)GetValue(DrawerFooterHeightProperty);
            set => SetValue(DrawerFooterHeightProperty, value);
        }

        /// <summary>The edge the drawer comes from.</summary>
        public Position Position
        {
            get => (Position)GetValue(PositionProperty);
            set => SetValue(PositionProperty, value);
        }

        /// <summary>Whether a swipe from the drawer's edge opens it (and a swipe back closes it).</summary>
        public bool EnableSwipeGesture
        {
            get => (bool)GetValue(EnableSwipeGestureProperty);
            set => SetValue(EnableSwipeGestureProperty, value);
        }

        public bool IsOpen
        {
            get => (bool)GetValue(IsOpenProperty);
            set => SetValue(IsOpenProperty, value);
        }

        private static BindableProperty Create(string name, System.Type type, object defaultValue) =>
            BindableProperty.Create(name, type, typeof(SfNavigationDrawer), defaultValue,
                propertyChanged: (b, o, n) => ((SfNavigationDrawer)b).Arrange());

        private void Arrange()
        {
            _drawer.Children.Clear();
            _drawer.RowDefinitions = new RowDefinitionCollection
            {
                new RowDefinition { Height = DrawerHeaderHeight },
                new RowDefinition { Height = GridLength.Star },
                new RowDefinition { Height = DrawerFooterHeight }
            };
            // The footer row always stays empty here, as no footer view can be set, unlike
            // Syncfusion's drawer with its DrawerFooterView.
            if (DrawerHeaderView != null) _drawer.Children.Add(DrawerHeaderView, 0, 0);
            if (DrawerContentView != null) _drawer.Children.Add(DrawerContentView, 0, 1);

            var vertical = Position == Position.Top || Position == Position.Bottom;
            _drawer.HeightRequest = vertical ? DrawerHeight : -1;
            _drawer.WidthRequest = vertical ? -1 : DrawerWidth;
            _drawer.VerticalOptions = Position == Position.Top ? LayoutOptions.Start : Position == Position.Bottom ? LayoutOptions.End : LayoutOptions.Fill;
            _drawer.HorizontalOptions = Position == Position.Left ? LayoutOptions.Start : Position == Position.Right ? LayoutOptions.End : LayoutOptions.Fill;

            _root.Children.Clear();
            if (ContentView != null) _root.Children.Add(ContentView);
            _root.Children.Add(_backdrop);
            _root.Children.Add(_drawer);
            ShowDrawer();
        }

        /// <summary>
        /// The drawer shows or hides at once here, with no slide, whereas Syncfusion's drawer
        /// animates in from its edge.
        /// </summary>
        private void ShowDrawer() => _backdrop.IsVisible = _drawer.IsVisible = IsOpen;

        private void OnSwiped(object sender, SwipedEventArgs e)
        {
            // A swipe anywhere over the page counts here, whereas Syncfusion's drawer opens only
            // from a swipe that starts near its edge.
            if (!EnableSwipeGesture) return;
            // The swipe away from the drawer's edge opens it; the opposite swipe closes it.
            var open = Position == Position.Bottom ? SwipeDirection.Up : Position == Position.Top ? SwipeDirection.Down
                     : Position == Position.Left ? SwipeDirection.Right : SwipeDirection.Left;
            var close = open == SwipeDirection.Up ? SwipeDirection.Down : open == SwipeDirection.Down ? SwipeDirection.Up
                      : open == SwipeDirection.Right ? SwipeDirection.Left : SwipeDirection.Right;
            if (e.Direction == open) IsOpen = true;
            else if (e.Direction == close) IsOpen = false;
        }
    }
}
