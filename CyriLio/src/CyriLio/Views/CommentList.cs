/*
 * Shows a scrollable list of comments with an entry for writing a new one, as a Xamarin.Forms
 * grid. A page binds Comments, the two flags and two commands. The list does not add to Comments
 * itself: new text goes to SaveNewCommentCommand, and a tapped comment goes through
 * OnCommentSelectedCommand to CommentSelectedCommand. It scrolls to the newest comment in two
 * places, when Comments is replaced and after a comment is added. Both scrolls are queued on the
 * main thread and target the last child of the stack layout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using CyriLio.Interfaces;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CyriLio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CommentList : Grid
    {
        public static readonly BindableProperty HasCommentsProperty =
            BindableProperty.Create(
                nameof(HasComments),
                typeof(bool),
                typeof(CommentList),
                false,
                BindingMode.OneWay);

        public static readonly BindableProperty CanAddCommentProperty =
            BindableProperty.Create(
                nameof(CanAddComment),
                typeof(bool),
                typeof(CommentList),
                false,
                BindingMode.OneWay);

        public static readonly BindableProperty CommentsProperty =
            BindableProperty.Create(
                nameof(Comments),
                typeof(IEnumerable<IComment>),
                typeof(CommentList),
                new List<IComment>(),
                BindingMode.OneWay,
                propertyChanged: (bindable, oldValue, newValue) =>
                {
                    // The change callback is static, so it reaches this instance's views by
                    // casting the bindable.
                    var commentBindableStackLayout = ((CommentList)bindable).commentBindableStackLayout;
                    // With no child views there is nothing to scroll to, so the callback stops
                    // here.
                    if (!commentBindableStackLayout.Children.Any())
                    {
                        return;
                    }

                    // A null or empty new list also skips the scroll.
                    if (newValue != null && ((IEnumerable<IComment>)newValue).Any())
                    {
                        // The target is captured now, before the queued action runs.
                        // ScrollToLastComment instead picks the last child only when its own
                        // queued action runs.
                        var lastComment = commentBindableStackLayout.Children[commentBindableStackLayout.Children.Count - 1];
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            try
                            {
                                // The jump is not animated. An ArgumentException from the scroll
                                // is swallowed, leaving the view where it was.
                                await ((CommentList)bindable).commentScrollView.ScrollToAsync(lastComment, ScrollToPosition.End, false);
                            }
                            catch (ArgumentException)
                            {
                            }
                        });
                    }
                });

        public static readonly BindableProperty SaveNewCommentCommandProperty =
            BindableProperty.Create(
                nameof(SaveNewCommentCommand),
                typeof(ICommand),
                typeof(CommentList),
                null,
                BindingMode.TwoWay);

        public static readonly BindableProperty CommentSelectedCommandProperty =
            BindableProperty.Create(
                nameof(CommentSelectedCommand),
                typeof(ICommand),
                typeof(CommentList),
                null,
                BindingMode.TwoWay);

        /// <summary>
        /// This list's own views, which the static Comments change callback reaches through the
        /// bindable; the constructor assigns them.
        /// </summary>
        private ScrollView commentScrollView;
        private StackLayout commentBindableStackLayout;
        /// <summary>
        /// Backs NewComment. It is a plain field rather than a bindable property, so the entry's
        /// binding depends on the OnPropertyChanged call in the setter.
        /// </summary>
        private string text;
        /// <summary>
        /// Filled lazily by OnCommentSelectedCommand and reused afterwards.
        /// </summary>
        private Command<IComment> _onCommentSelectedCommand;

        public bool HasComments
        {
            get => (bool)GetValue(HasCommentsProperty);
            set
            {
                if (HasComments == value)
                {
                    return;
                }

                // HasComments also gates ScrollToLastComment, which does nothing while this is
                // false.
                SetValue(HasCommentsProperty, value);
                OnPropertyChanged();
            }
        }

        public string NewComment
        {
            get => text;
            set
            {
                // The comparison is ordinal, so null and the empty string count as different
                // values. Setting empty text over a null value still raises a change.
                if (string.Equals(text, value, StringComparison.Ordinal))
                {
                    return;
                }

                text = value;
                OnPropertyChanged();
            }
        }

        public bool CanAddComment
        {
            get => (bool)GetValue(CanAddCommentProperty);
            set
            {
                if (CanAddComment == value)
                {
                    return;
                }

                SetValue(CanAddCommentProperty, value);
                OnPropertyChanged();
            }
        }

        public IEnumerable<IComment> Comments
        {
            get => (IEnumerable<IComment>)GetValue(CommentsProperty);
            set
            {
                if (Equals(Comments, value))
                {
                    return;
                }

                SetValue(CommentsProperty, value);
                OnPropertyChanged();
            }
        }

        public ICommand SaveNewCommentCommand
        {
            get => (ICommand)GetValue(SaveNewCommentCommandProperty);
            set
            {
                if (Equals(SaveNewCommentCommand, value))
                {
                    return;
                }

                SetValue(SaveNewCommentCommandProperty, value);
                OnPropertyChanged();
            }
        }

        public ICommand CommentSelectedCommand
        {
            get => (ICommand)GetValue(CommentSelectedCommandProperty);
            set
            {
                if (Equals(CommentSelectedCommand, value))
                {
                    return;
                }

                SetValue(CommentSelectedCommandProperty, value);
                // Bindings on OnCommentSelectedCommand are told to re-read it, although the cached
                // wrapper itself stays the same object.
                OnPropertyChanged(nameof(OnCommentSelectedCommand));
                OnPropertyChanged();
            }
        }

        public CommentList()
        {
            // Must run first, because it creates the named views that the next two lines copy into
            // the fields.
            InitializeComponent();

            commentBindableStackLayout = BindableStackLayout;
            commentScrollView = ScrollView;
        }

        /// <summary>
        /// The wrapper is created once. It reads CommentSelectedCommand each time it executes, so
        /// replacing that command needs no new wrapper, and a null command makes a tap do nothing.
        /// </summary>
        public Command<IComment> OnCommentSelectedCommand =>
            _onCommentSelectedCommand ??= new Command<IComment>(comment =>
                CommentSelectedCommand?.Execute(comment));

        public void ScrollToLastComment(bool shouldAnimate = true)
        {
            if (HasComments)
            {
                // The scroll is queued on the main thread, and the last child is read only when
                // the queued action runs.
                Device.BeginInvokeOnMainThread(
                    async () =>
                    {
                        try
                        {
                            // When the layout has no children, the index works out to -1.
                            var lastComment = commentBindableStackLayout.Children[commentBindableStackLayout.Children.Count - 1];
                            await commentScrollView.ScrollToAsync(lastComment, ScrollToPosition.End, shouldAnimate);
                        }
                        catch (ArgumentException)
                        {
                        }
                    });
            }
        }

        private async void OnAddCommentTapped(object sender, EventArgs e)
        {
            // Empty or whitespace-only text, such as "   ", is ignored, and the entry keeps it.
            if (string.IsNullOrWhiteSpace(NewComment))
            {
                return;
            }

            // The command gets the text before the entry is cleared. Clearing first would pass an
            // empty string.
            SaveNewCommentCommand?.Execute(NewComment);
            NewComment = string.Empty;
            // Unfocusing the entry dismisses its keyboard focus after the text is sent.
            commentEntry.Unfocus();

            if (!HasComments)
            {
                // Set before scrolling, because ScrollToLastComment returns without doing anything
                // while HasComments is false.
                HasComments = true;
            }

            // Waits 500 ms before scrolling, since the scroll targets whichever child is last when
            // it runs.
            await Task.Delay(500);
            ScrollToLastComment();
        }
    }
}
