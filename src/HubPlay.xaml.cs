/*
 * Page that plays a single video whose ID arrives as the videoID query parameter, and falls back
 * to the main page when no query is given. It downloads the video's details with VideoDownloader,
 * then either starts playback or reports the problem and navigates back.
 */
using System;
using System.Windows;
using Microsoft.Phone.Controls;

namespace VimeoViewer
{
    public partial class HubPlay : PhoneApplicationPage
    {
        public HubPlay()
        {
            InitializeComponent();
        }

        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            // With no query string there is nothing to play, so the main page is shown instead.
            if (NavigationContext == null || NavigationContext.QueryString == null || NavigationContext.QueryString.Count == 0)
            {
                NavigationService.Navigate(new Uri("/MainPage.xaml", UriKind.Relative));
                return;
            }

            string videoID = NavigationContext.QueryString["videoID"];
            // Once the query is cleared, a later OnNavigatedTo on this instance finds it empty and
            // takes the main-page branch instead of starting the same video again.
            NavigationContext.QueryString.Clear();
            TryToPlayVideo(videoID);
        }

        private void TryToPlayVideo(string videoID)
        {
            var downloader = new VideoDownloader(videoID);
            downloader.Success += video =>
            {
                // Both downloader handlers go through the dispatcher before touching message
                // boxes, playback or navigation.
                Dispatcher.BeginInvoke(() =>
                                           {
                if (video.IsSupported)
                {
                    Service.VimeoService.PlayVideo(null, video, false);
                    return;
                }

                MessageBox.Show("This video cannot be played on your phone");
                NavigationService.GoBack();
            });
            };
            downloader.Error += message => Dispatcher.BeginInvoke(() =>
            {
                MessageBox.Show(message, "Could not retrieve video", MessageBoxButton.OK);
                NavigationService.GoBack();
            });
            downloader.StartDownloading();
        }
    }
}
