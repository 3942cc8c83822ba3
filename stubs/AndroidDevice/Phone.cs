// Stand-in for an Android device running the app: it plays Android and Xamarin.Forms' Android
// platform. It gives Forms its platform services on one main loop, creates App as the activity
// would, shows the current page as text, takes the user's typing and touches as commands, shows
// alerts and takes their answers, and follows navigation.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using DewPoint;
using DewPoint.Controls;
using Syncfusion.XForms.Accordion;
using Syncfusion.XForms.Buttons;
using Syncfusion.XForms.ComboBox;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace AndroidStandIn
{
    public class Phone : IPlatformServices
    {
        static readonly Rectangle ScreenBounds = new Rectangle(0, 0, 411, 731);
        static readonly BindablePropertyKey IsFocusedKey = (BindablePropertyKey)typeof(VisualElement)
            .GetField("IsFocusedPropertyKey", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).GetValue(null);

        static readonly object AlertReceiver = new object();

        readonly BlockingCollection<Action> mainLoop = new BlockingCollection<Action>();
        readonly List<AlertArguments> alerts = new List<AlertArguments>();
        readonly MainLoopContext context;
        int mainThreadId;
        NavigationPage navigation;

        public Phone()
        {
            context = new MainLoopContext(this);
            Device.PlatformServices = this;
            Device.Info = new ScreenInfo();
            DependencyService.Register<ISystemResourcesProvider, SystemResources>();
            // One phone at a time takes the app's alerts.
            MessagingCenter.Unsubscribe<Page, AlertArguments>(AlertReceiver, Page.AlertSignalName);
            // Alerts are only queued here, not shown as dialogs as on Android; the awaited
            // DisplayAlert task stays open until Answer sets its result, oldest alert first.
            MessagingCenter.Subscribe<Page, AlertArguments>(AlertReceiver, Page.AlertSignalName, (page, alert) => alerts.Add(alert));
        }

        public App App { get; private set; }

        public Page CurrentPage
        {
            get { return navigation.CurrentPage; }
        }

        public bool Quit { get; private set; }

        // Creates App as the activity does, and shows its first page.
        public string Start()
        {
            RunOnMainLoop(() =>
            {
                App = new App();
                navigation = (NavigationPage)App.MainPage;
                navigation.Pushed += (sender, e) => Show(navigation.Navigation.NavigationStack.Reverse().Skip(1).First(), e.Page);
                navigation.Popped += (sender, e) => Show(e.Page, navigation.CurrentPage);
                EnablePlatform(navigation);
                navigation.Layout(ScreenBounds);
                navigation.SendAppearing();
            });
            return Screen();
        }

        // Carries out one command as the user would, and returns the screen once the app has settled.
        public string Do(string command)
        {
            string[] words = command.Trim().Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
            string verb = words.Length > 0 ? words[0] : "";
            string name = words.Length > 1 ? words[1] : "";
            string rest = words.Length > 2 ? words[2] : "";
            switch (verb)
            {
                case "type":
                    RunOnMainLoop(() => Type(Find<Entry>(name), rest));
                    break;
                case "tap":
                    RunOnMainLoop(() => Tap(name + (rest == "" ? "" : " " + rest)));
                    break;
                case "pick":
                    RunOnMainLoop(() =>
                    {
                        SfComboBox combo = Find<SfComboBox>(name);
                        int index = combo.DataSource.Cast<object>().Select(item => item.ToString()).ToList().IndexOf(rest);
                        combo.SelectedIndex = index >= 0 ? index : throw new ArgumentException("No item " + rest + " in " + name + ".");
                    });
                    break;
                case "back":
                    RunOnMainLoop(() => navigation.SendBackButtonPressed());
                    break;
                case "ok":
                case "cancel":
                    RunOnMainLoop(() => Answer(verb == "ok"));
                    break;
                case "wait":
                    Wait(TimeSpan.FromSeconds(double.Parse(name, System.Globalization.CultureInfo.InvariantCulture)));
                    break;
                case "quit":
                    Quit = true;
                    return "";
                default:
                    throw new ArgumentException("Unknown command: " + command + " (type, tap, pick, back, ok, cancel, wait, quit)");
            }
            return Screen();
        }

        // Runs the main loop for a while, as time passes with the phone in the hand.
        public void Wait(TimeSpan time)
        {
            RunUntilSettled(time, true);
            RunUntilSettled(Timeout.InfiniteTimeSpan);
        }

        void RunOnMainLoop(Action action)
        {
            mainLoop.Add(action);
            RunUntilSettled(Timeout.InfiniteTimeSpan);
        }

        // Settled: nothing is queued, and no async handler of the app is running but those that wait
        // for an alert's answer. Returns early when the time given runs out; with wholeTime, only then.
        public void RunUntilSettled(TimeSpan limit, bool wholeTime = false)
        {
            SynchronizationContext previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(context);
            mainThreadId = Environment.CurrentManagedThreadId;
            DateTime end = limit == Timeout.InfiniteTimeSpan ? DateTime.MaxValue : DateTime.Now + limit;
            try
            {
                while (true)
                {
                    if (mainLoop.TryTake(out Action action))
                    {
                        action();
                        continue;
                    }
                    // Unlike Android's looper, which never stops, this loop returns once settled
                    // or out of time: one handler awaiting an open alert gives Running 1 against 1
                    // alert, so it stops and the screen can be read.
                    if (context.Running <= alerts.Count && !wholeTime || DateTime.Now >= end)
                    {
                        return;
                    }
                    if (mainLoop.TryTake(out action, 20))
                    {
                        action();
                    }
                }
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previous);
            }
        }

        void Show(Page leaving, Page coming)
        {
            leaving.SendDisappearing();
            EnablePlatform(coming);
            coming.Layout(ScreenBounds);
            coming.SendAppearing();
        }

        static void EnablePlatform(Element root)
        {
            if (root is VisualElement visual)
            {
                visual.IsPlatformEnabled = true;
            }
            foreach (Element child in ((IElementController)root).LogicalChildren)
            {
                EnablePlatform(child);
            }
            if (root is Page page)
            {
                if (NavigationPage.GetTitleView(page) is View titleView)
                {
                    EnablePlatform(titleView);
                }
                page.DescendantAdded -= OnDescendantAdded;
                page.DescendantAdded += OnDescendantAdded;
            }
        }

        static void OnDescendantAdded(object sender, ElementEventArgs e)
        {
            if (e.Element is VisualElement visual)
            {
                visual.IsPlatformEnabled = true;
            }
        }

        // A finger on the entry, the keyboard's text, then a touch elsewhere.
        static void Type(Entry entry, string text)
        {
            ((IVisualElementController)entry).SetValueFromRenderer(IsFocusedKey, true);
            ((IElementController)entry).SetValueFromRenderer(Entry.TextProperty, text);
            ((IVisualElementController)entry).SetValueFromRenderer(IsFocusedKey, false);
        }

        void Tap(string name)
        {
            object target = Find<object>(name);
            switch (target)
            {
                case ToolbarItem item:
                    ((IMenuItemController)item).Activate();
                    break;
                case Button button:
                    button.SendClicked();
                    break;
                case CheckBox checkBox:
                    checkBox.IsChecked = !checkBox.IsChecked;
                    break;
                case View view:
                    foreach (TapGestureRecognizer tap in view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList())
                    {
                        tap.SendTapped(view);
                    }
                    break;
            }
        }

        void Answer(bool ok)
        {
            if (alerts.Count == 0)
            {
                throw new ArgumentException("No alert is open.");
            }
            AlertArguments alert = alerts[0];
            alerts.RemoveAt(0);
            alert.SetResult(ok && alert.Accept != null);
        }

        // Finds a view on the screen or a toolbar item of the current page by its x:Name, else by the
        // text it shows.
        public T Find<T>(string name) where T : class
        {
            Page page = CurrentPage;
            object named = page.FindByName(name);
            if (named is T && (named is ToolbarItem || VisibleViews(page).Contains(named)))
            {
                return (T)named;
            }
            object byText = (object)page.ToolbarItems.FirstOrDefault(item => item.Text == name)
                ?? VisibleViews(page).FirstOrDefault(view => TextOf(view) == name);
            return byText as T ?? throw new ArgumentException("Nothing called " + name + " on the screen.");
        }

        static string TextOf(Element view)
        {
            switch (view)
            {
                case Label label: return label.Text;
                case Button button: return button.Text;
                case SfRadioButton radio: return radio.Text;
                default: return null;
            }
        }

        static IEnumerable<Element> VisibleViews(Element root)
        {
            if (root is VisualElement visual && !visual.IsVisible)
            {
                yield break;
            }
            yield return root;
            IEnumerable<Element> children = ((IElementController)root).LogicalChildren;
            if (root is AccordionItem item && !item.IsExpanded)
            {
                children = new[] { item.Header };
            }
            foreach (Element child in children)
            {
                foreach (Element view in VisibleViews(child))
                {
                    yield return view;
                }
            }
        }

        // The page as a person sees it.
        public string Screen()
        {
            var screen = new StringBuilder();
            Page page = CurrentPage;
            View titleView = NavigationPage.GetTitleView(page);
            string title = titleView == null ? page.Title : string.Join(" ", VisibleViews(titleView).OfType<Label>().Select(label => label.Text));
            screen.AppendLine("==== " + title + " ====");
            if (page.ToolbarItems.Count > 0)
            {
                screen.AppendLine("Toolbar: " + string.Join(" | ", page.ToolbarItems.Select(item => item.Order == ToolbarItemOrder.Secondary ? item.Text
                    : item.Text + " (" + ((item.IconImageSource as FileImageSource)?.File ?? "") + ")")));
            }
            foreach (Element element in VisibleViews(page).Skip(1))
            {
                string line = Describe(element);
                if (!string.IsNullOrEmpty(line))
                {
                    screen.AppendLine(line);
                }
            }
            string clipboard = Xamarin.Essentials.Clipboard.GetTextAsync().Result;
            if (clipboard != null)
            {
                screen.AppendLine("Clipboard: " + clipboard);
            }
            foreach (AlertArguments alert in alerts)
            {
                screen.AppendLine("ALERT " + alert.Title + ": " + alert.Message.Replace(Environment.NewLine, " ").Replace("\n", " ")
                    + (alert.Accept == null ? "" : " [" + alert.Accept + "]") + " [" + alert.Cancel + "]");
            }
            return screen.ToString();
        }

        static string Describe(Element element)
        {
            switch (element)
            {
                case Label label:
                    return label.Text;
                case Entry entry:
                    return entry.StyleId + ": " + entry.Text;
                case Button button:
                    return "[ " + button.Text + " ]" + (button.TextColor.Luminosity > 0.6 ? " (greyed)" : "");
                case SfRadioButton radio:
                    return (radio.IsChecked == true ? "(o) " : "( ) ") + radio.Text;
                case CheckBox checkBox:
                    return (checkBox.IsChecked ? "[x] " : "[ ] ") + checkBox.StyleId;
                case SfComboBox combo:
                    return combo.StyleId + ": " + combo.SelectedItem + " (v)";
                case Image image when image.StyleId != null:
                    return "[" + image.StyleId + "]";
                case ActivityIndicator indicator:
                    return indicator.IsRunning ? "(working...)" : null;
                case AdControlView _:
                    return "[ ad banner ]";
                case BoxView pointer when pointer.Parent is Layout<View> layout:
                    // A pointer drawn over a bar: where it stands along the bar.
                    BoxView bar = layout.Children.OfType<BoxView>().First();
                    if (bar == pointer || bar.Width <= 0)
                    {
                        return null;
                    }
                    return pointer.StyleId + ": " + (100 * pointer.TranslationX / bar.Width).ToString("0") + "% along " + bar.StyleId + (pointer.Opacity < 0.5 ? " (dimmed)" : "");
                default:
                    return null;
            }
        }

        // IPlatformServices: what Xamarin.Forms asks of the Android platform.
        public bool IsInvokeRequired
        {
            // The main thread here is whichever thread last ran RunUntilSettled, where Android
            // compares against its fixed main looper.
            get { return Environment.CurrentManagedThreadId != mainThreadId; }
        }

        public string RuntimePlatform
        {
            get { return Device.Android; }
        }

        public OSAppTheme RequestedTheme
        {
            // Always light, whereas Android reads the system's night mode, so the app never sees a
            // dark theme.
            get { return OSAppTheme.Light; }
        }

        public void BeginInvokeOnMainThread(Action action)
        {
            // Queued actions run only when RunUntilSettled next drains the loop, unlike Android's
            // main looper, which runs them on its own.
            mainLoop.Add(action);
        }

        public Ticker CreateTicker()
        {
            return new NoAnimationTicker();
        }

        public Assembly[] GetAssemblies()
        {
            return AppDomain.CurrentDomain.GetAssemblies();
        }

        public string GetHash(string input)
        {
            return GetMD5Hash(input);
        }

        public string GetMD5Hash(string input)
        {
            return string.Concat(MD5.HashData(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
        }

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 14;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                case NamedSize.Caption: return 12;
                case NamedSize.Title: return 24;
                default: return 16;
            }
        }

        public Color GetNamedColor(string name)
        {
            return Color.Default;
        }

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            using (var client = new HttpClient())
            {
                return new MemoryStream(await client.GetByteArrayAsync(uri, cancellationToken));
            }
        }

        public IIsolatedStorageFile GetUserStoreForApplication()
        {
            // Throws, where Android hands the app an isolated store.
            throw new NotSupportedException("No isolated storage on this device.");
        }

        public void OpenUriAction(Uri uri)
        {
            // Only prints the address to standard error, where Android starts an activity to open
            // it; the app stays on its page.
            Console.Error.WriteLine("Open: " + uri);
        }

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            // Ticks go through the same queue, so a callback runs only while the loop is drained;
            // returning false disposes the timer, ending the repeats as on Android.
            timer = new Timer(state => BeginInvokeOnMainThread(() =>
            {
                if (!callback())
                {
                    timer.Dispose();
                }
            }), null, interval, interval);
        }

        public void QuitApplication()
        {
            Quit = true;
        }

        // Sizes as Android would measure the views: text by its length and font size.
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            // Sizes are estimated from text length rather than measured by native views as on
            // Android: a 10-character label at size 14 is 10 × 14 × 0.55 = 77 wide and 14 × 1.4 =
            // 19.6 tall on one line.
            double fontSize = (view as IFontElement)?.FontSize ?? 14;
            double width = double.IsInfinity(widthConstraint) ? ScreenBounds.Width : widthConstraint;
            switch (view)
            {
                case Label label:
                    double textWidth = (label.Text ?? "").Length * fontSize * 0.55;
                    double lines = Math.Max(1, Math.Ceiling(textWidth / Math.Max(1, width)));
                    return new SizeRequest(new Size(Math.Min(textWidth, width), lines * fontSize * 1.4));
                case Entry _:
                    return new SizeRequest(new Size(Math.Min(width, 200), fontSize * 2.4));
                case Button button:
                    return new SizeRequest(new Size(Math.Min(width, (button.Text ?? "").Length * fontSize * 0.6 + 32), 48));
                case SfRadioButton radio:
                    return new SizeRequest(new Size(Math.Min(width, (radio.Text ?? "").Length * radio.FontSize * 0.6 + 40), 40));
                case AdControlView _:
                    return new SizeRequest(new Size(width, 50));
                default:
                    return new SizeRequest(new Size(Math.Min(width, 48), 48));
            }
        }

        class NoAnimationTicker : Ticker
        {
            // Animations end at once.
            public override bool SystemEnabled
            {
                // Android's ticker steps animations frame by frame while the system allows them;
                // this one reports itself off at all times.
                get { return false; }
            }

            protected override void DisableTimer()
            {
            }

            protected override void EnableTimer()
            {
            }
        }

        class ScreenInfo : DeviceInfo
        {
            public override Size PixelScreenSize
            {
                get { return new Size(ScreenBounds.Width * ScalingFactor, ScreenBounds.Height * ScalingFactor); }
            }

            public override Size ScaledScreenSize
            {
                get { return ScreenBounds.Size; }
            }

            /// <summary>
            /// A fixed density on the fixed ScreenBounds, so the pixel size is 411 × 2.625 by 731 ×
            /// 2.625, about 1079 by 1919, on any machine, where Android reports the device's own
            /// display metrics.
            /// </summary>
            public override double ScalingFactor
            {
                get { return 2.625; }
            }
        }

        class SystemResources : ISystemResourcesProvider
        {
            public IResourceDictionary GetSystemResources()
            {
                return new ResourceDictionary();
            }
        }

        // The main loop's context: continuations come back to the loop, and the count of running
        // async void handlers tells when the app has settled.
        class MainLoopContext : SynchronizationContext
        {
            readonly Phone phone;
            int running;

            public MainLoopContext(Phone phone)
            {
                this.phone = phone;
            }

            public int Running
            {
                get { return running; }
            }

            public override void Post(SendOrPostCallback callback, object state)
            {
                phone.mainLoop.Add(() => callback(state));
            }

            public override void Send(SendOrPostCallback callback, object state)
            {
                callback(state);
            }

            public override void OperationStarted()
            {
                Interlocked.Increment(ref running);
            }

            public override void OperationCompleted()
            {
                Interlocked.Decrement(ref running);
            }

            public override SynchronizationContext CreateCopy()
            {
                return this;
            }
        }
    }
}
