// Stand-in for the phone that the app runs on: it starts the app, shows its top page as numbered lines,
// takes a person's typing, taps, scans, photos and alert answers, and waits until the app is idle.
using System.Collections;
using System.Text;
using CommunityToolkit.Mvvm.Messaging;
using Plugin.Media;
using SealCheck;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using ZXing.Mobile;

namespace PhoneHost
{
    public class Phone : IDisposable
    {
        readonly UiContext ui = new();
        readonly List<AlertArguments> alerts = new();
        readonly List<object> targets = new();
        public readonly List<Exception> Crashes = new();
        public App App;

        public Phone(string databaseFile)
        {
            Device.PlatformServices = new PlatformServices(ui);
            DependencyService.Register<ISystemResourcesProvider, SystemResources>();
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, args) => alerts.Add(args));
            Run(() =>
            {
                App = new App(databaseFile);
                // On a device, the platform sends Appearing and Disappearing as pages are pushed
                // and popped. Here, Shown and the ModalPopped handler send them, and after a pop
                // the page now on top appears again.
                App.ModalPushed += (s, e) => Shown(e.Modal);
                App.ModalPopped += (s, e) => { e.Modal.SendDisappearing(); Shown(Top); };
                Shown(App.MainPage);
            });
            Screen();
        }

        /// <summary>The last modal page, else the main page.</summary>
        public Page Top => App.MainPage.Navigation.ModalStack.LastOrDefault() ?? App.MainPage;

        public AlertArguments Alert => alerts.LastOrDefault(a => !a.Result.Task.IsCompleted);

        static Camera Camera => (Camera)CrossMedia.Current;

        void Shown(Page page)
        {
            page.IsPlatformEnabled = true;
            if (page is NavigationPage nav) foreach (var p in nav.Pages) p.IsPlatformEnabled = true;
            page.SendAppearing();
        }

        /// <summary>Runs the command on the UI thread, waits until the app is idle and returns the screen.</summary>
        public string Do(string command)
        {
            Run(() => Execute(command.Trim()));
            return Screen();
        }

        /// <summary>Runs the action on the UI thread and waits until the app is idle.</summary>
        public void Run(Action action)
        {
            var previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(ui);
            ui.UiThread = Environment.CurrentManagedThreadId;
            try
            {
                ui.Post(_ => action(), null);
                // Unlike a phone, each command gets at most 60 seconds of UI work. After that the
                // screen is returned, even if work may still be in flight.
                var deadline = DateTime.Now.AddSeconds(60);
                while (DateTime.Now < deadline)
                {
                    if (ui.RunOne(0, Crashes.Add)) continue;
                    // Idle: no work in flight but what waits on the person (an open alert or camera).
                    int waiting = alerts.Count(a => !a.Result.Task.IsCompleted) + (Camera.IsOpen ? 1 : 0);
                    if (ui.Running <= waiting && !ui.RunOne(50, Crashes.Add)) break;
                    ui.RunOne(20, Crashes.Add);
                }
            }
            finally { SynchronizationContext.SetSynchronizationContext(previous); }
        }

        void Execute(string command)
        {
            var words = command.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) return;
            string arg = words.Length > 1 ? words[1] : null;
            string rest = words.Length > 2 ? words[2] : "";
            switch (words[0])
            {
                case "type":
                    if (Find(arg) is InputView input) input.Text = rest;
                    break;
                case "tap":
                    Tap(Find(arg) as Element);
                    break;
                case "check":
                    if (Find(arg) is CheckBox box) box.IsChecked = !box.IsChecked;
                    break;
                case "select":
                    if (Find(arg) is ListRow row) row.List.SelectedItem = row.Item;
                    break;
                case "scan":
                    var scanner = Walk(Top).OfType<ZXingScannerView>().FirstOrDefault();
                    if (scanner == null || !scanner.Read(command.Substring(5).Trim())) Console.WriteLine("(the scanner is not reading)");
                    break;
                case "photo":
                    if (Camera.IsOpen) Camera.Shoot(words.Length > 1 ? command.Substring(6).Trim() : null);
                    break;
                case "answer":
                    var alert = Alert;
                    string button = command.Substring(6).Trim();
                    if (alert == null) break;
                    alert.SetResult(string.Equals(button, alert.Accept, StringComparison.OrdinalIgnoreCase));
                    break;
                default:
                    Console.WriteLine("(commands: type N text, tap N, check N, select N, scan CODE, photo FILE, answer BUTTON, quit)");
                    break;
            }
        }

        /// <summary>A line number of the last screen, else the name (x:Name or StyleId) of what it showed.</summary>
        object Find(string key)
        {
            if (int.TryParse(key, out int n) && n >= 1 && n <= targets.Count) return targets[n - 1];
            return targets.FirstOrDefault(t => t is Element e && e.StyleId == key);
        }

        static void Tap(Element element)
        {
            // Unlike a touch on a device, a tap here goes to the first tap recognizer found on the
            // element or its nearest ancestor, whatever the position, and buttons are clicked
            // directly.
            if (element is IButtonController button) { button.SendClicked(); return; }
            // A tap reaches the nearest recognizer, on the element or around it.
            for (var e = element; e != null; e = e.Parent)
            {
                if (e is View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault() is TapGestureRecognizer tap)
                {
                    tap.SendTapped(view);
                    return;
                }
            }
        }

        /// <summary>The visible elements of the page, cells of lists included, in the order drawn.</summary>
        static IEnumerable<Element> Walk(Element element)
        {
            if (element is VisualElement v && !v.IsVisible) yield break;
            if (element is NavigationPage nav) element = nav.CurrentPage;
            yield return element;
            if (element is ListView) yield break;
            foreach (var child in ((IElementController)element).LogicalChildren)
                foreach (var e in Walk(child)) yield return e;
        }

        public string Screen()
        {
            targets.Clear();
            var page = Top is NavigationPage nav ? nav.CurrentPage : Top;
            var sb = new StringBuilder($"== {page.GetType().Name} {page.Title}".TrimEnd() + (Top.IsBusy || page.IsBusy ? " [busy]" : "") + " ==\n");
            foreach (var e in Walk(page))
            {
                if (e is ListView list) Rows(list, sb);
                else Line(e, sb);
            }
            var alert = Alert;
            if (alert != null)
                sb.Append($"-- alert \"{alert.Title}\": \"{alert.Message}\" [{alert.Accept}]".Replace(" []", "") + (alert.Cancel != null ? $" [{alert.Cancel}]" : "") + "\n");
            if (Camera.IsOpen) sb.Append("-- camera open: photo FILE\n");
            return sb.ToString();
        }

        void Line(Element e, StringBuilder sb)
        {
            string text = e switch
            {
                Entry entry => $"\"{entry.Text}\"" + (string.IsNullOrEmpty(entry.Text) ? $" ({entry.Placeholder})" : ""),
                Label label => label.Text,
                Button button => button.Text,
                ImageButton ib => Source(ib.Source),
                Image image => Source(image.Source),
                CheckBox box => box.IsChecked ? "[x]" : "[ ]",
                ActivityIndicator ai => ai.IsRunning ? "running" : null,
                ZXingScannerView sc => sc.IsScanning ? (sc.IsAnalyzing ? "reading" : "paused") : "off",
                _ => null
            };
            if (text == null || (e is Image && text == "" && e.StyleId == null)) return;
            targets.Add(e);
            string disabled = e is VisualElement { IsEnabled: false } ? " (disabled)" : "";
            sb.Append($"{targets.Count}. {(e.StyleId == null ? "" : e.StyleId + " ")}{e.GetType().Name}: {text}{disabled}\n");
        }

        void Rows(ListView list, StringBuilder sb)
        {
            if (list.ItemsSource == null) return;
            foreach (var entry in list.ItemsSource)
            {
                if (list.IsGroupingEnabled)
                {
                    sb.Append($"    [{list.StyleId} group {(entry as IGrouping<object, object>)?.Key}]\n");
                    Cell(list, list.GroupHeaderTemplate, entry, sb);
                    foreach (var item in (IEnumerable)entry) Item(list, item, sb);
                }
                else Item(list, entry, sb);
            }
        }

        void Item(ListView list, object item, StringBuilder sb)
        {
            targets.Add(new ListRow(list, item));
            sb.Append($"{targets.Count}. {list.StyleId} item{(list.SelectedItem == item ? " (selected)" : "")}\n");
            Cell(list, list.ItemTemplate, item, sb);
        }

        void Cell(ListView list, DataTemplate template, object item, StringBuilder sb)
        {
            if (template?.CreateContent() is not ViewCell cell) return;
            cell.Parent = list;
            cell.BindingContext = item;
            foreach (var e in Walk(cell.View)) Line(e, sb);
        }

        static string Source(ImageSource source) => source switch
        {
            FileImageSource file => file.File,
            UriImageSource uri => uri.Uri?.ToString(),
            _ => ""
        };

        record ListRow(ListView List, object Item);

        public void Dispose()
        {
            MessagingCenter.Unsubscribe<Page, AlertArguments>(this, Page.AlertSignalName);
            // The app's process ends with the phone, and its messenger registrations with it.
            WeakReferenceMessenger.Default.Reset();
        }
    }
}
