/*
 * Groups the app's two saved lists, recent videos and recent URLs, each created with its own CSV
 * file name.
 */
using System.IO.IsolatedStorage;
using VimeoViewer.Service;


namespace VimeoViewer.Model
{
    public class Storage
    {
        public KnownVideoCollection RecentVideos { get; set; }
        public StringCollection RecentUrls { get; set; }

        public Storage()
        {
            RecentVideos = new KnownVideoCollection("recentVideos.csv");
            RecentUrls = new StringCollection();
        }
    }
}
