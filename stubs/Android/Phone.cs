// Stands in for the Android device itself: its main thread, its settings, its screen (the shown page's text written to standard output) and the hands of its user.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using CarouselView.FormsPlugin.Abstractions;
using Plugin.Connectivity;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;
using AWebView = Android.Webkit.WebView;

namespace Android.StandIn
{
    public static class Phone
    {
        /// <summary>
        /// The screen never rotates or changes size: every page is laid out at 360 by 640, whatever
        /// configuration changes the activity declares.
        /// </summary>
        public const double ScreenWidth = 360, ScreenHeight = 640;

        static readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        static readonly Thread main = new Thread(Loop) { IsBackground = true, Name = "main" };
        static readonly List<object> dialogs = new List<object>();
        static readonly ConditionalWeakTable<VisualElement, IVisualElementRenderer> renderers = new ConditionalWeakTable<VisualElement, IVisualElementRenderer>();
        static readonly Dictionary<System.Type, MethodInfo> paints = new Dictionary<System.Type, MethodInfo>();
        static readonly ConditionalWeakTable<ITemplatedItemsList<Cell>, Dictionary<int, Cell>> rows = new ConditionalWeakTable<ITemplatedItemsList<Cell>, Dictionary<int, Cell>>();
        // The canvases painted since the page appeared, and whether each drew anything.
        static readonly Dictionary<View, bool> painted = new Dictionary<View, bool>();
        static List<Page> attached = new List<Page>();
        static FormsAppCompatActivity activity;
        static string shown, failure;

        internal static readonly object Dialogs = new object();
        internal static readonly HashSet<string> Granted = new HashSet<string>();
        internal static readonly ModalNavigation Modals = new ModalNavigation();

        static Phone()
        {
            main.Start();
            // DEVICE_OFFLINE=1 starts the device with no connection.
            if (Environment.GetEnvironmentVariable("DEVICE_OFFLINE") == "1")
            {
                ((ConnectivityImplementation)CrossConnectivity.Current).IsConnected = false;
            }
        }

        // The app's files folder (Context.FilesDir).
        public static string DataFolder { get; set; } = Environment.GetEnvironmentVariable("DEVICE_DATA") ?? Path.Combine(Environment.CurrentDirectory, "device-data");

        // How the user answers the permission dialog.
        public static bool AllowPermissions { get; set; } = true;

        public static bool Online
        {
            get { return CrossConnectivity.Current.IsConnected; }
            set { Run(() => ((ConnectivityImplementation)CrossConnectivity.Current).IsConnected = value); }
        }

        public static List<Uri> OpenedUris { get; } = new List<Uri>();

        // What went wrong on the main thread: unhandled exceptions, failed renderers and paints.
        public static List<Exception> Errors { get; } = new List<Exception>();

        public static IList<Notification> Notifications
        {
            get { lock (NotificationManager.Device.Shown) return NotificationManager.Device.Shown.Values.ToList(); }
        }

        public static string Screen => Run(() => Refresh().Text);

        public static Page CurrentPage => Run(() => Innermost(Root()));

        internal static bool IsMainThread => Thread.CurrentThread == main;

        // Android starts the activity: OnCreate, OnStart and OnResume on the main thread.
        public static T Launch<T>(Intent intent = null) where T : FormsAppCompatActivity, new()
        {
            return Run(() =>
            {
                var started = new T { Intent = intent ?? new Intent(Android.App.Application.Context, typeof(T)) };
                activity = started;
                started.Create(null);
                started.Start();
                started.Resume();
                return started;
            });
        }

        public static void Close()
        {
            Run(() =>
            {
                activity?.Finish();
                activity = null;
                lock (dialogs)
                {
                    dialogs.Clear();
                }
                Refresh();
            });
        }

        public static void Run(Action action)
        {
            Run<object>(() =>
            {
                action();
                return null;
            });
        }

        public static T Run<T>(Func<T> func)
        {
            return IsMainThread ? func() : OnMainThread(func).GetAwaiter().GetResult();
        }

