// Stand-in for the phone platform (what Xamarin.Forms' Android/iOS part does), which cannot run here.
// It renders nothing: it gives Xamarin.Forms its platform services, starts the app, sends Appearing and
// Disappearing as pages are shown, pushed and popped, answers alerts and action sheets from answers the
// caller queued, and writes the shown page as text.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using CyriLio.Interfaces;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Platform
{
    public static class PhonePlatform
    {
        private static readonly object Subscriber = new object();
        private static readonly Queue<string> QueuedAnswers = new Queue<string>();
        private static readonly List<string> ShownAlerts = new List<string>();
        private static Application _application;
        private static bool _initialized;

        /// <summary>Every alert and action sheet shown, as "title: message", oldest first.</summary>
        public static IReadOnlyList<string> Alerts
        {
            get { lock (ShownAlerts) return ShownAlerts.ToArray(); }
        }

        /// <summary>Gives Xamarin.Forms this platform's services; call before the app is created (later calls do nothing).</summary>
        public static void Init()
        {
            if (_initialized) return;
            _initialized = true;
            Device.PlatformServices = new PlatformServices();
            Device.Info = new PhoneDeviceInfo();
            DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();
            DependencyService.Register<IKeyboardHelper, KeyboardHelper>();

            MessagingCenter.Subscribe<Page, AlertArguments>(Subscriber, Page.AlertSignalName, (page, alert) =>
            {
                Record(alert.Title, alert.Message);
                var answer = NextAnswer();
                alert.SetResult(alert.Accept != null && answer == alert.Accept);
            });
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(Subscriber, Page.ActionSheetSignalName, (page, sheet) =>
            {
                Record(sheet.Title, string.Join(", ", sheet.Buttons));
                sheet.SetResult(NextAnswer() ?? sheet.Cancel);
            });
        }

        /// <summary>The answer (button text) the next alert or action sheet gets; an alert with none is cancelled.</summary>
        public static void Answer(params string[] answers)
        {
            lock (QueuedAnswers)
                foreach (var answer in answers) QueuedAnswers.Enqueue(answer);
        }

        /// <summary>Starts the app and shows its main page, as the platform does at launch.</summary>
        public static void Start(Application application)
        {
            _application = application;
            application.ModalPushing += (s, e) => Disappear(ShownPage);
            application.ModalPushed += (s, e) => { Watch(e.Modal as NavigationPage); Appear(e.Modal); };
            application.ModalPopped += (s, e) => { Disappear(e.Modal); Appear(ShownPage); };
            Watch(application.MainPage as NavigationPage);
            if (application.MainPage is MasterDetailPage main)
            {
                Watch(main.Detail as NavigationPage);
                main.PropertyChanging += (s, e) => { if (e.PropertyName == nameof(MasterDetailPage.Detail)) Disappear(main.Detail); };
                main.PropertyChanged += (s, e) =>
                {
                    if (e.PropertyName != nameof(MasterDetailPage.Detail)) return;
                    Watch(main.Detail as NavigationPage);
                    Appear(main.Detail);
                };
            }

            Enable(application.MainPage);
            application.SendStart();
            Appear(ShownPage);
        }

        public static void Resume()
        {
            _application.SendResume();
        }

        /// <summary>The page the user sees: the top modal page, else the main page's detail, down to its navigation stack's top.</summary>
        public static Page ShownPage
        {
            get
            {
                var page = _application.MainPage.Navigation.ModalStack.LastOrDefault() ?? _application.MainPage;
                while (true)
                {
                    switch (page)
                    {
                        case MasterDetailPage masterDetail when !masterDetail.IsPresented:
                            page = masterDetail.Detail;
                            continue;
                        case MasterDetailPage masterDetail:
                            page = masterDetail.Master;
                            continue;
                        case NavigationPage navigation:
                            page = navigation.CurrentPage;
                            continue;
                        default:
                            return page;
                    }
                }
            }
        }

        /// <summary>The shown page as text: its title, toolbar and title view, then its labels, buttons, entries and list rows in order.</summary>
        public static string Describe() => Describe(ShownPage);

        public static string Describe(Page page)
        {
            var text = new StringBuilder();
            text.AppendLine($"[{page.Title}]");
            foreach (var item in page.ToolbarItems)
                text.AppendLine($"  (toolbar) {item.Text}");
            if (NavigationPage.GetTitleView(page) is View titleView)
                Write(titleView, text, 1);
            Write(page, text, 1);
            return text.ToString();
        }

        private static void Write(Element element, StringBuilder text, int depth)
        {
            if (element is VisualElement visual && !visual.IsVisible)
                return;

            var line = element switch
            {
                Label label => label.Text ?? string.Concat(label.FormattedText?.Spans.Select(s => s.Text) ?? Enumerable.Empty<string>()),
                Button button => $"[{button.Text}]",
                Entry entry => $"<{(string.IsNullOrEmpty(entry.Text) ? entry.Placeholder : entry.Text)}>",
                Editor editor => $"<{(string.IsNullOrEmpty(editor.Text) ? editor.Placeholder : editor.Text)}>",
                Switch toggle => $"({(toggle.IsToggled ? "on" : "off")})",
                CheckBox check => $"({(check.IsChecked ? "x" : " ")})",
                TimePicker time => $"<{DateTime.Today.Add(time.Time):h:mm tt}>",
                Picker picker => $"<{picker.SelectedItem}>",
                _ => null
            };
            if (!string.IsNullOrWhiteSpace(line))
                text.Append(' ', depth * 2).AppendLine(line);

            foreach (var child in ((IElementController)element).LogicalChildren)
                Write(child, text, depth + 1);
        }

        private static void Watch(NavigationPage navigation)
        {
            if (navigation == null) return;
            navigation.Pushed += (s, e) =>
            {
                var stack = navigation.Navigation.NavigationStack;
                if (stack.Count > 1) Disappear(stack[stack.Count - 2]);
                Appear(e.Page);
            };
            navigation.Popped += (s, e) => { Disappear(e.Page); Appear(navigation.CurrentPage); };
        }

        private static void Appear(Page page)
        {
            Enable(Leaf(page));
            ((IPageController)Leaf(page))?.SendAppearing();
        }

        /// <summary>
        /// Marks a page as shown by the platform, as a renderer does; until then Xamarin.Forms holds the
        /// page's alerts back.
        /// </summary>
        private static void Enable(Page page) =>
            typeof(VisualElement).GetProperty("IsPlatformEnabled", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(page, true);

        private static void Disappear(Page page) => ((IPageController)Leaf(page))?.SendDisappearing();

        private static Page Leaf(Page page) => page switch
        {
            NavigationPage navigation => Leaf(navigation.CurrentPage),
            MasterDetailPage masterDetail => Leaf(masterDetail.Detail),
            _ => page
        };

        private static string NextAnswer()
        {
            lock (QueuedAnswers) return QueuedAnswers.Count > 0 ? QueuedAnswers.Dequeue() : null;
        }

        private static void Record(string title, string message)
        {
            lock (ShownAlerts) ShownAlerts.Add($"{title}: {message}");
        }

        private sealed class KeyboardHelper : IKeyboardHelper
        {
            public void HideKeyboard() { }
        }
    }
}
