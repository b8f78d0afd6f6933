// Stand-in for the Android device: launches the head's MainLauncher activity, runs the main-thread queue, prints the screen
// as text and turns typed lines into touches, keys and sensor readings (tap, touch, type, back, alert, menu, pin, scan, beacon, notification).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using AppTurismo.Droid.Services;
using FFImageLoading.Forms;
using NControl.Abstractions;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;
using ZXing.Net.Mobile.Forms;
using Switch = Xamarin.Forms.Switch;

namespace AndroidHost
{
    /// <summary>
    /// Drives the app one command at a time: Start launches the activity, each Send runs one typed
    /// line, and Idle handles work that fell due between inputs. Run and Idle install the
    /// platform's main synchronization context, and Settle drains the pending main-thread queue and
    /// syncs renderers before Screen prints the page found from Root through the visible-element
    /// walk. Run swaps Console.Out for a buffer, so Start and Send return their own output, while
    /// Idle writes straight to the console. Alerts queue in arrival order and are answered oldest
    /// first; the awaited task gets true only for "alert ok".
    /// </summary>
    public class Host
    {
        readonly List<(string Text, TaskCompletionSource<bool> Answer)> alerts = new List<(string, TaskCompletionSource<bool>)>();
        FormsAppCompatActivity activity;
        Page shown;
        string snapshot;

        /// <summary>True once the activity finished (back on the first page).</summary>
        public bool Finished => activity?.IsFinishing == true;

        /// <summary>Launches the head's [Activity(MainLauncher = true)] activity; returns what was printed and the first screen.</summary>
        public string Start() => Run(() =>
        {
            PlatformHooks.OpenUri = uri => Console.WriteLine("[open] " + uri);
            // No dialog is drawn, unlike on a device: the alert waits in the list, is printed
            // under each screen and blocks other commands until it is answered.
            PlatformHooks.DisplayAlert = (page, title, message, accept, cancel) =>
            {
                var answer = new TaskCompletionSource<bool>();
                alerts.Add(($"[alert] {title}: {message}" + (accept == null ? "" : $" [{accept}]") + (cancel == null ? "" : $" [{cancel}]"), answer));
                return answer.Task;
            };
            var type = Assembly.Load("AppTurismo.Droid").GetTypes().First(t => t.GetCustomAttribute<Android.App.ActivityAttribute>()?.MainLauncher == true);
            activity = (FormsAppCompatActivity)Activator.CreateInstance(type);
            // the launch intent; APPTURISMO_NOTIFICATION=ZONE stands for a start from a tapped beacon notification
            activity.Intent = Notification(Environment.GetEnvironmentVariable("APPTURISMO_NOTIFICATION"));
            activity.PerformCreate(null);
            activity.PerformStart();
            activity.PerformResume();
        });

        /// <summary>Runs one input line; returns what was printed meanwhile and the screen after the app settled.</summary>
        public string Send(string line) => Run(() => Execute(line.Trim()));

        /// <summary>Runs what fell due while no input came (timers, replies, the end of a video).</summary>
        public void Idle()
        {
            var previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(PlatformHooks.MainContext);
            Settle(false);
            SynchronizationContext.SetSynchronizationContext(previous);
            // A page that came up on its own (home after the splash video) is shown without waiting for input.
            var page = Root == null ? null : Current(Root);
            if (page != shown && page != null)
            {
                shown = page;
                Console.Write(Screen());
            }
        }

        string Run(Action action)
        {
            var previous = SynchronizationContext.Current;
            var console = Console.Out;
            var output = new StringWriter();
            SynchronizationContext.SetSynchronizationContext(PlatformHooks.MainContext);
            Console.SetOut(TextWriter.Synchronized(output));
            try
            {
                Settle(false);
                shown = Root == null ? null : Current(Root);
                snapshot = "";
                Guard(action);
                Settle(true);
                shown = Root == null ? null : Current(Root);
                Console.Write(Screen());
            }
            finally
            {
                Console.SetOut(console);
                SynchronizationContext.SetSynchronizationContext(previous);
            }
            return output.ToString();
        }

        static void Guard(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Console.WriteLine("[error] " + e.GetBaseException().Message);
            }
        }