        public static void WaitUntil(Func<bool> condition, int timeoutMs = 15000)
        {
            var end = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            while (!Run(condition))
            {
                if (DateTime.UtcNow > end)
                {
                    throw new TimeoutException("Still waiting. The screen shows:\n" + Screen);
                }
                Thread.Sleep(20);
            }
        }

        public static void WaitFor(string text, int timeoutMs = 15000)
        {
            WaitUntil(() => Refresh().Text.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0, timeoutMs);
        }

        // The visible element whose text, placeholder, title, icon, x:Name or AutomationId is the given one (see Match).
        public static Element Find(string target)
        {
            return Run(() => Match(Refresh(), target));
        }

        public static void Tap(string target)
        {
            Run(() =>
            {
                var walk = Refresh();
                var dialog = TopDialog();
                if (dialog != null)
                {
                    Answer(dialog, target);
                    return;
                }
                if (target == "←" && walk.Bar != null)
                {
                    walk.Bar.PopAsync();
                    return;
                }
                if (target == "≡" && walk.Bar?.Parent is FlyoutPage flyout)
                {
                    flyout.IsPresented = !flyout.IsPresented;
                    return;
                }
                foreach (var web in walk.WebViews)
                {
                    var link = web.Links.FirstOrDefault(l => Same(l.Key, target));
                    if (link.Key != null)
                    {
                        web.Click(link.Value);
                        return;
                    }
                }
                Tap(Match(walk, target) ?? throw NotShown(target, walk));
            });
        }

        public static void Tap(Element element)
        {
            Run(() =>
            {
                if (element is Button button)
                {
                    if (button.IsEnabled)
                    {
                        button.SendClicked();
                    }
                    return;
                }
                if (element is Switch toggle)
                {
                    toggle.IsToggled = !toggle.IsToggled;
                    return;
                }
                for (var e = element; e != null && !(e is Page); e = e.Parent)
                {
                    var taps = (e as View)?.GestureRecognizers.OfType<TapGestureRecognizer>().ToList();
                    if (taps?.Count > 0)
                    {
                        taps.ForEach(t => t.SendTapped((View)e));
                        return;
                    }
                    if (e is Cell cell && cell.Parent is ListView list)
                    {
                        var at = ((ITemplatedItemsView<Cell>)list).TemplatedItems.GetGroupAndIndexOfItem(cell.BindingContext);
                        list.NotifyRowTapped(at.Item1, at.Item2, cell);
                        return;
                    }
                }
                throw new InvalidOperationException("Nothing answers a tap on " + element);
            });
        }

        public static void Type(string target, string text, bool pressEnter = false)
        {
            Run(() =>
            {
                var input = Get<InputView>(target);
                // The whole text arrives in one change, so TextChanged fires once with the full
                // text, where a user typing on a device makes one change per character.
                input.Text = text;
                if (pressEnter && input is Entry entry)
                {
                    entry.SendCompleted();
                }
            });
        }

        public static void Toggle(string target, bool on) => Run(() => Get<Switch>(target).IsToggled = on);

        public static void Pick(string target, string item)
        {
            Run(() =>
            {
                var picker = Get<Picker>(target);
                var index = picker.Items.ToList().FindIndex(i => Same(i, item));
                picker.SelectedIndex = index >= 0 ? index : throw new InvalidOperationException("'" + item + "' is not an item of " + target + ": " + string.Join(", ", picker.Items));
            });
        }

        // The user pulls the shown list down to refresh it.
        public static void PullToRefresh()
        {
            Run(() =>
            {
                var walk = Refresh();
                (walk.Elements.OfType<ListView>().FirstOrDefault(l => l.IsPullToRefreshEnabled) ?? throw NotShown("a list to refresh", walk)).BeginRefresh();
            });
        }

        // The user's finger across the shown carousel: to the left shows the next page, to the right the one before.
        public static void Swipe(bool left)
        {
            Run(() =>
            {
                var walk = Refresh();
                var carousel = walk.Elements.OfType<CarouselViewControl>().FirstOrDefault() ?? throw NotShown("a carousel", walk);
                var last = (carousel.ItemsSource?.Cast<object>().Count() ?? 1) - 1;
                carousel.Position = Math.Max(0, Math.Min(last, carousel.Position + (left ? 1 : -1)));
            });
        }

