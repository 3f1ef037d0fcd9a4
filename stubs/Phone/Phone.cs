// Stand-in for the phone's own libraries: its pages and frame, the toolkit's controls, the application service,
// the tasks (each prints what the phone would now show), the marketplace licence, the media history and the
// application settings kept in the isolated store.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Navigation;

namespace Microsoft.Phone.Controls
{
    public class PhoneApplicationPage : ContentControl
    {
        public NavigationService NavigationService { get; internal set; }
        public NavigationContext NavigationContext { get; } = new NavigationContext();
        public event EventHandler<CancelEventArgs> BackKeyPress;

        protected internal virtual void OnNavigatedTo(NavigationEventArgs e) { }

        internal void RaiseBackKeyPress(CancelEventArgs e) => BackKeyPress?.Invoke(this, e);
    }

    /// <summary>Shows the page that a XAML path names (its x:Class), and keeps the pages gone through for going back.</summary>
    public class PhoneApplicationFrame : ContentControl
    {
        private readonly Stack<PhoneApplicationPage> pages = new Stack<PhoneApplicationPage>();

        public event EventHandler<NavigationEventArgs> Navigated;
        public event EventHandler<NavigationFailedEventArgs> NavigationFailed;

        public bool Navigate(Uri source)
        {
            Dispatcher.BeginInvoke(() =>
            {
                var path = source.OriginalString.Split('?');
                var app = Application.Current.GetType().Assembly;
                var xaml = XamlLoader.Read(app, path[0]);
                if (xaml == null)
                {
                    NavigationFailed?.Invoke(this, new NavigationFailedEventArgs(source));
                    return;
                }
                var page = (PhoneApplicationPage)Activator.CreateInstance(app.GetType((string)xaml.Attribute(XamlLoader.X + "Class")));
                page.NavigationService = new NavigationService(this);
                foreach (var pair in path.Skip(1).SelectMany(q => q.Split('&')).Select(p => p.Split('=')))
                    page.NavigationContext.QueryString[pair[0]] = Uri.UnescapeDataString(pair[1]);
                pages.Push(page);
                Show(source);
            });
            return true;
        }

        public void GoBack() => Dispatcher.BeginInvoke(() =>
        {
            pages.Pop();
            Show(null);
        });

        /// <summary>The hardware Back key: the page may cancel it, else it goes back; false when it closes the app.</summary>
        public bool PressBackKey()
        {
            var e = new CancelEventArgs();
            pages.Peek().RaiseBackKeyPress(e);
            if (e.Cancel) return true;
            if (pages.Count == 1) return false;
            GoBack();
            return true;
        }

        private void Show(Uri source)
        {
            var page = pages.Peek();
            Content = page;
            page.OnNavigatedTo(new NavigationEventArgs(source));
            page.RaiseLoaded();
            Navigated?.Invoke(this, new NavigationEventArgs(source));
        }
    }

    /// <summary>Shows its selected item only.</summary>
    [ContentProperty("Items")]
    public class Pivot : Control
    {
        private object selectedItem;

        public List<object> Items { get; } = new List<object>();
        /// <summary>
        /// Setting SelectedItem here raises nothing, since this Pivot has no SelectionChanged or
        /// SelectedIndex; the toolkit's Pivot raises SelectionChanged.
        /// </summary>
        public object SelectedItem { get => selectedItem ?? Items.FirstOrDefault(); set => selectedItem = value; }

        internal override IEnumerable<DependencyObject> VisualChildren => Items.Where(i => i == SelectedItem).Cast<DependencyObject>();
    }

    public class PivotItem : ContentControl
    {
        public object Header { get; set; }
    }

    public class PerformanceProgressBar : Control
    {
        public bool IsIndeterminate { get; set; }
    }

    [ContentProperty("Items")]
    public class ContextMenu : Control
    {
        public List<object> Items { get; } = new List<object>();
    }

    public class MenuItem : Control
    {
        public object Header { get; set; }
        public event EventHandler<RoutedEventArgs> Click;

        /// <summary>A tap on the menu item.</summary>
        public void OnClick() => Click?.Invoke(this, new RoutedEventArgs());
    }

    public static class ContextMenuService
    {
        public static ContextMenu GetContextMenu(DependencyObject element) => ((FrameworkElement)element).ContextMenu;

        public static void SetContextMenu(DependencyObject element, ContextMenu value)
        {
            ((FrameworkElement)element).ContextMenu = value;
            value.Parent = (FrameworkElement)element;
        }
    }
}

