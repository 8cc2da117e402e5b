// The phone stand-in's screen: the visible page drawn as text, one view a line (views side by
// side share a line), with the things a user can tap, type into or pick noted as targets. Item
// templates of lists and carousels are realised with their item as binding context, as the
// renderers do.
using System.Globalization;
using System.Reflection;
using System.Text;
using CarouselView.FormsPlugin.Abstractions;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Maps;

namespace DorteRel.Device
{
    public sealed partial class Phone
    {
        sealed class Target
        {
            public string Text;
            public string Name;
            public Element Element;
            public Action Tap;
        }

        List<Target> targets = new();
        List<Target> covered = new();
        Dictionary<object, string> names = new(ReferenceEqualityComparer.Instance);

        static readonly Dictionary<Color, string> ColorNames = typeof(Color).GetFields(BindingFlags.Public | BindingFlags.Static)
            .Where(f => f.FieldType == typeof(Color)).GroupBy(f => (Color)f.GetValue(null)).ToDictionary(g => g.Key, g => g.First().Name);

        /// <summary>
        /// Draws the screen, prints it and returns it.
        /// </summary>
        public string Show()
        {
            targets = new List<Target>();
            covered = new List<Target>();
            names = new Dictionary<object, string>(ReferenceEqualityComparer.Instance);
            var lines = new List<string>();
            var pages = visible.Where(p => !(p is NavigationPage)).ToList();
            foreach (Page page in pages)
            {
                foreach (FieldInfo field in page.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public))
                {
                    if (field.GetValue(page) is Element element)
                    {
                        names.TryAdd(element, field.Name);
                    }
                }
            }

            var modals = Application.Current.MainPage.Navigation.ModalStack;
            var menu = new List<string>();
            foreach (Page page in pages.Where(p => !modals.Contains(p)))
            {
                if (page is Shell shell)
                {
                    // The menu is drawn, and its items can be tapped, on every screen whether or
                    // not the flyout is presented. On a device the flyout shows only when it is
                    // opened.
                    DrawShell(shell, menu);
                    continue;
                }
                lines.Add("== " + (page.Title ?? page.GetType().Name));
                View title = Shell.GetTitleView(page) ?? NavigationPage.GetTitleView(page);
                if (title != null)
                {
                    Draw(title, lines);
                }
                if (page is TabbedPage tabbed)
                {
                    lines.Add("tabs: " + string.Join(" | ", tabbed.Children.Select(c => c == tabbed.CurrentPage ? $"[{c.Title}]" : c.Title)));
                    foreach (Page child in tabbed.Children)
                    {
                        targets.Add(new Target { Text = child.Title, Tap = () => tabbed.CurrentPage = child });
                    }
                }
                if (page is ContentPage content && content.Content != null)
                {
                    Draw(content.Content, lines);
                }
            }
            lines.AddRange(menu);
            foreach (Page modal in modals)
            {
                if (targets.Count > 0)
                {
                    // A dialog covers the page: only the dialog takes taps.
                    targets.Clear();
                    covered.Clear();
                }
                lines.Add("-- dialog");
                Draw(((ContentPage)modal).Content, lines);
            }
            alerts.RemoveAll(a => a.Result.Task.IsCompleted);
            foreach (AlertArguments alert in alerts)
            {
                targets.Clear();
                covered.Clear();
                lines.Add($"-- ALERT {alert.Title}: {alert.Message}");
                lines.Add(string.Join("  ", new[] { alert.Accept, alert.Cancel }.Where(b => b != null).Select(b => $"({b})")));
                if (alert.Accept != null)
                {
                    targets.Add(new Target { Text = alert.Accept, Tap = () => alert.SetResult(true) });
                }
                targets.Add(new Target { Text = alert.Cancel, Tap = () => alert.SetResult(false) });
            }
            string screen = string.Join("\n", lines.Where(l => l.Trim().Length > 0));
            output.WriteLine(screen);
            output.WriteLine();
            return screen;
        }