        // The back button: closes a dialog or the flyout drawer, then asks the page, then pops a modal page, then leaves the app.
        public static void Back()
        {
            Run(() =>
            {
                switch (TopDialog())
                {
                    case AlertArguments alert: alert.SetResult(false); return;
                    case ActionSheetArguments sheet: sheet.SetResult(null); return;
                }
                var drawer = attached.OfType<FlyoutPage>().FirstOrDefault(f => f.IsPresented);
                if (drawer != null)
                {
                    drawer.IsPresented = false;
                    return;
                }
                var root = Root();
                if (root == null || root.SendBackButtonPressed())
                {
                    return;
                }
                if (Modals.ModalStack.Count > 0)
                {
                    activity.Application.NavigationProxy.PopModalAsync();
                    return;
                }
                Close();
            });
        }

        internal static void Post(Action action)
        {
            queue.Add(action);
        }

        internal static Task<T> OnMainThread<T>(Func<T> func)
        {
            var result = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            Post(() =>
            {
                try
                {
                    result.SetResult(func());
                }
                catch (Exception ex)
                {
                    result.SetException(ex);
                }
            });
            return result.Task;
        }

        internal static async void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            do
            {
                await Task.Delay(interval).ConfigureAwait(false);
            }
            while (await OnMainThread(() => Guard(callback)));
        }

        internal static void OpenUri(Uri uri)
        {
            // Only web links open; any other scheme throws as on a device with no app to handle
            // it, though a device with a mail or phone app would open mailto: or tel: links.
            if (uri.Scheme != "http" && uri.Scheme != "https")
            {
                throw new ActivityNotFoundException("No Activity found to handle Intent { act=android.intent.action.VIEW dat=" + uri + " }");
            }
            lock (OpenedUris)
            {
                OpenedUris.Add(uri);
            }
            Print("browser opened " + uri);
        }

        internal static void Open(object dialog)
        {
            lock (dialogs)
            {
                dialogs.Add(dialog);
            }
        }

        internal static void Print(string message)
        {
            Console.WriteLine("device: " + message);
        }

        internal static void Crash(Exception ex)
        {
            lock (Errors)
            {
                Errors.Add(ex);
            }
            Console.Error.WriteLine("device: the app failed on the main thread: " + ex);
        }

        static bool Guard(Func<bool> callback)
        {
            try
            {
                return callback();
            }
            catch (Exception ex)
            {
                // An exception in a timer callback is recorded and stops that timer while the app
                // goes on, whereas on a device it would end the app.
                Crash(ex);
                return false;
            }
        }

        static void Loop()
        {
            SynchronizationContext.SetSynchronizationContext(new MainContext());
            var next = DateTime.UtcNow;
            while (true)
            {
                if (queue.TryTake(out var action, 50))
                {
                    try
                    {
                        action();
                    }
                    catch (Exception ex)
                    {
                        // A failing posted action is recorded and the loop goes on to the next
                        // one, whereas on Android an unhandled exception on the main thread ends
                        // the process.
                        Crash(ex);
                    }
                }
                if (DateTime.UtcNow < next)
                {
                    continue;
                }
                // Left to itself, the loop redraws the screen at most once every 200 ms, not once
                // per frame as a device does; actions such as Tap redraw on their own.
                next = DateTime.UtcNow.AddMilliseconds(200);
                try
                {
                    Refresh();
                }
                catch (Exception ex)
                {
                    if (ex.Message != failure)
                    {
                        Console.Error.WriteLine("device: screen not drawn: " + ex.Message);
                    }
                    failure = ex.Message;
                }
            }
        }

        static Page Root()
        {
            return activity == null ? null : Modals.Top ?? activity.Content;
        }

        static Page Innermost(Page page)
        {
            while (page is FlyoutPage || page is IPageContainer<Page>)
            {
                page = page is FlyoutPage flyout ? flyout.Detail : ((IPageContainer<Page>)page).CurrentPage;
            }
            return page;
        }

