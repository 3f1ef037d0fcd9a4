/*
 * Main page that turns the entered text, whether a video address, a bare number or any page URL,
 * into a list of playable videos. RetrieveVideo collects candidate IDs either directly from the
 * text or by downloading the page and scanning it with five patterns. ProcessFoundIDs then
 * resolves the IDs one at a time through VideoDownloader, keeps the supported ones once their
 * thumbnails are processed, and shows them. SetView switches between named panels by collapsing
 * the current one and showing the new one, tracked in CurrentView. The recent video and URL lists
 * come from Storage, which is created in Loaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Marketplace;
using Microsoft.Phone.Tasks;
using VimeoViewer.Controls;
using VimeoViewer.Model;

namespace VimeoViewer
{
	public partial class MainPage : PhoneApplicationPage
	{
        /// <summary>
        /// Each pattern captures the numeric ID in group 1, which FindVideosOnThePage relies on;
        /// together they cover player addresses, quoted relative and absolute links, clip_id
        /// parameters and the text player followed by digits.
        /// </summary>
        readonly Regex Regex_Embed      = new Regex(@"http://player.vimeo.com/video/(\d+)", RegexOptions.Compiled | RegexOptions.IgnoreCase);
        readonly Regex Regex_Linked     = new Regex(@"""/(\d+)"           ,                 RegexOptions.Compiled | RegexOptions.IgnoreCase);
        readonly Regex Regex_LinkedAbsolute = new Regex(@"""http://vimeo.com/(\d+)"       , RegexOptions.Compiled | RegexOptions.IgnoreCase);
        readonly Regex Regex_OldEmbed = new Regex(@"clip_id=(\d+)"      ,                 RegexOptions.Compiled | RegexOptions.IgnoreCase);
        readonly Regex Regex_Player     = new Regex(@"player(\d+)"        ,               RegexOptions.Compiled | RegexOptions.IgnoreCase);

        public NewView CurrentView;

	    /// <summary>
	    /// Read once in the constructor; in trial mode only the vimeo.com homepage may be searched.
	    /// </summary>
	    private readonly bool IsTrial;

	    /// <summary>
	    /// FoundIDs and FoundVideos advance in step: FoundVideos.Count is the index of the next ID
	    /// to resolve in ProcessFoundIDs_Next.
	    /// </summary>
	    private List<string> FoundIDs;
		private List<KnownVideo> FoundVideos;

		public Storage Storage;

        public delegate void PlayVideoDelegate(PerformanceProgressBar progressBar, VideoInfo video);

        public MainPage()
        {
            InitializeComponent();

            EnteredUrl.Text = Settings.Current.LatestUrl;

            IsTrial = new LicenseInformation().IsTrial();
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            // A launch carrying a videoID is forwarded to HubPlay before the base navigation
            // handling runs.
            ProcessPossibleHubCall();
            base.OnNavigatedTo(e);
        }

        private void Loaded(object sender, RoutedEventArgs e)
		{
		    if (IsTrial)
		    {
                // Trial mode starts on the trial intro panel instead of the default one.
                SetView(NewView.IntroTrial);
		    }

			Storage = new Storage();
            // The collection only needs watching while the empty-list message is still visible;
            // with saved entries the message is hidden at once.
            if (Storage.RecentVideos.Count != 0)
            {
                RecentMessage.Hide();
            }
            else
            {
                Storage.RecentVideos.CollectionChanged += RecentVideos_CollectionChanged;
            }
			RecentUrls.ItemsSource = Storage.RecentUrls;
			Recent.ItemsSource = Storage.RecentVideos;
		}

		private void RecentVideos_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
			// Hides the message as soon as the first video arrives; later removals never show it
			// again.
			if (Storage.RecentVideos.Any())
			{
				RecentMessage.Hide();
			}
		}

		private void TextBlock_KeyDown(object sender, KeyEventArgs e)
		{
            if (e.Key != Key.Enter) return;

		    var text = EnteredUrl.Text.Trim();
		    if (text.Trim('/') != "http://vimeo.com" && IsTrial)
		    {
                if (MessageBox.Show("In trial mode you can only watch videos showcased on the homepage of vimeo.com", "Purchase Full Version?", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                {
                    new MarketplaceDetailTask().Show();
                }
		        return;
		    }
            // The trimmed text is remembered before the lookup starts, whether or not it finds
            // anything.
            Settings.Current.LatestUrl = text;
			RetrieveVideo(EnteredUrl.Text.Trim());
			// Focusing the page takes focus away from the text box.
			Focus();
		}

        private void SendFeedback_Click(object sender, RoutedEventArgs e)
        {
            var email = new EmailComposeTask
                            {
                                To = "feedback@developer.example",
                                Body = "",
                                Subject = "Vimeo Viewer Feedback"
                            };
            email.Show();
        }

		private void VideoList_SelectedItem(object sender, SelectionChangedEventArgs e)
		{
			var list = sender as ListBox;
			// Setting SelectedIndex back to -1 at the end raises this handler again, and this
			// guard ignores that second call.
			if (list.SelectedIndex == -1) return;

			var listBoxItem = (ListBoxItem)list.ItemContainerGenerator.ContainerFromItem(list.SelectedItem);
            // The progress bar is found inside the tapped item's own visual tree, so each item
            // shows its own progress.
            var progress = FindFirstElementInVisualTree<PerformanceProgressBar>(listBoxItem);
            progress.Show();
			var knownVideo = listBoxItem.DataContext as KnownVideo;

			var downloader = new VideoDownloader(knownVideo.VideoID);
            downloader.Success += video =>
                             {
                                 Dispatcher.BeginInvoke(() =>
                                                            {
                                                                // Only after the details arrive is the video saved
                                                                // to the recent list and played with that item's
                                                                // progress bar.
                                                                Service.VimeoService.SaveToRecent(Storage, knownVideo);
                                                                Service.VimeoService.PlayVideo(progress, video, true);
                                                            });
                             };
            downloader.Error += message => Dispatcher.BeginInvoke(() => MessageBox.Show(message, "Could not retrieve video", MessageBoxButton.OK));
			downloader.StartDownloading();
			// Clearing the selection lets the same item be tapped again.
			list.SelectedIndex = -1;
		}

        private void RecentUrls_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var list = sender as ListBox;
            if (list.SelectedIndex == -1) return;

            var listBoxItem = (ListBoxItem)list.ItemContainerGenerator.ContainerFromItem(list.SelectedItem);
            // Items in this list are the URL strings themselves, taken from the container's data
            // context.
            var url = (string)listBoxItem.DataContext;
            EnteredUrl.Text = url;
			Settings.Current.LatestUrl = url;
            RetrieveVideo(url);
            list.SelectedIndex = -1;
        }
        private void BackKeyPress(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Back from the found-videos panel returns to the intro panel instead of leaving the
            // page, but only outside trial mode and while P's selected item is Pnew.
            if (CurrentView == NewView.FoundVideos
                && !IsTrial
                && P.SelectedItem == Pnew)
            {
                e.Cancel = true;
                SetView(NewView.Intro);
            }
        }

        private void RateThisApp_Click(object sender, RoutedEventArgs e)
        {
            new MarketplaceReviewTask().Show();
        }

        private void PurchaseFullVersion_Click(object sender, RoutedEventArgs e)
        {
            new MarketplaceDetailTask().Show();
        }

        private void ShareViaEmail_Click(object sender, RoutedEventArgs e)
        {
            // The menu item's data context is the list entry; if no container exists for it,
            // nothing is shared.
            var listBoxItem = FoundVideosList.ItemContainerGenerator.ContainerFromItem(((MenuItem) sender).DataContext) as ListBoxItem;
            if (listBoxItem == null) return;

            LaunchShareTask(listBoxItem);
        }

        private void LaunchShareTask(ListBoxItem selectedListBoxItem)
        {
            var knownVideo = selectedListBoxItem.DataContext as KnownVideo;
            // No recipient is set, so the user chooses one in the mail composer.
            var task = new EmailComposeTask
                           {
                               Body = "http://vimeo.com/" + knownVideo.VideoID + "\n\nvia WP7 Vimeo Viewer",
                               Subject = knownVideo.Caption + " on Vimeo",
                           };
            task.Show();
        }

        private void ShareViaEmailRecent_Click(object sender, RoutedEventArgs e)
        {
            var listBoxItem = Recent.ItemContainerGenerator.ContainerFromItem(((MenuItem)sender).DataContext) as ListBoxItem;
            if (listBoxItem == null) return;

            LaunchShareTask(listBoxItem);
        }

        #region views

        Dictionary<NewView, UIElement> _Views;

        public void SetView(NewView view)
        {
            // Selecting the current view again does nothing, so its panel is not hidden and shown
            // again.
            if (CurrentView == view) return;

            // Built on first use, after InitializeComponent has assigned the named panels; a field
            // initializer would capture nulls.
            _Views = _Views
                ?? new Dictionary<NewView, UIElement>
                       {
                           { NewView.Intro,            View_Intro             },
                           { NewView.IntroTrial,       View_IntroTrial        },
                           { NewView.Error,            View_Error             },
                           { NewView.FoundVideos,      Found                  },
                           { NewView.NothingFound,     View_NothingFound      },
                           { NewView.NothingSupported, View_NothingSupported  }
                       };

            // Only the previously current panel is collapsed; all other panels keep whatever
            // visibility they already have.
            _Views[CurrentView].Hide();
            CurrentView = view;
            _Views[CurrentView].Show();
        }

        #endregion

        void RetrieveVideo(string text)
		{
            Progress.Show();

			// 1. set current state to IDs not yet loaded
            FoundIDs = new List<string>();

			// 2. try to parse video ID
            if (Regex.IsMatch(text, @"http://vimeo.com/(\d+)"))
            {
                // Only the number after the address is kept; text around it is left out.
                FoundIDs.Add(Regex.Match(text, @"http://vimeo.com/(\d+)").Groups[1].Value);
                ProcessFoundIDs();
                return;
            }
            // A bare number such as "12345" is taken as the ID itself, with no page download.
            if (Regex.IsMatch(text, @"^\d+$"))
            {
				FoundIDs.Add(text);
				ProcessFoundIDs();
				return;
			}

			// 3. fetch the page
			var client = new WebClient();
			client.DownloadStringCompleted += (sender, e) =>
			{
                var html = "";
				try
				{
					// Reading Result throws when the download failed, so the error panel also
					// covers network and server errors.
					html = e.Result;
				}
				catch (Exception)
				{
					SetView(NewView.Error);
                    Progress.Hide();
					return;
				}
				// The scan order fixes the order of IDs and so of the shown list: player matches
				// first, then relative links, absolute links, embed addresses and clip_id values.
				FindVideosOnThePage(html, Regex_Player, FoundIDs);
				FindVideosOnThePage(html, Regex_Linked, FoundIDs);
			    FindVideosOnThePage(html, Regex_LinkedAbsolute, FoundIDs);
				FindVideosOnThePage(html, Regex_Embed, FoundIDs);
				FindVideosOnThePage(html, Regex_OldEmbed, FoundIDs);

				FoundIDs = FoundIDs.Distinct().ToList();
				if (FoundIDs.Any())
				{
					ProcessFoundIDs();
					return;
				}
				Progress.Hide();
				// The page loaded but no pattern matched.
				SetView(NewView.NothingFound);
			};
			try
			{
				client.DownloadStringAsync(new Uri(text, UriKind.Absolute));
			}
			catch (Exception)
			{
				SetView(NewView.Error);
				Progress.Hide();
			}
		}

		/// <summary>
		/// Appends group 1 of every match and skips IDs already present, so an ID found by several
		/// patterns keeps its first position.
		/// </summary>
		private static void FindVideosOnThePage(string html, Regex regex, List<string> foundIDs)
		{
            foreach (Match m in regex.Matches(html))
            {
                var foundID = m.Groups[1].Value;
                if (!foundIDs.Contains(foundID))
                {
                    foundIDs.Add(foundID);
                }
            }
		}

		private void ProcessFoundIDs()
		{
			if (FoundIDs.Count == 0)
			{
				SetView(NewView.NothingFound);
				return;
			}

			// IDs are resolved strictly one after another, each download starting only when the
			// previous one has finished.
			FoundVideos = new List<KnownVideo>();
			// The completion callback drops the null placeholders of unsupported videos; for
			// example, IDs a, b, c with b unsupported give A, null, C and a shown list of two.
			// With none left the NothingSupported panel is shown, and the URL is added to the
			// recent URLs only when something is listed.
			ProcessFoundIDs_Next(() =>
			{
                Progress.Hide();
				FoundVideos = FoundVideos.Where(param => param != null).ToList();
				if (FoundVideos.Count == 0)
				{
					SetView(NewView.NothingSupported);
					return;
				}
				SetView(NewView.FoundVideos);
			    FoundVideosList.ItemsSource = FoundVideos;
			    Storage.RecentUrls.InsertUnique(EnteredUrl.Text);
			});
		}

        private void ProcessFoundIDs_Next(Action complete)
		{
			// The chain ends once every ID has an entry, whether a video or null.
			if (FoundVideos.Count == FoundIDs.Count)
			{
				complete.Invoke();
				return;
			}

		    // The count of entries so far is the index of the next ID; for example, two entries
		    // mean FoundIDs[2] is fetched next.
		    var videoID = FoundIDs[FoundVideos.Count];
		    var videoIDDownloader = new VideoDownloader(videoID);
			videoIDDownloader.Success += video => Dispatcher.BeginInvoke(() =>
			{
			    if (!video.IsSupported)
			    {
			        // The null placeholder keeps the counts aligned, so the next call moves on to
			        // the following ID.
			        FoundVideos.Add(null);
			        ProcessFoundIDs_Next(complete);
			        return;
			    }

			    // A supported video is added, and the chain continues, only from the thumbnail
			    // callback.
			    Service.ThumbnailProcessor.DownloadAndProcessThumbnail(
			        video,
			        () =>
			            {
			                FoundVideos.Add(KnownVideo.FromVideoInfo(video));
			                ProcessFoundIDs_Next(complete);
			            });
			    });
            // On an error the chain stops here: complete is not invoked, so only the progress bar
            // is hidden and the panels stay as they were.
            videoIDDownloader.Error += message => Dispatcher.BeginInvoke(() =>
            {
                MessageBox.Show(message, "Could not retrieve video", MessageBoxButton.OK);
                Progress.Visibility = Visibility.Collapsed;
            });
		    videoIDDownloader.StartDownloading();
		}

        private void ProcessPossibleHubCall()
        {
            // Only the videoID key is read; clearing the query means a later navigation to this
            // page finds it empty and does not forward again.
            if (NavigationContext != null && NavigationContext.QueryString != null && NavigationContext.QueryString.Count > 0)
            {
                string videoID = NavigationContext.QueryString["videoID"];
                NavigationContext.QueryString.Clear();
                NavigationService.Navigate(new Uri("/HubPlay.xaml?videoID=" + videoID, UriKind.Relative));
            }
        }

	    /// <summary>
	    /// Depth-first search that tests each child before descending into it and visits children
	    /// in order, returning the first match in pre-order or null when none exists.
	    /// </summary>
	    private static T FindFirstElementInVisualTree<T>(DependencyObject parentElement) where T : DependencyObject
	    {
	        var count = VisualTreeHelper.GetChildrenCount(parentElement);
	        if (count == 0) return null;

	        for (int i = 0; i < count; i++)
	        {
	            var child = VisualTreeHelper.GetChild(parentElement, i);
	            if (child != null && child is T)
	            {
	                return (T) child;
	            }

	            var result = FindFirstElementInVisualTree<T>(child);
	            if (result != null)
	                return result;
	        }
	        return null;
	    }
    }
}
