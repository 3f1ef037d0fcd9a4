/*
 * Resolves a clip id into a playable media address in two asynchronous steps, reporting the
 * outcome through the Error and Success events. StartDownloading fetches the clip's XML
 * description. DownloadMoogalContent keeps the thumbnail, caption and duration in fields, builds a
 * signed play address and sends a HEAD request with redirects disabled. FinishWebRequest takes the
 * redirect's Location header as the media address, and InvokeSuccess combines it with the stored
 * fields into a VideoInfo. Handlers should be attached before StartDownloading.
 */
using System.Net;
using System.Xml.Linq;
using System.Text;
using System;

namespace VimeoViewer
{
    public class VideoDownloader
    {
        public delegate void ErrorEventHandler(string message);
        public delegate void SuccessEventHandler(VideoInfo video);
        private string VideoID { get; set; }

        private HttpWebRequest webRequest;
        private Uri thumbnailUri;
        private string caption;
        private int duration;

        public event ErrorEventHandler Error;
        public void InvokeError(string message)
        {
            // Copying the delegate means a handler removed between the null check and the call
            // cannot cause a null invocation; with no subscribers the message is dropped.
            ErrorEventHandler handler = Error;
            if (handler != null) handler(message);
        }

        public event SuccessEventHandler Success;
        public void InvokeSuccess(Uri media)
        {
            SuccessEventHandler handler = Success;
            if (handler != null) handler(new VideoInfo { Caption = caption, Thumbnail = thumbnailUri, VideoID = VideoID, Media = media, Duration=duration });
        }

        public VideoDownloader(string videoID)
        {
            VideoID = videoID;
        }

        public void StartDownloading()
        {
            var wc = new WebClient();
            wc.DownloadStringCompleted += DownloadMoogalContent;
            var requestUri = new Uri(@"http://vimeo.com/moogaloop/load/clip:" + VideoID);
            wc.DownloadStringAsync(requestUri);
        }

        private void DownloadMoogalContent(object sender, DownloadStringCompletedEventArgs e)
        {
            try
            {
                // e.Result throws if the download failed, and missing elements or a non-numeric
                // duration also throw; all of these land in the catch and go to Error.
                var xDocument = XDocument.Parse(e.Result);
                var requestSignature = xDocument.Root.Element("request_signature").Value;
                var requestSignatureExpires = xDocument.Root.Element("request_signature_expires").Value;

                var video = xDocument.Root.Element("video");
                thumbnailUri = new Uri(video.Element("thumbnail").Value, UriKind.Absolute);
                caption = video.Element("caption").Value;
                duration = int.Parse(video.Element("duration").Value);

                var videoUriBuilder = new StringBuilder();
                videoUriBuilder.Append(@"http://vimeo.com/moogaloop/play/clip:");
                videoUriBuilder.Append(VideoID);
                videoUriBuilder.Append(@"/");

                videoUriBuilder.Append(requestSignature);
                videoUriBuilder.Append(@"/");
                videoUriBuilder.Append(requestSignatureExpires);

                // With id 123, signature abc and expiry 456, the path after the play prefix reads
                // clip:123/abc/456/?q=0.
                videoUriBuilder.Append(@"/?q=0");

                webRequest = (HttpWebRequest)HttpWebRequest.Create(videoUriBuilder.ToString());
                webRequest.Method = "HEAD";
                // HEAD with redirects disabled returns only the redirect response's headers, so
                // the video itself is never downloaded here.
                webRequest.AllowAutoRedirect = false;

                webRequest.BeginGetResponse(FinishWebRequest, null);

            }
            catch (Exception ex)
            {
                InvokeError(ex.Message);
            }
        }

        /// <summary>
        /// Runs on a background callback; an error status or a missing redirect is reported
        /// through Error, from that thread.
        /// </summary>
        void FinishWebRequest(IAsyncResult result)
        {
            try
            {
                using (var webResponse = webRequest.EndGetResponse(result))
                {
                    var webHeaderCollection = webResponse.Headers;

                    // The Location value must be an absolute address, otherwise the Uri
                    // constructor throws.
                    var urlResponse = new Uri(webHeaderCollection["Location"], UriKind.Absolute);
                    InvokeSuccess(urlResponse);
                }
            }
            catch (Exception ex)
            {
                InvokeError(ex.Message);
            }
        }
    }
}