        static void Attach(Page page, List<Page> pages)
        {
            if (page == null)
            {
                return;
            }
            pages.Add(page);
            if (page is FlyoutPage flyout)
            {
                Attach(flyout.Flyout, pages);
                Attach(flyout.Detail, pages);
            }
            else if (page is IPageContainer<Page> container)
            {
                Attach(container.CurrentPage, pages);
            }
        }

        // Shows the current page: its pages appear, its elements get their renderers, its canvases paint, and its text is printed when it changed.
        static Walk Refresh()
        {
            var root = Root();
            var pages = new List<Page>();
            Attach(root, pages);
            attached.Except(pages).ToList().ForEach(p => p.SendDisappearing());
            var appearing = pages.Except(attached).ToList();
            attached = pages;
            if (appearing.Count > 0)
            {
                painted.Clear();
            }
            appearing.ForEach(p => p.SendAppearing());

            var walk = new Walk();
            walk.Lines.Add("---- " + (Innermost(root)?.GetType().Name ?? "home screen") + " ----");
            Visit(root, walk);
            // The root page gets the full screen; no status bar or navigation bar takes room from
            // it, as they would on a device.
            root?.Layout(new Rectangle(0, 0, ScreenWidth, ScreenHeight));
            // Each canvas paints once after the pages last changed; one that invalidates itself
            // later is not repainted until another page appears, unlike a device, which redraws an
            // invalidated SKCanvasView.
            foreach (var canvas in walk.Canvases.Where(c => !painted.ContainsKey(c)))
            {
                painted[canvas] = false;
                try
                {
                    painted[canvas] = (bool)paints[canvas.GetType()].Invoke(canvas, null);
                }
                catch (TargetInvocationException ex)
                {
                    Crash(ex.InnerException);
                }
            }
            switch (TopDialog())
            {
                case AlertArguments alert:
                    walk.Lines.AddRange(new[] { "+-- " + alert.Title, "| " + alert.Message, "| " + string.Join(" ", new[] { alert.Cancel, alert.Accept }.Where(b => b != null).Select(b => "[" + b + "]")) });
                    break;
                case ActionSheetArguments sheet:
                    walk.Lines.Add("+-- " + sheet.Title);
                    walk.Lines.AddRange(sheet.Buttons.Append(sheet.Destruction).Append(sheet.Cancel).Where(b => b != null).Select(b => "| [" + b + "]"));
                    break;
            }
            if (walk.Text != shown)
            {
                shown = walk.Text;
                Console.WriteLine(shown);
            }
            return walk;
        }

        static void Visit(Element element, Walk walk)
        {
            if (element == null || element is VisualElement hidden && !hidden.IsVisible)
            {
                return;
            }
            walk.Elements.Add(element);
            if (element is VisualElement visual)
            {
                visual.IsPlatformEnabled = true;
                var renderer = renderers.GetValue(visual, CreateRenderer);
                if (PaintMethod(visual.GetType()) != null)
                {
                    walk.Canvases.Add((View)visual);
                }
                if (renderer is WebViewRenderer web && web.Control != null)
                {
                    walk.WebViews.Add(web.Control);
                    walk.Lines.Add("web: " + (web.Control.Title ?? "loading"));
                    walk.Lines.AddRange(web.Control.Links.Select(l => "[" + l.Key + "]"));
                }
            }
            var text = Text(element);
            if (!string.IsNullOrWhiteSpace(text))
            {
                (walk.Row ?? walk.Lines).Add(text.Replace('\n', ' ').Trim());
            }
            switch (element)
            {
                case FlyoutPage flyout:
                    ((IFlyoutPageController)flyout).FlyoutBounds = new Rectangle(0, 0, ScreenWidth * 0.8, ScreenHeight);
                    ((IFlyoutPageController)flyout).DetailBounds = new Rectangle(0, 0, ScreenWidth, ScreenHeight);
                    Visit(flyout.IsPresented ? flyout.Flyout : null, walk);
                    Visit(flyout.Detail, walk);
                    break;
                case NavigationPage navigation when navigation.CurrentPage != null:
                    if (NavigationPage.GetHasNavigationBar(navigation.CurrentPage))
                    {
                        walk.Bar = navigation;
                        var toolbar = (renderers.GetValue(navigation, CreateRenderer) as Views.ViewGroup)?.Children.OfType<AndroidX.AppCompat.Widget.Toolbar>().FirstOrDefault();
                        walk.Lines.Add((navigation.CurrentPage.Navigation.NavigationStack.Count > 1 ? "[←] " : navigation.Parent is FlyoutPage ? "[≡] " : "") + navigation.CurrentPage.Title + (toolbar?.Background == null ? "" : "  (toolbar " + toolbar.Background + ")"));
                    }
                    Visit(navigation.CurrentPage, walk);
                    break;
                case IPageContainer<Page> container:
                    Visit(container.CurrentPage, walk);
                    break;
                case ListView list:
                    var items = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
                    for (var group = 0; list.IsGroupingEnabled && group < items.Count; group++)
                    {
                        Row(items.GetGroup(group).HeaderContent, "# ", walk);
                        Rows(items.GetGroup(group), walk);
                    }
                    if (!list.IsGroupingEnabled)
                    {
                        Rows(items, walk);
                    }
                    break;
                case ViewCell cell:
                    Visit(cell.View, walk);
                    break;
                default:
                    ((IElementController)element).LogicalChildren.ToList().ForEach(child => Visit(child, walk));
                    break;
            }
        }

