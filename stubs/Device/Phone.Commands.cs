// The phone stand-in's commands, one a line: what a user does with the phone. NAME is the page's
// field name (x:Name); after each command the main loop runs until it is quiet for a moment and
// the screen is printed.
using System.Globalization;
using CarouselView.FormsPlugin.Abstractions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Maps;

namespace DorteRel.Device
{
    public sealed partial class Phone
    {
        public bool Quit { get; private set; }

        public const string Help = "commands: tap TEXT-or-NAME [N] | type NAME-or-PLACEHOLDER TEXT | pick NAME ITEM | swipe NAME POSITION | map LAT LNG | menu TITLE | back | sleep | resume | network on|off | wait SECONDS | show | quit";

        /// <summary>
        /// Runs one command and returns the screen after it.
        /// </summary>
        public string Run(string line)
        {
            line = line.Trim();
            int space = line.IndexOf(' ');
            string verb = space < 0 ? line : line.Substring(0, space);
            string rest = space < 0 ? "" : line.Substring(space + 1).Trim();
            try
            {
                switch (verb)
                {
                    case "tap": Tap(rest); break;
                    case "type": Type(rest); break;
                    case "pick": Pick(rest); break;
                    case "swipe": Swipe(rest); break;
                    case "map": Click(rest); break;
                    case "menu": Tap(rest); break;
                    case "back": Back(); break;
                    case "sleep": App.SendSleep(); break;
                    case "resume": App.SendResume(); break;
                    case "network": Network(rest == "off"); break;
                    case "wait": Settle(double.Parse(rest, CultureInfo.InvariantCulture)); break;
                    case "show": case "": break;
                    case "quit":
                        App.SendSleep();
                        Settle();
                        Quit = true;
                        return "";
                    default: throw new ArgumentException(Help);
                }
            }
            catch (Exception e) when (e is ArgumentException || e is FormatException)
            {
                output.WriteLine("? " + e.Message);
                return Show();
            }
            Settle();
            return Show();
        }

        /// <summary>
        /// Whether the target's text or name is the key.
        /// </summary>
        static bool Answers(Target t, string key) =>
            string.Equals(t.Text?.Trim(), key, StringComparison.OrdinalIgnoreCase) || string.Equals(t.Name, key, StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// The targets whose text or name is the key; a key ending in a number N picks the Nth.
        /// </summary>
        Target Find(string key, Func<Target, bool> kind)
        {
            bool Named(Target t, string k) => kind(t) && Answers(t, k);
            var all = targets.Where(t => Named(t, key)).ToList();
            if (all.Count > 0)
            {
                return all[0];
            }
            int space = key.LastIndexOf(' ');
            if (space > 0 && int.TryParse(key.Substring(space + 1), out int n) && n > 0)
            {
                all = targets.Where(t => Named(t, key.Substring(0, space))).ToList();
                if (n <= all.Count)
                {
                    return all[n - 1];
                }
            }
            if (covered.Any(t => Named(t, key) || (space > 0 && Named(t, key.Substring(0, space)))))
            {
                throw new ArgumentException("covered by the page's busy overlay: " + key);
            }
            throw new ArgumentException("nothing to match on the screen: " + key);
        }

        /// <summary>
        /// Splits "KEY WORDS VALUE" at the longest key that a target of the kind answers to; a view
        /// under the busy overlay is found, and Find refuses it as it refuses a tap.
        /// </summary>
        (Target, string) FindWithValue(string text, Func<Target, bool> kind)
        {
            string[] words = text.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            for (int i = words.Length; i > 0; i--)
            {
                string key = string.Join(" ", words.Take(i));
                if (targets.Concat(covered).Any(t => kind(t) && Answers(t, key)))
                {
                    return (Find(key, kind), string.Join(" ", words.Skip(i)));
                }
            }
            throw new ArgumentException("nothing to match on the screen: " + text);
        }

        void Tap(string key) => Find(key, t => t.Tap != null).Tap();

        void Type(string text)
        {
            var (target, value) = FindWithValue(text, t => t.Element is Entry);
            ((Entry)target.Element).Text = value;
        }

        void Pick(string text)
        {
            var (target, value) = FindWithValue(text, t => t.Element is Picker || t.Element is DatePicker || t.Element is TimePicker);
            switch (target.Element)
            {
                case Picker picker:
                    int index = picker.Items.IndexOf(picker.Items.FirstOrDefault(i => string.Equals(i, value, StringComparison.OrdinalIgnoreCase))
                        ?? picker.Items.FirstOrDefault(i => i.Contains(value, StringComparison.OrdinalIgnoreCase)));
                    if (index < 0) throw new ArgumentException("no such item: " + value);
                    picker.SelectedIndex = index;
                    break;
                case DatePicker date:
                    date.Date = DateTime.ParseExact(value, "yyyy-MM-dd", CultureInfo.InvariantCulture);
                    break;
                case TimePicker time:
                    time.Time = TimeSpan.ParseExact(value, "hh\\:mm", CultureInfo.InvariantCulture);
                    break;
            }
        }

        /// <summary>
        /// A swipe brings the carousel to the item at POSITION (counted from 0).
        /// </summary>
        void Swipe(string text)
        {
            var (target, value) = FindWithValue(text, t => t.Element is CarouselViewControl || t.Element is Xamarin.Forms.CarouselView);
            int position = int.Parse(value, CultureInfo.InvariantCulture);
            // A swipe can't go past the first or the last item.
            var items = (target.Element is Xamarin.Forms.CarouselView view ? view.ItemsSource : ((CarouselViewControl)target.Element).ItemsSource)?.Cast<object>().ToList();
            if (items == null || position < 0 || position >= items.Count) throw new ArgumentException("no such item: " + value);
            if (target.Element is Xamarin.Forms.CarouselView carousel)
            {
                carousel.Position = position;
                carousel.CurrentItem = items[position];
            }
            else
            {
                ((CarouselViewControl)target.Element).Position = position;
            }
        }

        void Click(string text)
        {
            string[] at = text.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            Map map = visible.SelectMany(p => Descendants(p)).OfType<Map>().LastOrDefault(m => m.IsVisible)
                ?? throw new ArgumentException("no map on the screen");
            map.SendMapClicked(new Position(double.Parse(at[0], CultureInfo.InvariantCulture), double.Parse(at[1], CultureInfo.InvariantCulture)));
        }

        /// <summary>
        /// The phone's network switch; like a phone's, it stays as set when the app restarts.
        /// </summary>
        void Network(bool off)
        {
            string file = Path.Combine(data, "network-off");
            if (off) File.WriteAllText(file, "");
            else File.Delete(file);
            Connectivity.NetworkAccess = off ? NetworkAccess.None : NetworkAccess.Internet;
        }

        static void Menu(Shell shell, ShellItem item)
        {
            if (item is IMenuItemController menuItem)
            {
                menuItem.Activate();
            }
            else
            {
                shell.CurrentItem = item;
            }
        }

        /// <summary>
        /// The back key: it cancels a dialog, else the page goes back as on Android.
        /// </summary>
        void Back()
        {
            var dialog = Application.Current.MainPage.Navigation.ModalStack.LastOrDefault();
            if (dialog is ContentPage page && page.Content is AiForms.Dialogs.Abstractions.DialogView view)
            {
                view.DialogNotifier.Cancel();
            }
            else
            {
                Application.Current.MainPage.SendBackButtonPressed();
            }
        }
    }
}
