// Stand-in for Silverlight's controls, visual tree helper and bitmaps (decoded, copied and written as JPEG
// with SkiaSharp). The controls hold their content and raise their events; they lay out and draw nothing.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Windows.Input;
using System.Windows.Markup;
using SkiaSharp;

namespace System.Windows.Controls
{
    /// <summary>
    /// These arguments carry no AddedItems or RemovedItems, unlike Silverlight's
    /// SelectionChangedEventArgs, so a handler has to read the ListBox's SelectedIndex or
    /// SelectedItem instead.
    /// </summary>
    public class SelectionChangedEventArgs : RoutedEventArgs { }

    public class Control : FrameworkElement
    {
        /// <summary>
        /// This always returns true and moves no focus, unlike Silverlight, where Focus returns
        /// false when the control cannot take focus.
        /// </summary>
        public bool Focus() => true;
    }

    [ContentProperty("Content")]
    public class ContentControl : Control
    {
        private object content;

        public object Content
        {
            get => content;
            set
            {
                content = value;
                if (value is FrameworkElement e) e.Parent = this;
            }
        }

        internal override IEnumerable<DependencyObject> VisualChildren => Enumerable.OfType<DependencyObject>(new[] { content });
    }

    [ContentProperty("Children")]
    public class StackPanel : FrameworkElement
    {
        public List<UIElement> Children { get; } = new List<UIElement>();
        internal override IEnumerable<DependencyObject> VisualChildren => Children;
    }

    public class TextBlock : FrameworkElement
    {
        public string Text { get; set; }
    }

    public class Image : FrameworkElement
    {
        public Media.ImageSource Source { get; set; }
    }

    public class TextBox : Control
    {
        public string Text { get; set; }
        public event EventHandler<KeyEventArgs> KeyDown;

        /// <summary>A key press, as the phone's keyboard gives it.</summary>
        public void OnKeyDown(Key key) => KeyDown?.Invoke(this, new KeyEventArgs(key));
    }

    public class Button : ContentControl
    {
        public event EventHandler<RoutedEventArgs> Click;

        /// <summary>A tap, as the phone's touch screen gives it.</summary>
        public void OnClick() => Click?.Invoke(this, new RoutedEventArgs());
    }

    public class ListBoxItem : ContentControl { }

    public class ItemContainerGenerator
    {
        internal List<ListBoxItem> Containers = new List<ListBoxItem>();

        public DependencyObject ContainerFromItem(object item) => Containers.FirstOrDefault(c => Equals(c.DataContext, item));
    }

    /// <summary>Makes a ListBoxItem for each item, from ItemTemplate, anew whenever the items change.</summary>
    public class ListBox : Control
    {
        private IEnumerable itemsSource;
        private int selectedIndex = -1;

        public DataTemplate ItemTemplate { get; set; }
        public ItemContainerGenerator ItemContainerGenerator { get; } = new ItemContainerGenerator();
        public event EventHandler<SelectionChangedEventArgs> SelectionChanged;

        public IEnumerable ItemsSource
        {
            get => itemsSource;
            set
            {
                if (itemsSource is INotifyCollectionChanged old) old.CollectionChanged -= ItemsChanged;
                itemsSource = value;
                if (value is INotifyCollectionChanged items) items.CollectionChanged += ItemsChanged;
                // A null ItemsSource makes ItemsChanged throw on Cast, while Silverlight's ListBox
                // takes null and shows no items.
                ItemsChanged(null, null);
            }
        }

        public int SelectedIndex
        {
            get => selectedIndex;
            set
            {
                if (selectedIndex == value) return;
                selectedIndex = value;
                SelectionChanged?.Invoke(this, new SelectionChangedEventArgs());
            }
        }

        /// <summary>
        /// SelectedItem can only be read here, while Silverlight's ListBox lets it be set too.
        /// </summary>
        public object SelectedItem => selectedIndex < 0 ? null : ItemContainerGenerator.Containers[selectedIndex].DataContext;

        internal override IEnumerable<DependencyObject> VisualChildren => ItemContainerGenerator.Containers;

        private void ItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Every change to the items clears the selection here and raises SelectionChanged if
            // anything was selected; Silverlight's ListBox keeps the selected item when other
            // items are added or removed.
            SelectedIndex = -1;
            ItemContainerGenerator.Containers = itemsSource.Cast<object>().Select(item =>
            {
                var container = new ListBoxItem { DataContext = item, Parent = this };
                container.Content = ItemTemplate?.LoadContent() ?? item;
                XamlLoader.Bind(container);
                return container;
            }).ToList();
        }
    }
}

namespace System.Windows.Media
{
    public class ImageSource { }

    public static class VisualTreeHelper
    {
        public static int GetChildrenCount(DependencyObject reference) => reference.VisualChildren.Count();
        public static DependencyObject GetChild(DependencyObject reference, int childIndex) => reference.VisualChildren.ElementAt(childIndex);
    }
}

namespace System.Windows.Media.Imaging
{
    public class BitmapSource : ImageSource
    {
        internal SKBitmap Bitmap;

        public int PixelWidth => Bitmap?.Width ?? 0;
        public int PixelHeight => Bitmap?.Height ?? 0;

        public void SetSource(Stream streamSource)
        {
            var data = new MemoryStream();
            streamSource.CopyTo(data);
            Bitmap = SKBitmap.Decode(data.ToArray());
        }
    }

    public class BitmapImage : BitmapSource { }

    public class WriteableBitmap : BitmapSource
    {
        public WriteableBitmap(BitmapSource source) { Bitmap = source.Bitmap?.Copy(); }
    }

    public static class Extensions
    {
        /// <summary>Scales the bitmap to the size and writes it as JPEG; an empty bitmap writes nothing.</summary>
        public static void SaveJpeg(this WriteableBitmap bitmap, Stream targetStream, int targetWidth, int targetHeight, int orientation, int quality)
        {
            if (bitmap.Bitmap == null) return;
            using (var scaled = bitmap.Bitmap.Resize(new SKImageInfo(targetWidth, targetHeight), new SKSamplingOptions(SKFilterMode.Linear)))
                scaled.Encode(targetStream, SKEncodedImageFormat.Jpeg, quality);
        }
    }
}