        // Like Android's list adapter, a row keeps its cell until another item comes to its position.
        static void Rows(ITemplatedItemsList<Cell> items, Walk walk)
        {
            var cells = rows.GetOrCreateValue(items);
            // Every item of the list gets a cell and is printed, not only the rows that fit on the
            // screen as on a device.
            for (var index = 0; index < items.ListProxy.Count; index++)
            {
                if (!cells.TryGetValue(index, out var cell) || !Equals(cell.BindingContext, items.ListProxy[index]))
                {
                    cells[index] = cell = items[index];
                }
                // A row whose colour stands out from its list's is highlighted.
                var highlighted = cell is ViewCell row && row.View != null && row.View.BackgroundColor != Color.Default && row.View.BackgroundColor != ((ListView)cell.Parent).BackgroundColor;
                Row(cell, highlighted ? "> " : "- ", walk);
            }
        }

        static void Row(Cell cell, string mark, Walk walk)
        {
            var outer = walk.Row;
            walk.Row = new List<string>();
            var first = walk.Elements.Count;
            Visit(cell, walk);
            if (cell is ViewCell viewCell && viewCell.View != null)
            {
                var height = cell.Height > 0 ? cell.Height : viewCell.View.Measure(ScreenWidth, double.PositiveInfinity, MeasureFlags.IncludeMargins).Request.Height;
                viewCell.View.Layout(new Rectangle(0, 0, ScreenWidth, height));
            }
            if (walk.Row.Count > 0)
            {
                walk.Lines.Add(mark + string.Join(" | ", walk.Row));
                walk.Elements.Skip(first).ToList().ForEach(e => walk.RowOf[e] = walk.Lines.Last());
            }
            walk.Row = outer;
        }

        static string Text(Element element)
        {
            switch (element)
            {
                case Label label: return Transform(label.FormattedText?.ToString() ?? label.Text, label.TextTransform);
                case Button button: return "[" + Transform(button.Text, button.TextTransform) + "]" + (button.IsEnabled ? "" : " (disabled)");
                case Entry entry: return "<" + (string.IsNullOrEmpty(entry.Text) ? entry.Placeholder : entry.IsPassword ? new string('*', entry.Text.Length) : entry.Text) + ">";
                case Editor editor: return "<" + (string.IsNullOrEmpty(editor.Text) ? editor.Placeholder : editor.Text) + ">";
                case Switch toggle: return toggle.IsToggled ? "(on)" : "(off)";
                case Picker picker: return "<" + (picker.SelectedIndex >= 0 ? picker.Items[picker.SelectedIndex] : picker.Title) + " v>";
                case ActivityIndicator indicator: return indicator.IsRunning ? "(busy)" : null;
                case TextCell cell: return string.IsNullOrEmpty(cell.Detail) ? cell.Text : cell.Text + " / " + cell.Detail;
                // A picture that answers a tap shows by its icon's name, a canvas that drew something as a mark.
                default: return Icon(element) is string icon ? "[" + icon + "]" : element is View view && painted.TryGetValue(view, out var drew) && drew ? "●" : null;
            }
        }