        // Runs the queue until it stays empty ~300 ms (at most 10 s), giving new elements their renderers as it goes.
        void Settle(bool wait)
        {
            var total = Stopwatch.StartNew();
            var quiet = Stopwatch.StartNew();
            // The loop gives up after 10 s, unlike a device's loop, which never stops. This keeps
            // a queue that keeps posting work from hanging the run, and anything left pending runs
            // at the next Send or Idle.
            while (total.ElapsedMilliseconds < 10000)
            {
                Guard(LayOut);
                if (PlatformHooks.HasPending)
                {
                    Guard(PlatformHooks.RunPending);
                    Guard(() => activity?.SyncRenderers());
                    quiet.Restart();
                    // A page that was shown on the way (the loading page while the data loads) is printed as it goes.
                    var page = Root == null ? null : Current(Root);
                    if (wait && page != shown && page != null)
                    {
                        Console.Write(snapshot);
                        shown = page;
                        snapshot = Screen();
                    }
                }
                else if (!wait || quiet.ElapsedMilliseconds >= 300)
                {
                    break;
                }
                else
                {
                    Thread.Sleep(5);
                }
            }
            Guard(() => activity?.SyncRenderers());
        }

        // The window gives each view it shows a size once (no layout maths: a view not sized yet gets the screen's, in dp),
        // as the renderers' layout pass does on a phone; controls that wait for their Width (the sent profiles list) go on.
        void LayOut()
        {
            var metrics = activity?.Resources.DisplayMetrics;
            if (metrics == null)
                return;
            foreach (var view in Shown().OfType<VisualElement>().Where(v => v.Width < 0).ToList())
                view.Layout(new Rectangle(0, 0, metrics.WidthPixels / metrics.Density, metrics.HeightPixels / metrics.Density));
        }

