/*
 * Observable collection that mirrors itself to one isolated-storage file, one item per line. The
 * constructor reads the file through Deserialize, then every later change rewrites the whole file
 * through Serialize, keeping only the first _MaxSize items. KnownVideoCollection supplies the
 * tab-separated line format for KnownVideo.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;

namespace VimeoViewer.Model
{
    public class StorableCollection<T> : ObservableCollection<T> where T : class
    {
        private readonly string _Filename;
        /// <summary>
        /// The limit applies only to what Save writes; the collection in memory can grow past it.
        /// </summary>
        private readonly int _MaxSize = 15;

        /// <summary>
        /// The chained constructor loads the file first and sets the limit afterwards, so the limit
        /// affects saves only.
        /// </summary>
        public StorableCollection(string filename, int maxSize) : this(filename)
        {
            _MaxSize = maxSize;
        }

        public StorableCollection(string filename)
        {
            _Filename = filename;

            // OpenOrCreate means a first run creates an empty file and yields an empty collection.
            using (var stream = GetFileStream(FileMode.OpenOrCreate))
            using (var reader = new StreamReader(stream))
            {
                while (!reader.EndOfStream)
                {
                    T item = Deserialize(reader.ReadLine());
                    if (item != null)
                    {
                        Add(item);
                    }
                }
            }

            // Subscribed only after loading, so the Adds above do not rewrite the file they were
            // read from.
            CollectionChanged += ContentHasChanged;
        }

        private void ContentHasChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            Save();
        }

        public void InsertUnique(T item)
        {
            // Sameness comes from the item's Equals, so for KnownVideo the same ID. Removing and
            // then inserting moves the item to the front and raises two changes, so the file is
            // saved twice.
            var last = this.FirstOrDefault(v => v.Equals(item));
            if (last != null) Remove(last);
            Insert(0, item);
        }

        private void Save()
        {
            // FileMode.Create truncates the file, so each save writes the whole list from the
            // start.
            using (var stream = GetFileStream(FileMode.Create))
            using (var writer = new StreamWriter(stream))
            {
                for (int i = 0; i < Count && i < _MaxSize; i++)
                {
                    var item = this[i];
                    var line = Serialize(item);
                    writer.WriteLine(line);
                }
            }
        }

        /// <summary>
        /// Subclasses must override both methods; the base versions throw, so loading a non-empty
        /// file or saving would fail without them.
        /// </summary>
        protected virtual T Deserialize(string readLine)
        {
            throw new NotImplementedException();
        }

        protected virtual string Serialize(T item)
        {
            throw new NotImplementedException();
        }

        private IsolatedStorageFileStream GetFileStream(FileMode mode)
        {
            return new IsolatedStorageFileStream(_Filename, mode, IsolatedStorageFile.GetUserStoreForApplication());
        }
    }

    public class KnownVideoCollection : StorableCollection<KnownVideo>
    {
        public KnownVideoCollection(string filename) : base(filename) { }

        protected override KnownVideo Deserialize(string readLine)
        {
            var split = readLine.Split('\t');
            // Lines that do not split into exactly four fields are skipped. This includes the
            // empty line after each entry, since Serialize ends in "\n" and WriteLine adds another
            // line break, and any entry whose caption contains a tab.
            if (split.Length != 4)
                return null;

            return new KnownVideo
                       {
                           VideoID = split[0],
                           ImageUri = split[1],
                           Duration = int.Parse(split[2]),
                           Caption = split[3]
                       };
        }

        protected override string Serialize(KnownVideo video)
        {
            // The fields are written in the same order Deserialize reads them: ID, thumbnail path,
            // duration and caption.
            return string.Format("{0}\t{1}\t{2}\t{3}\n",
                video.VideoID,
                video.ImageUri,
                video.Duration,
                video.Caption);
        }
    }
}