        // The name of a picture's icon file ("welviTec.Images.close.svg" is "close") where a tap on the picture, or on a layout
        // around it, is answered.
        static string Icon(Element element)
        {
            var file = element is Image image ? (image.Source as FileImageSource)?.File : element.GetType().GetProperty("ResourceId")?.GetValue(element) as string;
            for (var e = element; file != null && e is View view; e = e.Parent)
            {
                if (view.GestureRecognizers.OfType<TapGestureRecognizer>().Any())
                {
                    var name = Path.GetFileNameWithoutExtension(file);
                    return name.Substring(name.LastIndexOf('.') + 1);
                }
            }
            return null;
        }

        static string Transform(string text, TextTransform transform)
        {
            return transform == TextTransform.Uppercase ? text?.ToUpperInvariant() : transform == TextTransform.Lowercase ? text?.ToLowerInvariant() : text;
        }

        // Where several show the same, "TARGET 2" is the second of them and "TARGET in TEXT" the one whose row shows TEXT.
        static Element Match(Walk walk, string target, Func<Element, bool> fits = null)
        {
            var found = Matches(walk, target, fits);
            var numbered = Regex.Match(target, @"^(.+) (\d+)$");
            var within = target.Split(new[] { " in " }, 2, StringSplitOptions.None);
            if (found.Count == 0 && numbered.Success)
            {
                found = Matches(walk, numbered.Groups[1].Value, fits).Skip(int.Parse(numbered.Groups[2].Value) - 1).ToList();
            }
            else if (found.Count == 0 && within.Length == 2)
            {
                found = Matches(walk, within[0], fits).Where(e => walk.RowOf.TryGetValue(e, out var row) && row.IndexOf(within[1].Trim(), StringComparison.OrdinalIgnoreCase) >= 0).ToList();
            }
            return found.FirstOrDefault();
        }

        // What is shown under that name, the text typed or picked in a field last.
        static List<Element> Matches(Walk walk, string target, Func<Element, bool> fits)
        {
            string Raw(Element e) => e is Label l ? l.FormattedText?.ToString() ?? l.Text : e is Button b ? b.Text : e is Picker p ? p.Title : e is TextCell c ? c.Text : Icon(e);
            var shown = walk.Elements.Where(fits ?? (e => true)).ToList();
            return shown.Where(e => e.StyleId == target || e.AutomationId == target || Same(Raw(e), target)
                    || e is Entry entry && Same(entry.Placeholder, target) || e is Editor editor && Same(editor.Placeholder, target))
                .Concat(walk.Elements.Select(e => NameScope.GetNameScope(e)?.FindByName(target) as Element).Where(shown.Contains))
                .Concat(shown.Where(e => e is InputView input && Same(input.Text, target) || e is Picker picker && picker.SelectedIndex >= 0 && Same(picker.Items[picker.SelectedIndex], target)))
                .Distinct().ToList();
        }

        // A switch, field or picker with no name of its own is reached by the label shown just before it.
        static T Get<T>(string target) where T : Element
        {
            var walk = Refresh();
            var label = Match(walk, target, e => e is Label);
            return Match(walk, target, e => e is T) as T ?? (label == null ? null : walk.Elements.Skip(walk.Elements.IndexOf(label) + 1).OfType<T>().FirstOrDefault()) ?? throw NotShown(target, walk);
        }

        static bool Same(string text, string target)
        {
            return text != null && string.Equals(text.Trim(), target?.Trim(), StringComparison.OrdinalIgnoreCase);
        }

        static Exception NotShown(string target, Walk walk)
        {
            return new InvalidOperationException("'" + target + "' is not on the screen:\n" + walk.Text);
        }

