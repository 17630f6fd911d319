// Stand-in for the Android device and Xamarin.Forms' Android platform: no screen and no renderers.
// Main does what MainActivity does on a phone, then takes each input line as a user's touch on the
// current page; the tests drive the app through the same Start and Run.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace XPOS.Host
{
    public class Host : IPlatformServices, ISystemResourcesProvider, IIsolatedStorageFile
    {
        public static TextReader Input = Console.In;
        public static TextWriter Output = Console.Out;
        public static App App;
        static bool started;

        public static Page Current => ((NavigationPage)App.MainPage).CurrentPage;

        public static App Start(string databaseLocation)
        {
            if (!started)
            {
                started = true;
                var host = new Host();
                Device.PlatformServices = host;
                DependencyService.Register<ISystemResourcesProvider, Host>();
                MessagingCenter.Subscribe<Page, AlertArguments>(host, Page.AlertSignalName, Alert);
            }
            return App = new App(databaseLocation);
        }

        static void Main(string[] args)
        {
            Start(args[0]);
            string line;
            while ((line = Input.ReadLine()) != null)
            {
                try { Run(line); }
                catch (Exception e) { Output.WriteLine("błąd: " + e.Message); }
            }
        }

        public static void Run(string line)
        {
            Page page = Current;
            page.IsPlatformEnabled = true;
            string[] w = (line.Trim() + "  ").Split(new[] { ' ' }, 2);
            string rest = w[1].Trim();
            string[] r = (rest + "   ").Split(new[] { ' ' }, 3);
            switch (w[0])
            {
                case "show": Show(page); break;
                case "tap":
                    Button button = Visible(page).OfType<Button>().FirstOrDefault(b => b.Text == rest);
                    if (button != null) button.SendClicked();
                    else ((IMenuItemController)page.ToolbarItems.First(t => t.Text == rest)).Activate();
                    break;
                case "type": Find<Entry>(page, r[0]).Text = rest.Substring(r[0].Length).Trim(); break;
                case "enter": Find<Entry>(page, r[0]).SendCompleted(); break;
                case "pick":
                    ListView list = Find<ListView>(page, r[0]);
                    list.SelectedItem = Rows(list).ElementAt(int.Parse(r[1]));
                    break;
                case "menu":
                    ListView rows = Find<ListView>(page, r[0]);
                    Cell cell = CellOf(rows, Rows(rows).ElementAt(int.Parse(r[1])));
                    ((IMenuItemController)cell.ContextActions.First(m => m.Text == r[2].Trim())).Activate();
                    break;
                case "back": App.MainPage.Navigation.PopAsync(); break;
                default: Output.WriteLine("nieznane polecenie: " + w[0]); break;
            }
        }

        /// <summary>
        /// Where the Android platform shows a dialog, this stub prints the alert and, when the
        /// alert has an accept button, reads one answer line from Input. Only an answer equal to
        /// the accept text returns true. An alert without an accept button returns false at once.
        /// </summary>
        static void Alert(Page page, AlertArguments alert)
        {
            Output.WriteLine("[" + alert.Title + "] " + alert.Message + (alert.Accept == null ? "" : " (" + alert.Accept + "/" + alert.Cancel + ")"));
            alert.SetResult(alert.Accept != null && Input.ReadLine()?.Trim() == alert.Accept);
        }

        static void Show(Page page)
        {
            Output.WriteLine("== " + page.Title);
            foreach (Element e in Visible(page))
            {
                if (e is Label label) Output.WriteLine("label " + label.Text);
                if (e is Entry entry) Output.WriteLine("entry " + NameOf(page, entry) + ": " + entry.Text);
                if (e is Button button) Output.WriteLine("button " + button.Text);
                if (e is ListView list)
                {
                    Output.WriteLine("list " + NameOf(page, list));
                    int n = 0;
                    foreach (object item in Rows(list))
                        Output.WriteLine("  " + n++ + ": " + string.Join(" | ", Visible(((ViewCell)CellOf(list, item)).View).OfType<Label>().Select(l => l.Text)));
                }
            }
            foreach (ToolbarItem item in page.ToolbarItems) Output.WriteLine("toolbar " + item.Text);
        }

        static IEnumerable<Element> Visible(Element element)
        {
            if (element is VisualElement v && !v.IsVisible) return Enumerable.Empty<Element>();
            if (element is ListView) return new[] { element };
            return new[] { element }.Concat(((IElementController)element).LogicalChildren.SelectMany(Visible));
        }

        // The cell that the list's template makes for a row, as a renderer makes it.
        static Cell CellOf(ListView list, object item)
        {
            var cell = (Cell)list.ItemTemplate.CreateContent();
            cell.BindingContext = item;
            return cell;
        }

        static IEnumerable<object> Rows(ListView list) => ((IEnumerable)list.ItemsSource ?? new object[0]).Cast<object>();

        static T Find<T>(Page page, string name) where T : Element =>
            Visible(page).OfType<T>().First(e => e == page.FindByName(name) || (e as Entry)?.Placeholder == name);

        // The x:Name of an element is the name of the page's field that holds it.
        static string NameOf(Page page, Element element) =>
            page.GetType().GetFields(BindingFlags.NonPublic | BindingFlags.Instance).FirstOrDefault(f => f.GetValue(page) == element)?.Name
            ?? (element as Entry)?.Placeholder;

        public bool IsInvokeRequired => false;
        /// <summary>
        /// The action runs at once on the calling thread, whereas the Android platform posts it to
        /// the main looper to run later.
        /// </summary>
        public void BeginInvokeOnMainThread(Action action) => action();
        public Ticker CreateTicker() => throw new NotSupportedException();
        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
        public string GetHash(string input) => input;
        /// <summary>
        /// The input comes back unchanged, whereas the Android platform returns an MD5 digest.
        /// </summary>
        public string GetMD5Hash(string input) => input;
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => 14;
        public Color GetNamedColor(string name) => Color.Default;
        public OSAppTheme RequestedTheme => OSAppTheme.Unspecified;
        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => throw new NotSupportedException();
        public IIsolatedStorageFile GetUserStoreForApplication() => this;
        public void OpenUriAction(Uri uri) => throw new NotSupportedException();
        /// <summary>
        /// This throws, whereas the Android platform schedules the callback to repeat.
        /// </summary>
        public void StartTimer(TimeSpan interval, Func<bool> callback) => throw new NotSupportedException();
        public string RuntimePlatform => Device.Android;
        public void QuitApplication() => throw new NotSupportedException();
        /// <summary>
        /// An empty size is returned, whereas the Android platform measures the native view.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest();
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();

        // An image store that keeps nothing: no picture is downloaded here.
        public Task CreateDirectoryAsync(string path) => Task.CompletedTask;
        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(true);
        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(false);
        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => throw new NotSupportedException();
        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => throw new NotSupportedException();
        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) => throw new NotSupportedException();
    }
}
