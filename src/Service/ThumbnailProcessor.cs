/*
 * Makes sure a clip's two thumbnail JPEGs exist in isolated storage, then calls back.
 * DownloadAndProcessThumbnail checks every path from RequiredThumbnails. If all of them are
 * present, it invokes onSuccess at once on the calling thread. Otherwise DownloadThumbnail fetches
 * the image asynchronously and SaveThumbnail writes both sizes before the callback runs. Callers
 * must cope with onSuccess running either synchronously or later from the download completion.
 */
using System;
using System.Net;
using System.IO.IsolatedStorage;
using System.IO;
using System.Windows.Media.Imaging;

namespace VimeoViewer.Service
{
    public class ThumbnailProcessor
    {
        public static void DownloadAndProcessThumbnail(VideoInfo video, Action onSuccess)
        {
            // Starts true and drops to false on any missing file; one missing file is enough to
            // trigger a download that rewrites both.
            bool exists = true;
            using (var file = IsolatedStorageFile.GetUserStoreForApplication())
            {
                foreach (string filename in video.RequiredThumbnails)
                {
                    if (!file.FileExists(filename))
                    {
                        exists = false;
                    }
                }
            }
            if (exists)
            {
                onSuccess.Invoke();
                return;
            }

            DownloadThumbnail(video, onSuccess);
        }

        private static void DownloadThumbnail(VideoInfo video, Action onSuccess)
        {
            var wc = new WebClient();
            // A failed download saves no thumbnail, and onSuccess is called all the same.
            wc.OpenReadCompleted += (sender, e) =>
            {
                if (e.Error == null)
                {
                    using (var contents = e.Result) SaveThumbnail(contents, video);
                }
                onSuccess.Invoke();
            };
            wc.OpenReadAsync(video.Thumbnail);
        }

        private static void SaveThumbnail(Stream contents, VideoInfo video)
        {
            using (var file = IsolatedStorageFile.GetUserStoreForApplication())
            {
                var unprocessedBitmap = new BitmapImage();
                unprocessedBitmap.SetSource(contents);
                var bitmap = new WriteableBitmap(unprocessedBitmap);

                // CreateFile replaces any earlier file; the SaveJpeg arguments are width, height,
                // orientation and quality, so this copy is 133 by 100 pixels at quality 85.
                using (var fileStream = file.CreateFile(video.PathToThumbnail))
                {
                    bitmap.SaveJpeg(fileStream, 133, 100, 0, 85);
                }

                // This square copy is the file that VimeoService.SaveToHub later reads back.
                using (var mediaFileStream = file.CreateFile(video.PathToHubThumbnail))
                {
                    bitmap.SaveJpeg(mediaFileStream, 173, 173, 0, 85);
                }
            }
        }
    }
}
