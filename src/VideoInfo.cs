/*
 * Holds the details of one resolved clip and derives from them its format, whether it can be
 * played, and the isolated-storage paths of its two thumbnails.
 */
using System;
using System.Linq;
using System.IO;

namespace VimeoViewer
{
    public class VideoInfo
    {
        private static readonly string[] _UnPlayableFormats = new string[] { ".flv" };

        public string VideoID { get; set; }
        public Uri Thumbnail { get; set; }

        public Uri Media { get; set; }

        public string Caption { get; set; }

        public int Duration { get; set; }

        /// <summary>
        /// For a media path ending in clip.FLV, Format is .flv and IsSupported is false; a path
        /// with no extension counts as supported.
        /// </summary>
        public string Format { get { return Path.GetExtension(Media.AbsolutePath.ToLower()); } }

        public bool IsSupported
        {
            get { return !_UnPlayableFormats.Any(f => f == Format); }
        }

        public string PathToThumbnail { get { return "/" + VideoID + ".jpg"; } }
        public string PathToHubThumbnail { get { return "/" + VideoID + ".hub.jpg"; } }
        public string[] RequiredThumbnails { get { return new[] { PathToThumbnail, PathToHubThumbnail }; } }
    }
}
