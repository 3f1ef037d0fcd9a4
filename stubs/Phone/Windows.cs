// Stand-in for Silverlight for Windows Phone's System.Windows: the application, the elements' base classes,
// message boxes, the UI thread's dispatcher and navigation's event arguments. No layout, no rendering.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Interop;
using System.Windows.Markup;
using System.Windows.Threading;

namespace System.Windows
{
    public enum Visibility { Visible, Collapsed }

    public enum MessageBoxButton { OK, OKCancel }

    public enum MessageBoxResult { None = 0, OK = 1, Cancel = 2 }

    public class RoutedEventArgs : EventArgs { }

    public class ApplicationUnhandledExceptionEventArgs : EventArgs
    {
        public ApplicationUnhandledExceptionEventArgs(Exception e) { ExceptionObject = e; }
        public Exception ExceptionObject { get; private set; }
        public bool Handled { get; set; }
    }

    public class Application
    {
        internal readonly Dispatcher UI = new Dispatcher();

        public Application()
        {
            Current = this;
            // The thread that creates the application is its UI thread.
            SynchronizationContext.SetSynchronizationContext(UI);
        }

        public static Application Current { get; private set; }
        public SilverlightHost Host { get; } = new SilverlightHost();
        public UIElement RootVisual { get; set; }
        public List<object> ApplicationLifetimeObjects { get; } = new List<object>();
        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;

        public static void LoadComponent(object component, Uri resourceLocator)
        {
            XamlLoader.Load(component, resourceLocator);
        }

        internal bool Handles(Exception e)
        {
            var args = new ApplicationUnhandledExceptionEventArgs(e);
            UnhandledException?.Invoke(this, args);
            return args.Handled;
        }
    }

    public class DependencyObject
    {
        /// <summary>
        /// An object created before the Application has a null Dispatcher here, while Silverlight
        /// gives every object the UI thread's dispatcher.
        /// </summary>
        public Dispatcher Dispatcher { get; } = Application.Current?.UI;
        internal virtual IEnumerable<DependencyObject> VisualChildren => Enumerable.Empty<DependencyObject>();
    }

    public class UIElement : DependencyObject
    {
        public Visibility Visibility { get; set; }
    }

    public class FrameworkElement : UIElement
    {
        private object dataContext;
        internal readonly Dictionary<string, object> Names = new Dictionary<string, object>();
        internal readonly Dictionary<string, string> Bindings = new Dictionary<string, string>();
        internal Microsoft.Phone.Controls.ContextMenu ContextMenu;

        public string Name { get; set; }
        public FrameworkElement Parent { get; internal set; }
        public object DataContext { get => dataContext ?? Parent?.DataContext; set => dataContext = value; }
        public event EventHandler<RoutedEventArgs> Loaded;

        /// <summary>
        /// This finds only the names that XamlLoader registered on the owner of the XAML, usually
        /// the page, so on an inner element it returns null. Silverlight looks the name up in the
        /// element's namescope.
        /// </summary>
        public object FindName(string name) => Names.GetValueOrDefault(name);

        /// <summary>
        /// Only the frame calls this, and only for the page it shows, so elements inside a page
        /// never raise Loaded here, unlike Silverlight.
        /// </summary>
        internal void RaiseLoaded() => Loaded?.Invoke(this, new RoutedEventArgs());
    }

    public class DataTemplate
    {
        private readonly Xml.Linq.XElement content;
        private readonly object owner;

        internal DataTemplate(Xml.Linq.XElement content, object owner)
        {
            this.content = content;
            this.owner = owner;
        }

        public DependencyObject LoadContent() => (DependencyObject)XamlLoader.Create(content, owner);
    }

    /// <summary>Prints the box; an OK/Cancel box takes the person's answer, ok or cancel, from the next input line.</summary>
    public static class MessageBox
    {
        public static MessageBoxResult Show(string messageBoxText) => Show(messageBoxText, "", MessageBoxButton.OK);

        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button)
        {
            Console.WriteLine("MessageBox: " + caption + " | " + messageBoxText);
            if (button == MessageBoxButton.OK) return MessageBoxResult.OK;
            Console.WriteLine("MessageBox: [ok] [cancel]?");
            return Console.ReadLine()?.Trim() == "ok" ? MessageBoxResult.OK : MessageBoxResult.Cancel;
        }
    }
}

namespace System.Windows.Interop
{
    public class SilverlightHost
    {
        public Settings Settings { get; } = new Settings();
    }

    public class Settings
    {
        public bool EnableFrameRateCounter { get; set; }
    }
}

namespace System.Windows.Threading
{
    /// <summary>
    /// The UI thread's queue and its SynchronizationContext, so that WebClient's events arrive on it.
    /// An exception that no code catches raises Application.UnhandledException; unhandled there, it ends the run.
    /// </summary>
    public class Dispatcher : SynchronizationContext
    {
        private readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        private int downloads;

        /// <summary>
        /// This only queues the action, which runs when a thread calls RunUntil; Silverlight's UI
        /// thread runs its queue by itself.
        /// </summary>
        public void BeginInvoke(Action a) => queue.Add(a);
        public override void Post(SendOrPostCallback d, object state) => BeginInvoke(() => d(state));
        public override void OperationStarted() => Interlocked.Increment(ref downloads);
        public override void OperationCompleted() => Interlocked.Decrement(ref downloads);

        /// <summary>Runs the queue on the calling thread until the condition holds; false when the time runs out.</summary>
        public bool RunUntil(Func<bool> done, int milliseconds = 30000)
        {
            var end = DateTime.UtcNow.AddMilliseconds(milliseconds);
            while (!done())
            {
                if (DateTime.UtcNow > end) return false;
                if (!queue.TryTake(out var work, 20)) continue;
                try
                {
                    work();
                }
                catch (Exception e)
                {
                    if (!Application.Current.Handles(e)) throw;
                }
            }
            return true;
        }

        /// <summary>Runs the queue until nothing is queued and no download is under way for half a second.</summary>
        public void RunUntilIdle()
        {
            var quiet = DateTime.UtcNow;
            RunUntil(() =>
            {
                if (queue.Count > 0 || downloads > 0) quiet = DateTime.UtcNow;
                return DateTime.UtcNow - quiet > TimeSpan.FromMilliseconds(500);
            });
        }
    }
}

namespace System.Windows.Input
{
    /// <summary>
    /// Only None and Enter exist here, unlike Silverlight's full Key set, so Enum.Parse of any
    /// other key name throws.
    /// </summary>
    public enum Key { None, Enter }

    public class KeyEventArgs : RoutedEventArgs
    {
        public KeyEventArgs(Key key) { Key = key; }
        public Key Key { get; private set; }
    }
}

namespace System.Windows.Navigation
{
    public class NavigationEventArgs : EventArgs
    {
        public NavigationEventArgs(Uri uri) { Uri = uri; }
        public Uri Uri { get; private set; }
    }

    public class NavigationFailedEventArgs : NavigationEventArgs
    {
        public NavigationFailedEventArgs(Uri uri) : base(uri) { }
    }

    public class NavigationContext
    {
        public IDictionary<string, string> QueryString { get; } = new Dictionary<string, string>();
    }

    public class NavigationService
    {
        private readonly Microsoft.Phone.Controls.PhoneApplicationFrame frame;

        internal NavigationService(Microsoft.Phone.Controls.PhoneApplicationFrame frame) { this.frame = frame; }

        public bool Navigate(Uri source) => frame.Navigate(source);
        public void GoBack() => frame.GoBack();
    }
}