        void Execute(string line)
        {
            var parts = line.Split(' ', 2);
            var arg = parts.Length > 1 ? parts[1].Trim() : "";
            var args = arg.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            // An open alert covers the page: only the alert (or quitting) takes input.
            if (alerts.Count > 0 && parts[0] != "alert" && parts[0] != "quit" && parts[0] != "")
            {
                Console.WriteLine("[an alert is open: alert ok|cancel]");
                return;
            }
            switch (parts[0])
            {
                case "":
                    break;
                case "quit":
                    activity.PerformPause();
                    activity.PerformStop();
                    break;
                case "tap":
                    Tap(arg);
                    break;
                case "touch":
                    // NAME X Y: a tap at a point; NAME X Y X2 Y2: a drag from the point to the second one (a canvas without x:Name is "canvas")
                    var point = args.Length >= 3 ? (X: double.Parse(args[1], CultureInfo.InvariantCulture), Y: double.Parse(args[2], CultureInfo.InvariantCulture)) : (0, 0);
                    switch (Named(args.FirstOrDefault()) ?? Shown().OfType<SKCanvasView>().FirstOrDefault(c => CanvasName(c) == args.FirstOrDefault()))
                    {
                        case SKCanvasView canvas:
                            var to = args.Length == 5 ? new SKPoint(float.Parse(args[3], CultureInfo.InvariantCulture), float.Parse(args[4], CultureInfo.InvariantCulture)) : new SKPoint((float)point.X, (float)point.Y);
                            // A drag here is one Pressed event, at most one Moved event and one
                            // Released event, whereas a finger on a real screen reports a run of
                            // moves along the way.
                            canvas.SendTouch(SKTouchAction.Pressed, new SKPoint((float)point.X, (float)point.Y));
                            if (args.Length == 5)
                                canvas.SendTouch(SKTouchAction.Moved, to);
                            canvas.SendTouch(SKTouchAction.Released, to);
                            break;
                        case NControlView control:
                            Touch(control, point.X, point.Y);
                            break;
                        default:
                            Console.WriteLine("[no canvas or control named] " + arg);
                            break;
                    }
                    break;
                case "type":
                    // NAME: an x:Name, a search bar's placeholder or a picker's title (the longest that matches; it may hold spaces)
                    var words = arg.Split(' ');
                    var typed = Enumerable.Range(1, words.Length).Reverse().Select(n => (Name: string.Join(" ", words.Take(n)), Text: string.Join(" ", words.Skip(n)).Trim()))
                        .Select(t => (View: Named(t.Name) ?? Shown().FirstOrDefault(e => (e as SearchBar)?.Placeholder == t.Name || (e as Picker)?.Title == t.Name), t.Text))
                        .FirstOrDefault(t => t.View is SearchBar || t.View is Picker || t.View is Slider);
                    switch (typed.View)
                    {
                        case SearchBar search:
                            search.Text = typed.Text;
                            break;
                        case Picker picker when typed.Text == "" || picker.Items.Contains(typed.Text):
                            picker.SelectedIndex = picker.Items.IndexOf(typed.Text);
                            break;
                        case Slider slider:
                            // a drag of its seek bar: the renderer hears the touch start and stop around the new value
                            var drag = Platform.GetRenderer(slider) as Android.Widget.SeekBar.IOnSeekBarChangeListener;
                            drag?.OnStartTrackingTouch((drag as SliderRenderer).Control);
                            // The value jumps straight to its target between the start and stop
                            // calls, with none of the intermediate steps a finger drag on a real
                            // seek bar would report.
                            slider.Value = double.Parse(typed.Text, CultureInfo.InvariantCulture);
                            drag?.OnStopTrackingTouch((drag as SliderRenderer).Control);
                            break;
                        default:
                            Console.WriteLine("[no search bar, picker item or slider] " + arg);
                            break;
                    }
                    break;
                case "back":
                    activity.OnBackPressed();
                    if (activity.IsFinishing)
                        Console.WriteLine("[app closed]");
                    break;
                case "alert":
                    if (alerts.Count == 0)
                    {
                        Console.WriteLine("[no alert]");
                        break;
                    }
                    var answer = alerts[0].Answer;
                    alerts.RemoveAt(0);
                    answer.SetResult(arg == "ok");
                    break;
                case "menu":
                    var master = Shown().OfType<MasterDetailPage>().FirstOrDefault();
                    if (master != null)
                        master.IsPresented = true;
                    break;
                case "pin":
                    var map = Shown().OfType<Map>().FirstOrDefault(m => m.Pins.Any(p => p.IsVisible && p.Label == arg));
                    var pin = map?.Pins.First(p => p.IsVisible && p.Label == arg);
                    if (map == null)
                        Console.WriteLine("[no pin] " + arg);
                    else if (map.SelectedPin == pin)
                        map.SendInfoWindowClicked(pin);
                    else
                        map.SendPinClicked(pin);
                    break;
                case "scan":
                    var scanner = Shown().OfType<ZXingScannerView>().FirstOrDefault();
                    Console.WriteLine("[scan] " + (scanner == null ? "no camera open" : scanner.ScanFile(arg) ?? "no code read"));
                    break;
                case "link":
                    if (Shown().OfType<WebView>().FirstOrDefault() is WebView web)
                    {
                        var navigating = new WebNavigatingEventArgs(WebNavigationEvent.NewPage, new UrlWebViewSource { Url = arg }, arg);
                        web.SendNavigating(navigating);
                        Console.WriteLine(navigating.Cancel ? "[link cancelled] " + arg : "[web loads] " + arg);
                    }
                    else
                        Console.WriteLine("[no web view]");
                    break;
                case "notification":
                    activity.PerformNewIntent(Notification(arg));
                    break;
                case "beacon":
                    if (arg == "none")
                        NativeEstimoteBeaconsManager.ReportBeacon(null, 0, 0);
                    else
                        NativeEstimoteBeaconsManager.ReportBeacon(args[0], ushort.Parse(args[1]), ushort.Parse(args[2]));
                    break;
                default:
                    Console.WriteLine("[commands] tap TEXT | touch NAME X Y [X2 Y2] | type NAME TEXT | back | alert ok|cancel | menu | pin LABEL | scan FILE | link URL | beacon UUID MAJOR MINOR | beacon none | notification ZONE | quit");
                    break;
            }
        }

        // The nearest tappable ancestor of the first element showing text (exact match first, then a part of it) that has one.
        void Tap(string text)
        {
            // "TEXT #N": the Nth element showing TEXT (five identical stars, say).
            var nth = System.Text.RegularExpressions.Regex.Match(text, @"^(.*) #(\d+)$");
            text = nth.Success ? nth.Groups[1].Value : text;
            var candidates = Toolbar().Cast<Element>().Concat(Shown()).ToList();
            var matches = candidates.Where(e => Texts(e).Any(t => t.Split('\n').Contains(text)))
                .Concat(candidates.Where(e => Texts(e).Any(t => t.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0)))
                .Skip(nth.Success ? int.Parse(nth.Groups[2].Value) - 1 : 0);
            foreach (var match in matches)
            {
                // A carousel shows one item at a time: the user swipes to the item before tapping it.
                for (var e = match; e?.Parent != null; e = e.Parent)
                {
                    if (e.Parent is CarouselView carousel)
                        carousel.Position = carousel.ItemsSource.Cast<object>().ToList().IndexOf(e.BindingContext);
                }
                for (var e = match; e != null; e = e.Parent)
                {
                    switch (e)
                    {
                        case MenuItem item:
                            item.Activate();
                            return;
                        case Button button:
                            button.SendClicked();
                            return;
                        case NControlView control:
                            Touch(control, Math.Max(control.Width, 0) / 2, Math.Max(control.Height, 0) / 2);
                            return;
                        case Cell cell when cell.Parent is ListView list:
                            list.NotifyRowTapped(list.RealizedCells.ToList().IndexOf(cell));
                            return;
                        case View view when view.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault() is TapGestureRecognizer tap:
                            tap.SendTapped(view);
                            return;
                        case Layout<View> row when row.Children.OfType<Switch>().Count() == 1:
                            // the switch of the row that the text labels
                            var toggle = row.Children.OfType<Switch>().First();
                            toggle.IsToggled = !toggle.IsToggled;
                            return;
                    }
                }
            }
            Console.WriteLine("[nothing to tap shows] " + text);
        }