        void DrawShell(Shell shell, List<string> lines)
        {
            var header = shell.FlyoutHeaderTemplate?.CreateContent() as View;
            if (header != null)
            {
                header.BindingContext = shell.BindingContext;
                var headerLines = new List<string>();
                Draw(header, headerLines);
                lines.Add("menu header: " + string.Join(" ", headerLines.Select(l => l.Trim())));
            }
            var items = shell.Items.Where(i => !(i is TabBar)).ToList();
            lines.Add("menu: " + string.Join(" | ", items.Select(i => i == shell.CurrentItem ? $"[{i.Title}]" : i.Title)));
            foreach (ShellItem item in items)
            {
                targets.Add(new Target { Text = item.Title, Tap = () => Menu(shell, item) });
            }
        }

        void Draw(Element element, List<string> lines)
        {
            if (element is VisualElement view && !view.IsVisible)
            {
                return;
            }
            string name = names.GetValueOrDefault(element);
            switch (element)
            {
                case Label label:
                    string text = label.FormattedText != null ? string.Concat(label.FormattedText.Spans.Select(s => s.Text)) : label.Text;
                    if (!string.IsNullOrEmpty(text))
                    {
                        lines.Add(text);
                        AddTap(text, name, label, label);
                        foreach (Span span in label.FormattedText?.Spans ?? Enumerable.Empty<Span>())
                        {
                            foreach (var tap in span.GestureRecognizers.OfType<TapGestureRecognizer>())
                            {
                                targets.Add(new Target { Text = span.Text, Element = span, Tap = () => tap.SendTapped(label) });
                            }
                        }
                    }
                    return;
                case Entry entry:
                    string typed = entry.IsPassword && !string.IsNullOrEmpty(entry.Text) ? new string('*', entry.Text.Length) : entry.Text;
                    lines.Add($"[{name ?? entry.Placeholder}: {typed}]");
                    targets.Add(new Target { Text = entry.Placeholder, Name = name, Element = entry });
                    return;
                case Button button:
                    lines.Add($"({button.Text})" + (button.IsEnabled ? "" : " disabled"));
                    targets.Add(new Target { Text = button.Text, Name = name, Element = button, Tap = () => { if (button.IsEnabled) ((IButtonController)button).SendClicked(); } });
                    return;
                case CheckBox box:
                    lines.Add($"[{(box.IsChecked ? "x" : " ")}] {name}" + (box.IsEnabled ? "" : " locked"));
                    targets.Add(new Target { Name = name, Element = box, Tap = () => { if (box.IsEnabled) box.IsChecked = !box.IsChecked; } });
                    return;
                case Switch toggle:
                    lines.Add($"<{(toggle.IsToggled ? "on" : "off")}> {name}");
                    // The switch flips even when IsEnabled is false, whereas a disabled Switch on
                    // a device ignores touches.
                    targets.Add(new Target { Name = name, Element = toggle, Tap = () => toggle.IsToggled = !toggle.IsToggled });
                    return;
                case RadioButton radio:
                    lines.Add($"({(radio.IsChecked ? "o" : " ")}) {radio.Content}");
                    // IsEnabled is not checked here either, while a device ignores taps on a
                    // disabled RadioButton.
                    targets.Add(new Target { Text = radio.Content?.ToString(), Name = name, Element = radio, Tap = () => radio.IsChecked = true });
                    return;
                case Picker picker:
                    string items = picker.Items.Count <= 12 ? string.Join(" | ", picker.Items) : $"{picker.Items.Count} items";
                    lines.Add($"{name ?? picker.Title}: {picker.SelectedItem?.ToString() ?? "-"} {{{items}}}");
                    targets.Add(new Target { Text = picker.Title, Name = name, Element = picker });
                    return;
                case DatePicker date:
                    lines.Add($"{name}: {date.Date:yyyy-MM-dd}");
                    targets.Add(new Target { Name = name, Element = date });
                    return;
                case TimePicker time:
                    lines.Add($"{name}: {time.Time:hh\\:mm}");
                    targets.Add(new Target { Name = name, Element = time });
                    return;
                case WebView web:
                    lines.Add("web: " + ((web.Source as UrlWebViewSource)?.Url ?? (web.Source as HtmlWebViewSource)?.Html));
                    return;
                case ActivityIndicator busy:
                    if (busy.IsRunning) lines.Add("(busy)");
                    return;
                case Map map:
                    DrawMap(map, lines);
                    return;
                // An image that is not tappable and comes from neither a file nor a URI, such as a
                // stream source, adds no line here, though a device would show it.
                case Image image:
                    string handler = Handler(image);
                    if (handler != null)
                    {
                        lines.Add($"[{handler}]");
                        AddTap(handler, name, image, image);
                    }
                    else if (image.Source is FileImageSource || image.Source is UriImageSource)
                    {
                        lines.Add($"<{(image.Source as FileImageSource)?.File ?? ((UriImageSource)image.Source).Uri.AbsoluteUri}>");
                    }
                    return;
                case BoxView bar when bar.Parent is Frame frame && frame.WidthRequest > 0:
                    double filled = (frame.WidthRequest - bar.Margin.Left - bar.Margin.Right) / frame.WidthRequest;
                    lines.Add($"bar {filled * 100:0}% {ColorName(bar.Color)}");
                    return;
                case CarouselViewControl carousel:
                    var slides = carousel.ItemsSource?.Cast<object>().ToList() ?? new List<object>();
                    lines.Add($"{name}: {carousel.Position} of {slides.Count}");
                    targets.Add(new Target { Name = name, Element = carousel });
                    if (carousel.ItemTemplate != null && carousel.Position >= 0 && carousel.Position < slides.Count)
                    {
                        Draw(Realise(carousel.ItemTemplate, slides[carousel.Position], carousel), lines);
                    }
                    return;
                case Xamarin.Forms.CarouselView carousel:
                    DrawCarousel(carousel, name, lines);
                    return;
                case ItemsView list:
                    // Every item is realised and drawn, with no virtualisation, whereas a device's
                    // list only creates the rows on screen.
                    foreach (object item in list.ItemsSource?.Cast<object>() ?? Enumerable.Empty<object>())
                    {
                        var itemLines = new List<string>();
                        Draw(Realise(list.ItemTemplate, item, list), itemLines);
                        lines.AddRange(itemLines.Select((l, i) => (i == 0 ? "* " : "  ") + l));
                    }
                    return;
                case SwipeView swipe:
                    Draw(swipe.Content, lines);
                    foreach (var item in swipe.RightItems.Concat(swipe.LeftItems).OfType<SwipeItem>())
                    {
                        lines.Add($"  <{item.Text}>");
                        targets.Add(new Target { Text = item.Text, Element = item, Tap = item.OnInvoked });
                    }
                    return;
            }

            var children = ((IElementController)element).LogicalChildren.ToList();
            bool across = element is Grid || (element as StackLayout)?.Orientation == StackOrientation.Horizontal;
            var parts = new List<List<string>>();
            int first = targets.Count;
            foreach (Element child in children)
            {
                // InputTransparent is not checked, so a transparent overlay still hides the views
                // before it, whereas on a device touches pass through it. Only an overlay whose
                // bounds are exactly (0,0,1,1) with flags All counts as covering.
                if (element is AbsoluteLayout && child is VisualElement over && over.IsVisible
                    && AbsoluteLayout.GetLayoutFlags(over) == AbsoluteLayoutFlags.All && AbsoluteLayout.GetLayoutBounds(over) == new Rectangle(0, 0, 1, 1))
                {
                    // A view over the whole layout, such as a page's busy overlay, takes the
                    // touches of the views before it.
                    covered.AddRange(targets.Skip(first));
                    targets.RemoveRange(first, targets.Count - first);
                }
                var childLines = new List<string>();
                Draw(child, childLines);
                parts.Add(childLines);
            }
            if (across && parts.All(p => p.Count <= 1))
            {
                string line = string.Join("  ", parts.SelectMany(p => p).Select(l => l.Trim()));
                if (line.Length > 0) lines.Add(line);
            }
            else
            {
                lines.AddRange(parts.SelectMany(p => p));
            }
            if (name != null && element is View layout && layout.GestureRecognizers.OfType<TapGestureRecognizer>().Any())
            {
                AddTap(null, name, layout, layout);
            }
        }

