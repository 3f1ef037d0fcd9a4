/*
 * A video entry shown in lists and kept in the recent list, holding its ID, caption, duration in
 * seconds and the isolated-storage path of its thumbnail. The thumbnail bitmap is read from
 * storage each time Image is read, and equality depends on VideoID alone, which lets collections
 * find the same video again.
 */
using System;
using System.Windows.Media.Imaging;
using System.IO.IsolatedStorage;

namespace VimeoViewer.Model
{
    public class KnownVideo
    {
        public string ImageUri { get; set; }

        public string VideoID { get; set; }

        public string Caption { get; set; }

        public int Duration { get; set; }

        public string DurationString
        {
            // Duration is in seconds; for example, 125 becomes "00:02:05".
            get { return TimeSpan.FromSeconds(Duration).ToString(); }
        }

        public BitmapImage Image
        {
            get
            {
                var image = new BitmapImage();
                // Each read of the property opens the store and loads the file again; a missing
                // file gives an empty bitmap.
                using (var isolatedStorage = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    // check if file exists
                    if (!isolatedStorage.FileExists(ImageUri))
                    {
                        return new BitmapImage();
                    }

                    // load data
                    using (var reader = isolatedStorage.OpenFile(ImageUri, System.IO.FileMode.Open, System.IO.FileAccess.Read))
                    {
                        // load image
                        image.SetSource(reader);
                    }
                }
                return image;
            }
        }


        public static KnownVideo FromVideoInfo(VideoInfo video)
        {
            return new KnownVideo
            {
                Caption = video.Caption,
                Duration = video.Duration,
                VideoID = video.VideoID,
                ImageUri = video.PathToThumbnail
            };
        }

        public bool Equals(KnownVideo other)
        {
            if (ReferenceEquals(null, other)) return false;
            if (ReferenceEquals(this, other)) return true;
            // The static object.Equals also treats two null IDs as equal.
            return Equals(other.VideoID, VideoID);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // The exact type check means an instance of a subclass never equals a KnownVideo.
            if (obj.GetType() != typeof (KnownVideo)) return false;
            return Equals((KnownVideo) obj);
        }

        public override int GetHashCode()
        {
            // The hash uses only VideoID to match Equals; a null ID hashes to 0.
            return (VideoID != null ? VideoID.GetHashCode() : 0);
        }
    }
}