        static void Touch(NControlView control, double x, double y)
        {
            var points = new[] { new NGraphics.Point(x, y) };
            control.TouchesBegan(points);
            control.TouchesEnded(points);
        }

        Page Root => Application.Current?.MainPage?.Navigation.ModalStack.LastOrDefault() ?? Application.Current?.MainPage;

        static Page Current(Page page) => page is MasterDetailPage md ? Current(md.Detail) : page is NavigationPage nav ? Current(nav.CurrentPage) : page;

        // The pages from the root to the one shown, whose toolbar items the action bar shows.
        IEnumerable<ToolbarItem> Toolbar()
        {
            for (var page = Root; page != null; page = page is MasterDetailPage md ? md.Detail : (page as NavigationPage)?.CurrentPage)
            {
                foreach (var item in page.ToolbarItems)
                    yield return item;
            }
        }

        // The visible elements in tree order: an open burger menu, then the page shown.
        IEnumerable<Element> Shown() => Root == null ? Enumerable.Empty<Element>() : Visible(Root);

        static IEnumerable<Element> Visible(Element element)
        {
            if ((element is VisualElement visual && !visual.IsVisible) || element is ToolbarItem)
                yield break;
            yield return element;
            var children = element is MasterDetailPage md ? (md.IsPresented ? new Element[] { md.Master, md.Detail } : new Element[] { md.Detail })
                : element is NavigationPage nav ? new Element[] { nav.CurrentPage } : element.LogicalChildren.ToArray();
            foreach (var child in children.Where(c => c != null))
            {
                foreach (var e in Visible(child))
                    yield return e;
            }
        }

        // An element of the screen by its x:Name (the field the XAML generator made for it in an ancestor).
        Element Named(string name) => Shown().FirstOrDefault(e => NameOf(e) == name);

        static string NameOf(Element element)
        {
            for (var a = element.Parent; a != null; a = a.Parent)
            {
                foreach (var field in a.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    if (!field.FieldType.IsValueType && field.GetValue(a) == element)
                        return field.Name;
                }
            }
            return null;
        }

        static string Source(object source) => source switch
        {
            null => null,
            FileImageSource file => file.File,
            UriImageSource uri => uri.Uri?.ToString(),
            _ => source.GetType().Name
        };

        static IEnumerable<string> Texts(Element e)
        {
            var texts = e switch
            {
                Label label => new[] { (Platform.GetRenderer(label) as LabelRenderer)?.Control?.Text ?? label.Text ?? label.FormattedText?.ToString() },
                Button button => new[] { button.Text },
                MenuItem item => new[] { item.Text, Source(item.Icon) },
                TextCell cell => new[] { cell.Text },
                SearchBar search => new[] { search.Text, search.Placeholder },
                Image image => new[] { Source(image.Source) },
                CachedImage image => new[] { Source(image.Source) },
                _ => new string[0]
            };
            return texts.Where(t => !string.IsNullOrEmpty(t));
        }