        void DrawMap(Map map, List<string> lines)
        {
            MapSpan region = map.VisibleRegion;
            lines.Add($"map {map.MapType}: " + (region == null ? "no region" : $"centre {Place(region.Center)}, radius {region.Radius.Kilometers.ToString("0.##", CultureInfo.InvariantCulture)} km"));
            foreach (Pin pin in map.Pins)
            {
                // The head's history map draws a route pin by its type.
                string label = pin is Customs.HistoryRoutePin route ? $"{route.Route} {route.RouteTime}" : pin.Label;
                lines.Add($"pin {label} at {Place(pin.Position)}");
            }
            foreach (MapElement shape in map.MapElements)
            {
                var path = (shape as Polyline)?.Geopath ?? ((Polygon)shape).Geopath;
                string kind = shape is Polyline ? "line" : "polygon";
                lines.Add($"{kind} {ColorName(shape.StrokeColor)} width {shape.StrokeWidth}: " + string.Join(" ", path.Select(Place)));
            }
        }

        static string Place(Position p) => string.Create(CultureInfo.InvariantCulture, $"{p.Latitude:0.#####},{p.Longitude:0.#####}");

        /// <summary>
        /// The renderer's part: every item has a view, and the one at Position is the current.
        /// </summary>
        void DrawCarousel(Xamarin.Forms.CarouselView carousel, string name, List<string> lines)
        {
            var items = carousel.ItemsSource?.Cast<object>().ToList() ?? new List<object>();
            // A view is made for every item and kept while the item count stays the same. On a
            // device, VisibleViews holds only the views currently on screen.
            if (carousel.VisibleViews.Count != items.Count)
            {
                carousel.VisibleViews.Clear();
                items.ForEach(i => carousel.VisibleViews.Add(Realise(carousel.ItemTemplate, i, carousel)));
            }
            if (carousel.CurrentItem == null && items.Count > 0)
            {
                carousel.CurrentItem = items[Math.Min(carousel.Position, items.Count - 1)];
            }
            lines.Add($"{name}: {carousel.Position} of {items.Count}");
            targets.Add(new Target { Name = name, Element = carousel });
            foreach (View item in carousel.VisibleViews)
            {
                var itemLines = new List<string>();
                Draw(item, itemLines);
                Frame badge = Descendants(item).OfType<Frame>().FirstOrDefault();
                lines.Add((item.BindingContext == carousel.CurrentItem ? "> " : "  ") + string.Join(" ", itemLines) + (badge == null ? "" : " " + ColorName(badge.BackgroundColor)));
            }
        }

        static View Realise(DataTemplate template, object item, Element parent)
        {
            if (template is DataTemplateSelector selector)
            {
                template = selector.SelectTemplate(item, parent);
            }
            var view = (View)template.CreateContent();
            view.BindingContext = item;
            view.Parent = parent;
            return view;
        }

        /// <summary>
        /// A tap on a view goes to the nearest tap gesture at or above it.
        /// </summary>
        void AddTap(string text, string name, View view, View sender)
        {
            for (Element e = view; e != null && !(e is Page); e = e.Parent)
            {
                // Only the first tap recognizer fires, and NumberOfTapsRequired is ignored. One
                // tap here therefore fires a recognizer that on a device needs a double tap.
                var tap = (e as View)?.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault();
                if (tap != null)
                {
                    targets.Add(new Target { Text = text, Name = name, Element = view, Tap = () => tap.SendTapped((View)e) });
                    return;
                }
            }
        }

        /// <summary>
        /// The name of the method a tappable image's gesture calls, which names the icon.
        /// </summary>
        static string Handler(View view)
        {
            for (Element e = view; e != null && !(e is Page); e = e.Parent)
            {
                var tap = (e as View)?.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault();
                if (tap != null)
                {
                    var handler = typeof(TapGestureRecognizer).GetField("Tapped", BindingFlags.Instance | BindingFlags.NonPublic)?.GetValue(tap) as Delegate;
                    return handler?.GetInvocationList()[0].Method.Name;
                }
            }
            return null;
        }

        static string ColorName(Color color) =>
            ColorNames.TryGetValue(color, out string name) ? name : color.ToHex();
    }
}