        static IVisualElementRenderer CreateRenderer(VisualElement element)
        {
            try
            {
                var renderer = Registrar.Registered.GetHandlerForObject<IVisualElementRenderer>(element, activity);
                renderer?.SetElement(element);
                return renderer;
            }
            catch (Exception ex)
            {
                Crash(ex);
                return null;
            }
        }

        static MethodInfo PaintMethod(System.Type type)
        {
            if (!paints.TryGetValue(type, out var paint))
            {
                for (var t = type; t != null && paint == null; t = t.BaseType)
                {
                    paint = t.FullName == "SkiaSharp.Views.Forms.SKCanvasView" ? t.GetMethod("Paint", System.Type.EmptyTypes) : null;
                }
                paints[type] = paint;
            }
            return paint;
        }

        static object TopDialog()
        {
            lock (dialogs)
            {
                dialogs.RemoveAll(d => (d as AlertArguments)?.Result.Task.IsCompleted ?? ((ActionSheetArguments)d).Result.Task.IsCompleted);
                return dialogs.LastOrDefault();
            }
        }

        static void Answer(object dialog, string button)
        {
            if (dialog is AlertArguments alert && (Same(alert.Accept, button) || Same(alert.Cancel, button)))
            {
                alert.SetResult(Same(alert.Accept, button));
                return;
            }
            var sheet = dialog as ActionSheetArguments;
            var chosen = sheet?.Buttons.Append(sheet.Destruction).Append(sheet.Cancel).FirstOrDefault(b => Same(b, button));
            if (chosen == null)
            {
                throw new InvalidOperationException("'" + button + "' is not a button of the open dialog:\n" + Screen);
            }
            sheet.SetResult(chosen);
        }

        class Walk
        {
            public readonly List<string> Lines = new List<string>();
            public readonly List<Element> Elements = new List<Element>();
            public readonly List<View> Canvases = new List<View>();
            public readonly List<AWebView> WebViews = new List<AWebView>();
            public readonly Dictionary<Element, string> RowOf = new Dictionary<Element, string>();
            public NavigationPage Bar;
            public List<string> Row;

            public string Text => string.Join(Environment.NewLine, Lines);
        }

        class MainContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => Phone.Post(() => d(state));

            public override void Send(SendOrPostCallback d, object state) => Run(() => d(state));

            public override SynchronizationContext CreateCopy() => this;
        }
    }

    // The Android platform's modal stack: the pages pushed over the app's main page.
    class ModalNavigation : INavigation
    {
        readonly List<Page> pages = new List<Page>();

        public IReadOnlyList<Page> ModalStack
        {
            get { lock (pages) return pages.ToList(); }
        }

        public IReadOnlyList<Page> NavigationStack => new List<Page>();

        internal Page Top
        {
            get { lock (pages) return pages.LastOrDefault(); }
        }

        internal void Clear()
        {
            lock (pages)
            {
                pages.Clear();
            }
        }

        public Task PushModalAsync(Page page) => PushModalAsync(page, true);

        public Task PushModalAsync(Page page, bool animated)
        {
            lock (pages)
            {
                pages.Add(page);
            }
            return Task.CompletedTask;
        }

        public Task<Page> PopModalAsync() => PopModalAsync(true);

        public Task<Page> PopModalAsync(bool animated)
        {
            lock (pages)
            {
                if (pages.Count == 0)
                {
                    return Task.FromException<Page>(new InvalidOperationException("Can't pop modal without any modals pushed"));
                }
                var page = pages[pages.Count - 1];
                pages.RemoveAt(pages.Count - 1);
                return Task.FromResult(page);
            }
        }

        public void InsertPageBefore(Page page, Page before) => throw Unsupported();
        public void RemovePage(Page page) => throw Unsupported();
        public Task<Page> PopAsync() => throw Unsupported();
        public Task<Page> PopAsync(bool animated) => throw Unsupported();
        public Task PopToRootAsync() => throw Unsupported();
        public Task PopToRootAsync(bool animated) => throw Unsupported();
        public Task PushAsync(Page page) => throw Unsupported();
        public Task PushAsync(Page page, bool animated) => throw Unsupported();

        static Exception Unsupported() => new InvalidOperationException("PushAsync is not supported globally on Android, please use a NavigationPage.");
    }
}