namespace Microsoft.Phone.Shell
{
    public class LaunchingEventArgs : EventArgs { }

    public class ActivatedEventArgs : EventArgs { }

    public class DeactivatedEventArgs : EventArgs { }

    public class ClosingEventArgs : EventArgs { }

    /// <summary>The app's lifetime: the phone raises Launching at start and Closing at the end; nothing deactivates it here.</summary>
    public class PhoneApplicationService
    {
        public PhoneApplicationService() { Current = this; }

        public static PhoneApplicationService Current { get; private set; }
        public event EventHandler<LaunchingEventArgs> Launching;
        public event EventHandler<ActivatedEventArgs> Activated;
        public event EventHandler<DeactivatedEventArgs> Deactivated;
        public event EventHandler<ClosingEventArgs> Closing;

        public void Launch() => Launching?.Invoke(this, new LaunchingEventArgs());
        public void Close() => Closing?.Invoke(this, new ClosingEventArgs());
    }
}

namespace Microsoft.Phone.Tasks
{
    public class EmailComposeTask
    {
        public string To { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }

        public void Show() => Console.WriteLine("Email: to=" + To + "; subject=" + Subject + "; body=" + Body?.Replace("\n", "\\n"));
    }

    public class MarketplaceDetailTask
    {
        public void Show() => Console.WriteLine("Marketplace: details of this app");
    }

    public class MarketplaceReviewTask
    {
        public void Show() => Console.WriteLine("Marketplace: review of this app");
    }

    public class MediaPlayerLauncher
    {
        public Uri Media { get; set; }

        public void Show() => Console.WriteLine("Media player: " + Media);
    }
}

namespace Microsoft.Phone.Marketplace
{
    /// <summary>A trial copy: unpaid, unless a test's own call sets Trial.</summary>
    public class LicenseInformation
    {
        internal static bool Trial = true;

        public bool IsTrial() => Trial;
    }
}

namespace Microsoft.Devices
{
    public class MediaHistoryItem
    {
        public const int MaxImageSize = 16384;

        public Stream ImageStream { get; set; }
        public string Source { get; set; }
        public string Title { get; set; }
        public IDictionary<string, string> PlayerContext { get; } = new Dictionary<string, string>();
    }

    /// <summary>The phone's videos hub: keeps the items written in this run, from which the app can be started again.</summary>
    public class MediaHistory
    {
        public static MediaHistory Instance { get; } = new MediaHistory();
        /// <summary>
        /// The phone's MediaHistory does not expose the items written to it; this list lets the
        /// "hub" action start the app again from an entry.
        /// </summary>
        public List<MediaHistoryItem> RecentPlays { get; } = new List<MediaHistoryItem>();

        public void WriteRecentPlay(MediaHistoryItem item)
        {
            RecentPlays.Add(item);
            Console.WriteLine("Media history: " + item.Title + "; " + string.Join("&", item.PlayerContext.Select(p => p.Key + "=" + p.Value))
                + "; image " + item.ImageStream.Length + " bytes");
        }
    }
}

namespace System.IO.IsolatedStorage
{
    /// <summary>The application settings: Save() writes them to a file in the isolated store, read back at the next start.</summary>
    public class IsolatedStorageSettings : Dictionary<string, object>
    {
        private const string FileName = "__ApplicationSettings";
        private static IsolatedStorageSettings applicationSettings;

        public static IsolatedStorageSettings ApplicationSettings
        {
            get
            {
                if (applicationSettings != null) return applicationSettings;
                applicationSettings = new IsolatedStorageSettings();
                using (var store = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    if (!store.FileExists(FileName)) return applicationSettings;
                    using (var reader = new StreamReader(store.OpenFile(FileName, FileMode.Open)))
                        foreach (var line in reader.ReadToEnd().Split('\n').Where(l => l.Contains('\t')))
                            applicationSettings[line.Split('\t')[0]] = line.Substring(line.IndexOf('\t') + 1);
                }
                return applicationSettings;
            }
        }

        /// <summary>
        /// Settings reach the file only when Save is called; the phone's IsolatedStorageSettings
        /// also saves them when the app closes.
        /// </summary>
        public void Save()
        {
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            using (var writer = new StreamWriter(store.CreateFile(FileName)))
                foreach (var pair in this) writer.Write(pair.Key + "\t" + pair.Value + "\n");
        }
    }
}
