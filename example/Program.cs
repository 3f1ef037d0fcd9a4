// Does the phone's part in running VimeoViewer, and nothing more: creates App, raises Launching, navigates its
// frame to the start page named in Properties/WMAppManifest.xml, runs the UI thread, carries out a person's
// actions read one a line from standard input, and prints the screen after each.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml.Linq;
using Microsoft.Devices;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;

namespace VimeoViewer.Example
{
    public class Phone
    {
        public App App { get; private set; }
        public bool Closed { get; private set; }

        public static void Main()
        {
            new Phone().Run();
        }

        /// <summary>Starts the app on its start page, with the query that the phone passes (a media history entry's).</summary>
        public Phone(string query = "")
        {
            Start(query);
        }

        private void Start(string query)
        {
            App = new App();
            PhoneApplicationService.Current.Launch();
            var manifest = XDocument.Load(Path.Combine(AppContext.BaseDirectory, "Properties", "WMAppManifest.xml"));
            var page = (string)manifest.Descendants("DefaultTask").Single().Attribute("NavigationPage");
            App.RootFrame.Navigate(new Uri("/" + page + query, UriKind.Relative));
            Wait(d => d.RunUntilIdle());
            if (!Closed) PrintScreen();
        }

        /// <summary>Carries out the actions on standard input; at its end, or when the app closes, it stops.</summary>
        public void Run()
        {
            string line;
            while (!Closed && (line = Console.ReadLine()) != null)
            {
                Console.WriteLine("> " + line);
                Do(line);
            }
            if (!Closed) PhoneApplicationService.Current.Close();
        }

        /// <summary>Carries out one action on the UI thread once the app is idle, then prints the screen.</summary>
        public void Do(string action)
        {
            var word = action.Split(' ', 3);
            var rest = action.Substring(word[0].Length).Trim();
            var page = (FrameworkElement)App.RootFrame.Content;
            Action act = null;
            switch (word[0])
            {
                case "type": act = () => ((TextBox)page.FindName(word[1])).Text = word[2]; break;
                case "key": act = () => ((TextBox)page.FindName(word[1])).OnKeyDown(Enum.Parse<Key>(word[2])); break;
                case "tap": act = () => Visible(page).OfType<Button>().First(b => (string)b.Content == rest).OnClick(); break;
                case "pick": act = () => ((ListBox)page.FindName(word[1])).SelectedIndex = int.Parse(word[2]); break;
                case "hold": act = () => Hold((ListBox)page.FindName(word[1]), word[2]); break;
                case "pivot": act = () => Pivot(page).SelectedItem = Pivot(page).Items.Cast<PivotItem>().First(i => (string)i.Header == rest); break;
                case "back": act = () => { if (!App.RootFrame.PressBackKey()) Close(); }; break;
                case "hub":
                    var entry = MediaHistory.Instance.RecentPlays[int.Parse(rest)];
                    PhoneApplicationService.Current.Close();
                    Start("?" + string.Join("&", entry.PlayerContext.Select(p => p.Key + "=" + Uri.EscapeDataString(p.Value))));
                    return;
            }
            if (act == null) return;
            App.RootFrame.Dispatcher.BeginInvoke(act);
            Wait(d => d.RunUntilIdle());
            if (!Closed) PrintScreen();
        }

        /// <summary>Runs the UI thread until the condition holds; false when the time runs out or the app ends.</summary>
        public bool RunUntil(Func<bool> condition)
        {
            var held = false;
            return Wait(d => held = d.RunUntil(condition)) && held;
        }

        private bool Wait(Action<System.Windows.Threading.Dispatcher> work)
        {
            try
            {
                work(App.RootFrame.Dispatcher);
                return true;
            }
            catch (Exception)
            {
                Console.WriteLine("The app has ended.");
                Closed = true;
                return false;
            }
        }

        private void Close()
        {
            PhoneApplicationService.Current.Close();
            Console.WriteLine("The app has closed.");
            Closed = true;
        }

        private static Pivot Pivot(DependencyObject page) => Visible(page).OfType<Pivot>().First();

        private static void Hold(ListBox list, string itemAndMenu)
        {
            var words = itemAndMenu.Split(' ', 2);
            var item = VisualTreeHelper.GetChild(list, int.Parse(words[0]));
            var menu = Visible(item).Select(ContextMenuService.GetContextMenu).First(m => m != null);
            menu.Items.Cast<MenuItem>().First(m => (string)m.Header == words[1]).OnClick();
        }

        private static IEnumerable<DependencyObject> Visible(DependencyObject o)
        {
            if (o is UIElement { Visibility: Visibility.Collapsed }) yield break;
            yield return o;
            for (var i = 0; i < VisualTreeHelper.GetChildrenCount(o); i++)
                foreach (var child in Visible(VisualTreeHelper.GetChild(o, i))) yield return child;
        }

        /// <summary>Prints the screen: the visible texts and buttons, the text box's contents and each list's items, one a line.</summary>
        public void PrintScreen() => Console.Write("[screen]\n" + Screen());

        public string Screen()
        {
            var lines = new List<string>();
            Read((DependencyObject)App.RootFrame.Content, lines);
            return string.Concat(lines.Select(l => l + "\n"));
        }

        private static void Read(DependencyObject o, List<string> lines)
        {
            if (o is UIElement { Visibility: Visibility.Collapsed }) return;
            if (o is ListBoxItem item)
            {
                lines.Add("  - " + (item.Content as string ?? string.Join(" | ", Visible(item).Select(Text).Where(t => t != null))));
                return;
            }
            if (Text(o) is string text) lines.Add(text);
            for (var i = 0; i < VisualTreeHelper.GetChildrenCount(o); i++) Read(VisualTreeHelper.GetChild(o, i), lines);
        }

        private static string Text(DependencyObject o) => o switch
        {
            Pivot p => string.Join(" ", p.Items.Cast<PivotItem>().Select(i => i == p.SelectedItem ? "[" + i.Header + "]" : i.Header)),
            TextBox t => "text box: " + t.Text,
            Button b => "button: " + b.Content,
            TextBlock t => t.Text,
            Image i => i.Source is BitmapSource b ? "image " + b.PixelWidth + "x" + b.PixelHeight : null,
            PerformanceProgressBar => "(working...)",
            _ => null
        };
    }
}