        string Screen()
        {
            var sb = new StringBuilder();
            var page = Root == null ? null : Current(Root);
            sb.AppendLine($"== {page?.Title} ({page?.GetType().Name}) ==");
            var items = Toolbar().Select(i => Texts(i).FirstOrDefault()).ToList();
            if (items.Count > 0)
                sb.AppendLine("[toolbar] " + string.Join(" | ", items));
            foreach (var e in Shown())
            {
                var index = e.Parent is ListView list ? list.RealizedCells.ToList().IndexOf(e as Cell) : -1;
                if (index >= 0)
                    sb.AppendLine($"- row {index + 1}");
                else if (e.Parent is CarouselView)
                    sb.AppendLine("- carousel item");
                var line = e switch
                {
                    Button b => $"[{b.Text}]",
                    SearchBar s => $"<{s.Placeholder}: {s.Text}>" + (NameOf(s) is string n ? $" ({n})" : ""),
                    Picker p => $"<{p.Title}: {(p.SelectedIndex >= 0 ? p.Items[p.SelectedIndex] : "")}>",
                    Slider sl => $"(slider {sl.Minimum.ToString(CultureInfo.InvariantCulture)}-{sl.Maximum.ToString(CultureInfo.InvariantCulture)}: {sl.Value.ToString(CultureInfo.InvariantCulture)})" + (NameOf(sl) is string sn ? $" ({sn})" : ""),
                    Switch sw => sw.IsToggled ? "(switch on)" : "(switch off)",
                    Image or CachedImage => "(image " + Texts(e).FirstOrDefault() + ")",
                    Map m => string.Join("\n", new[] { m.VisibleRegion == null ? null : "(map centred on " + At(m.VisibleRegion.Center) + ")", m.IsShowingUser && System.Text.RegularExpressions.Regex.IsMatch(Environment.GetEnvironmentVariable("APPTURISMO_GPS") ?? "", @"^\s*-?[\d.]+\s*,\s*-?[\d.]+\s*$") ? "(my location " + Environment.GetEnvironmentVariable("APPTURISMO_GPS") + ")" : null }
                        .Concat(m.Pins.Where(p => p.IsVisible).Select(p => "(pin " + p.Label + (p == m.SelectedPin ? " *selected*" : "") + ") " + At(p.Position))).Where(l => l != null)),
                    WebView w when w.Source is HtmlWebViewSource h => "(web page)" + Html(h.Html),
                    WebView w => "(web " + ((w.Source as UrlWebViewSource)?.Url ?? w.Source?.GetType().Name) + ")",
                    SKCanvasView c => Canvas(c),
                    ZXingScannerView => "(camera)",
                    AppTurismo.Controls.CarouselIndicators ci => "(indicators " + string.Concat((ci.ItemsSource?.Cast<object>() ?? Enumerable.Empty<object>()).Select((_, i) => i == ci.Position ? "●" : "○")) + ")",
                    _ => string.Join(" / ", Texts(e))
                };
                if (!string.IsNullOrWhiteSpace(line))
                    sb.AppendLine(line.Trim());
            }
            foreach (var alert in alerts)
                sb.AppendLine(alert.Text);
            return sb.ToString();
        }

        // An HTML page as text: its images, its links as "[text -> url]", a line per block.
        static string Html(string html)
        {
            var text = Regex.Replace(html ?? "", @"<(head|style|script)\b.*?</\1>", "", RegexOptions.Singleline | RegexOptions.IgnoreCase);
            text = Regex.Replace(text, @"<img\b[^>]*?src=""([^""]*)""[^>]*>", "\n(image $1)\n", RegexOptions.IgnoreCase);
            text = Regex.Replace(text, @"<a\b[^>]*?href=""([^""]*)""[^>]*>(.*?)</a>", "[$2 -> $1]", RegexOptions.Singleline | RegexOptions.IgnoreCase);
            text = Regex.Replace(text, @"</?(div|p|br|li|h\d)\b[^>]*>", "\n", RegexOptions.IgnoreCase);
            text = WebUtility.HtmlDecode(Regex.Replace(text, "<[^>]*>", ""));
            return "\n" + string.Join("\n", text.Split('\n').Select(l => Regex.Replace(l, @"\s+", " ").Trim()).Where(l => l.Length > 0));
        }

        static string At(Position p) => p.Latitude.ToString("0.0000", CultureInfo.InvariantCulture) + "," + p.Longitude.ToString("0.0000", CultureInfo.InvariantCulture);

        // The intent a tapped notification of the beacon zone sends to the head's activity (none: a plain launch).
        static Android.Content.Intent Notification(string zone) =>
            string.IsNullOrEmpty(zone) ? new Android.Content.Intent() : new Android.Content.Intent().PutExtra(AppTurismo.Droid.MainActivity.NotificationZoneExtra, zone);

        static string CanvasName(SKCanvasView canvas) => NameOf(canvas) ?? "canvas";

        static string Canvas(SKCanvasView canvas)
        {
            var name = CanvasName(canvas);
            var path = Path.Combine(Path.GetTempPath(), "appturismo-" + Environment.ProcessId + "-" + name + ".png");
            canvas.SavePng(path);
            return $"(canvas {name}: {path})";
        }
    }
}
