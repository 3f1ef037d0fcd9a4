/*
 * Launches playback of a resolved clip and records it in the phone's media history and the app's
 * recent list. PlayVideo optionally calls SaveToHub first and hides the progress bar. It then
 * opens the system media player, but with a debugger attached it shows a message box instead of
 * launching. SaveToHub reads the square thumbnail written by ThumbnailProcessor, so a history
 * entry appears only once that thumbnail has been downloaded. SaveToRecent hands the clip to the
 * storage's recent-videos collection.
 */
using Microsoft.Phone.Controls;
using Microsoft.Phone.Tasks;
using Microsoft.Devices;
using System.Windows.Media.Imaging;
using System.IO;
using System.Diagnostics;
using System.Windows;
using System.IO.IsolatedStorage;
using Microsoft.Phone.Shell;
using VimeoViewer.Model;

namespace VimeoViewer.Service
{
    public class VimeoService
    {
        /// <summary>
        /// When saveToHub is set, the history entry is written before launching.
        /// </summary>
        public static void PlayVideo(PerformanceProgressBar progress, VideoInfo video, bool saveToHub)
        {
            if (saveToHub) SaveToHub(video);

            var mediaLauncher = new MediaPlayerLauncher();
            mediaLauncher.Media = video.Media;
            // A null progress bar is allowed and simply skipped.
            if (progress != null)
            {
                progress.Visibility = Visibility.Collapsed;
            }

            if (Debugger.IsAttached)
            {
                MessageBox.Show("MediaPlayerLauncher.Show();");
            }
            else
            {
                mediaLauncher.Show();
            }
        }

        /// <summary>
        /// Writes the clip to the phone's media history with its square thumbnail; a clip whose
        /// square thumbnail was never saved is not written.
        /// </summary>
        private static void SaveToHub(VideoInfo video)
        {
            var mediaHistoryItem = new MediaHistoryItem();

            var path = video.PathToHubThumbnail;

            var thumbnail = new BitmapImage();
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                // If the file is missing the bitmap stays empty.
                if (store.FileExists(path))
                {
                    using (var stream = store.OpenFile(path, FileMode.Open, FileAccess.Read))
                    {
                        thumbnail.SetSource(stream);
                    }
                }
            }
            if (thumbnail.PixelWidth == 0) return;

            // The initial capacity is the history item's maximum image size, and the re-encoded
            // JPEG is written into this stream.
            var thumbnailStream = new MemoryStream(MediaHistoryItem.MaxImageSize);
            var wb = new WriteableBitmap(thumbnail);
            // Re-encodes at the source's own pixel size with quality 40, lower than the 85 used
            // for the stored copy.
            wb.SaveJpeg(thumbnailStream, thumbnail.PixelWidth, thumbnail.PixelHeight, 0, 40);
            // Rewinds so the history API reads the image from its start rather than from the end
            // just written.
            thumbnailStream.Seek(0, SeekOrigin.Begin);

            mediaHistoryItem.ImageStream = thumbnailStream;
            mediaHistoryItem.Source = "";
            mediaHistoryItem.Title = video.Caption;
            mediaHistoryItem.PlayerContext.Add("videoID", video.VideoID);
            MediaHistory.Instance.WriteRecentPlay(mediaHistoryItem);
        }

        public static void SaveToRecent(Storage storage, KnownVideo knownVideo)
        {
            storage.RecentVideos.InsertUnique(knownVideo);
        }
    }
}
