/*
 * Shows search results for videos in a WPF list and keeps a day-old file cache of them. The three
 * search entry points each reset the shared static ListData, then either start a background thread
 * that reads a cached XML file, or hand the query to a YoutubeSearchV3 whose SearchComplete event
 * delivers each page. Both paths return to the UI thread through Dispatcher.Invoke, bind ListData
 * to ResultsListBox and fade out the searching overlay. Each page that arrives is appended to
 * ListData and the whole list is rewritten to the cache file, so later pages from GetMore end up
 * in the same file. A static lock keeps the cache reader and writer apart.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Shapes;
using System.Threading;
using System.ComponentModel;
using System.Windows.Threading;
using System.Runtime.Serialization;
using System.IO;
using System.Web;
using System.Text.RegularExpressions;

namespace EllaFen
{
	/// <summary>
	/// Interaction logic for YoutubeSearchResults.xaml
	/// </summary>
	public partial class YoutubeSearchResults : UserControl
	{
		/// <summary>
		/// The cache key: a region code, a category or keywords, depending on which search set it
		/// last.
		/// </summary>
		string SearchTerms;
		string Keywords;
		string Category;
		string Region;
		YoutubeSearchV3 SearchResults;
		/// <summary>
		/// Joined directly with the file name, so it needs a trailing separator: "cache\" plus
		/// terms "cats" gives "cache\cats.xml".
		/// </summary>
		public string CacheFolder;
        /// <summary>
        /// A regex character class of every escaped invalid file-name character; it must stay
        /// declared above fileNameCleaner, because static fields initialize in text order and the
        /// Regex would otherwise receive null.
        /// </summary>
        private static string fileNameCleanerExpression = "[" +
 string.Join("", System.Array.ConvertAll(System.IO.Path.GetInvalidFileNameChars(),
  x => Regex.Escape(x.ToString())
 ).ToArray()) + "]";
        private static Regex fileNameCleaner = new Regex(fileNameCleanerExpression
 , RegexOptions.Compiled);

		public static ObservableCollection<YoutubeSearchV3.resultEntry> ListData = new ObservableCollection<YoutubeSearchV3.resultEntry>();
		int BookMark;
		static object lockobject = new object();

		public YoutubeSearchResults()
		{
			InitializeComponent();
			SearchResults   = new YoutubeSearchV3();
			// Removing the handler before adding it keeps the subscription to exactly one.
			SearchResults.SearchComplete -= SearchResults_SearchComplete;
			SearchResults.SearchComplete += SearchResults_SearchComplete;
			Unloaded += YoutubeSearchResults_Unloaded;
		}

		private void YoutubeSearchResults_Unloaded(object sender, RoutedEventArgs e)
		{
		}

		private void ShowMoreButton(bool bShow)
		{	if( bShow )
				MoreButtonPanel.Visibility = Visibility.Visible;
			else
				MoreButtonPanel.Visibility = Visibility.Hidden;
		}
        public static string CleanFileName(string fileName)
        {
            // Deletes each invalid character rather than replacing it, so "a:b?c" becomes "abc"
            // and two different terms can map to one cache file.
            return fileNameCleaner.Replace(fileName, "");
        }
		/// <summary>
		/// Returns true as soon as the loader thread starts, before the data is read; any exception
		/// counts as a cache miss.
		/// </summary>
		private bool LoadCachedResults()
		{
			try
			{
                if (string.IsNullOrEmpty(CacheFolder))
                    return false;
                if (!(new DirectoryInfo(CacheFolder).Exists))
                    return false;

                string strCacheFile = CacheFolder + CleanFileName(SearchTerms) + ".xml";
                FileInfo fileInfo = new FileInfo( strCacheFile );
                if (!fileInfo.Exists)
                    return false;

                TimeSpan tsAge = DateTime.Now - fileInfo.LastWriteTime;
                // A file last written 25 hours ago fails this check, and a fresh search runs
                // instead of the cached one.
                if (tsAge.TotalHours > 24)
                    return false;

                StartLoadCachedFileThread(strCacheFile);

                SearchResults.SetKeywords(SearchTerms);
				return true;
			}
			catch( Exception )
			{	return false;
			}
		}

        void StartLoadCachedFileThread(string strFileName)
        {
            Thread newThread = new Thread(
                ()=>
                {
                    FileStream file = null;
                    DataContractSerializer serializer =
                        new DataContractSerializer(
                            typeof(ObservableCollection<
                                YoutubeSearchV3.resultEntry>));
                    // Shares the static lock with SavedCachedResults, so a file is never read
                    // while another search is rewriting it.
                    lock(lockobject)
                    {
                    try
                    {	file = new FileStream(strFileName, FileMode.Open);
                        ListData = serializer.ReadObject( file ) as ObservableCollection<YoutubeSearchV3.resultEntry>;
                        file.Close();
                    }
                    catch( Exception )
                    {	if( file != null )
                            file.Close();
                        // An unreadable cache file is deleted so the next search falls back to the
                        // network; the UI step below still runs and reports the previous, empty
                        // ListData.
                        File.Delete(strFileName);
                    }
                    }

                    Action continueSearch = new Action(()=>
                        {	Results = "showing " + ListData.Count().ToString() + " cached results";
                            ResultsListBox.DataContext = ListData;
                            HideSearchPanel();
                        });

                        // The thread cannot touch controls directly, so the binding and text
                        // updates are marshalled onto the UI thread.
                        Dispatcher.Invoke(DispatcherPriority.Normal, continueSearch);
                });
            
            newThread.Start();
        }

        bool SavedCachedResults()
		{
			if (string.IsNullOrEmpty(CacheFolder))
				return false;
			if( !( new DirectoryInfo(CacheFolder).Exists ) )
				if( !Directory.CreateDirectory(CacheFolder).Exists )
					return false;

			string strCacheFile = CacheFolder + CleanFileName(SearchTerms) + ".xml";

            // FileMode.Create truncates any existing file, so the cache always holds the full
            // current list, not just the newest page.
            lock(lockobject)
			{   FileStream file = new FileStream( strCacheFile, FileMode.Create );
                DataContractSerializer serializer =
                    new DataContractSerializer(
                        typeof( ObservableCollection<YoutubeSearchV3.resultEntry>) );
			    serializer.WriteObject( file, ListData );
                file.Close();
			}
			return false;
		}

		public void RegionSearch( string strRegion, string strRegionName )
		{	Region = strRegion;
			SearchTerms = strRegion;
			( SearchingOverlay.GetElementByUid("txtGettingMore") as TextBlock ).Visibility = Visibility.Collapsed;
			( SearchingOverlay.GetElementByUid("txtSearchingFor") as TextBlock ).Visibility = Visibility.Collapsed;
			ShowSearchPanel();

			// ListData is static and shared by all instances. A new search starts from an empty
			// list; the window pages on through GetMore when the terms repeat.
			ListData = new ObservableCollection<YoutubeSearchV3.resultEntry>();

            ResultsListBox.DataContext = null;
            DataContext = null;

            // A cache hit skips the network search entirely; the loader thread fills and binds the
            // list later.
            if( LoadCachedResults() )
				return;
            
            SearchResults.StartSearch( "region", strRegion, strRegionName );
			SetError( SearchResults.Error );
		}

		public void CategorySearch( string strCategory, string strKeywords )
		{	Category = strCategory;
			Keywords = strKeywords;
			// The cache key is the category alone, so the keywords take no part in choosing the
			// cache file.
			SearchTerms = Category;
			( SearchingOverlay.GetElementByUid("txtGettingMore") as TextBlock ).Visibility = Visibility.Collapsed;
			( SearchingOverlay.GetElementByUid("txtSearchingFor") as TextBlock ).Visibility = Visibility.Collapsed;
			ShowSearchPanel();

			ListData = new ObservableCollection<YoutubeSearchV3.resultEntry>();

			ResultsListBox.DataContext = null;
			DataContext = null;

			if( LoadCachedResults() )
				return;

			SearchResults.StartSearch( "category", strCategory, Keywords );
			SetError( SearchResults.Error );
		}

		public void KeywordSearch( string strKeywords )
		{	Keywords = strKeywords;
			SearchTerms = Keywords;
			( SearchingOverlay.GetElementByUid("txtGettingMore") as TextBlock ).Visibility = Visibility.Collapsed;
			( SearchingOverlay.GetElementByUid("txtSearchingFor") as TextBlock ).Visibility = Visibility.Visible;
			ShowSearchPanel();

			ListData = new ObservableCollection<YoutubeSearchV3.resultEntry>();

			ResultsListBox.DataContext = null;
			DataContext = null;

			if( LoadCachedResults() )
				return;

			// Keyword searches pass an empty parameter string; the keywords travel as the third
			// argument.
			SearchResults.StartSearch( "keyword", string.Empty, Keywords );
			SetError( SearchResults.Error );
		}

		private void ShowSearchPanel()
		{	SetError( "" );
			Results = "searching...";
			( SearchingOverlay.GetElementByUid("txtSearchTerms") as TextBlock ).Text = Keywords;
			Panel SearchingPanel = SearchingOverlay.GetElementByUid("SearchingPanel") as Panel;
			SearchingPanel.Visibility = Visibility.Visible;
			System.Windows.Media.Animation.DoubleAnimation SearchingPanelAnimation = new System.Windows.Media.Animation.DoubleAnimation();
			SearchingPanelAnimation.Duration = TimeSpan.FromMilliseconds( 300 );
			SearchingPanelAnimation.From = 0.0;
			SearchingPanelAnimation.To = 1.0;

			SearchingPanel.BeginAnimation( Border.OpacityProperty, SearchingPanelAnimation );
		}

		public void HideSearchPanel()
		{	System.Windows.Media.Animation.DoubleAnimation SearchingPanelAnimation = new System.Windows.Media.Animation.DoubleAnimation();
			SearchingPanelAnimation.Duration = TimeSpan.FromMilliseconds( 500 );
			// Opacity above 1 renders as fully opaque, so the panel stays solid for roughly the
			// first half of the 500 ms before it visibly fades.
			SearchingPanelAnimation.From = 2.0;
			SearchingPanelAnimation.To = 0.0;
			// The completion handler collapses the panel so the transparent overlay stops covering
			// the list.
			SearchingPanelAnimation.Completed += new EventHandler(HideAnimation_Completed);
			(SearchingOverlay.GetElementByUid("SearchingPanel") as Panel).BeginAnimation( Panel.OpacityProperty, SearchingPanelAnimation );
		}

		/// <summary>
		/// Unlike the other searches, this neither clears ListData nor checks the cache, so its
		/// results append to whatever list is already there.
		/// </summary>
		public void GetFeaturedResults( string strFeatureString, string strParams, string strKeywords )
		{	( SearchingOverlay.GetElementByUid("txtSearchingFor") as TextBlock ).Visibility = Visibility.Collapsed;
			Keywords = strParams;
			ShowSearchPanel();
			SearchResults.StartSearch( strFeatureString, strParams, strKeywords );
			SetError(SearchResults.Error);
		}

		/// <summary>
		/// A null or empty page hides the More button, since there is nothing further to page
		/// through.
		/// </summary>
		void AddDataToListData( List<YoutubeSearchV3.resultEntry> data)
		{	if( data == null || data.Count() == 0 )
			{	ShowMoreButton( false );
				return;
			}

			foreach( YoutubeSearchV3.resultEntry RES in data )
			{	RES.title = HttpUtility.HtmlDecode( RES.title );
				RES.mediaDescription = HttpUtility.HtmlDecode(RES.mediaDescription);
				ListData.Add(RES);
			}

			SavedCachedResults();
		}

		public event ResultsChangedHandler ResultsChanged;
		public delegate void ResultsChangedHandler(string strResults);
		public string Results
		{	get
			{	return txtResults.Text;
			}
			set
			{	txtResults.Text = value;
				if( ResultsChanged != null )
					ResultsChanged( txtResults.Text );
			}
		}
		/// <summary>
		/// Runs for the first page and for each GetMore page; the work is dispatched so it is safe
		/// whichever thread raises the event.
		/// </summary>
		void SearchResults_SearchComplete( YoutubeSearchV3.SearchCompleteEventArgs args )
		{
			Action continueSearch = new Action(()=>
				{	this.DataContext = args;
					if( args.Error != null )
					{	Results = args.ResultsString;
						SetError(args.Error.Message);
					}
					else
					{	AddDataToListData( args.YoutubeSearchResults.results );

						// An empty page leaves the searching overlay showing with the error
						// message instead of hiding it.
						if( args.YoutubeSearchResults.results.Count() == 0 )
						{	SetError("no results for " + args.Keywords);
							return;
						}

						string strTotalResults;

						Int64 lTotalResults = args.TotalResults;
						// Totals are capped for display: 5000 shows as ">1000".
						if (lTotalResults > 1000)
							strTotalResults = ">1000";
						else
							strTotalResults = lTotalResults.ToString();

						Results = "showing " + ListData.Count().ToString();

						// With 50 loaded of 320 this reads "showing 50 of 320"; once all 320 are
						// loaded it reads "showing 320 items".
						if ( ListData.Count() < lTotalResults)
							Results += " of " + strTotalResults;
						else
							Results += " items";

						ResultsListBox.DataContext = ListData;
						HideSearchPanel();
					}
				});

			Dispatcher.Invoke(DispatcherPriority.Normal, continueSearch);
		}

		/// <summary>
		/// Exceptions are swallowed, so an index of -1 from an empty list does nothing.
		/// </summary>
		private void ScrollToIndex(int Index)
		{	try
			{	ResultsListBox.ScrollIntoView(ResultsListBox.Items[Index]);
			}
			catch (Exception )
			{
			}
		}

		/// <summary>
		/// Because ListData is static, a new instance of this control can redisplay results
		/// gathered by an earlier one.
		/// </summary>
		public bool ShowExistingResults()
		{	if( ListCount == 0 )
				return false;

			Results = "showing " + ListData.Count().ToString() + " cached results";
			ResultsListBox.DataContext = ListData;
			HideSearchPanel();
			return true;
		}

		public int ListCount
		{	get
			{	if( ListData == null )
					return 0;

				return ListData.Count();
			}
		}

		public void ClearList()
		{	ListData = new ObservableCollection<YoutubeSearchV3.resultEntry>();
			ResultsListBox.DataContext = null;
			( SearchingOverlay.GetElementByUid("txtSearchTerms") as TextBlock ).Text = string.Empty;
			( SearchingOverlay.GetElementByUid("txtGettingMore") as TextBlock ).Visibility = Visibility.Collapsed;
		}

		private void HideAnimation_Completed(object sender, EventArgs e)
		{	( SearchingOverlay.GetElementByUid("SearchingPanel") as Panel ).Visibility = Visibility.Collapsed;
		}

		/// <summary>
		/// Matches by reference and returns the neighbour in the requested direction, or null at
		/// either end or when the entry is absent: with three items, the first has no previous and
		/// its next is the second.
		/// </summary>
		private YoutubeSearchV3.resultEntry GetNextResult( YoutubeSearchV3.resultEntry SelectedResult, bool bPrev=false )
		{	for( int count = 0; count < ListData.Count(); count++ )
			{	if( SelectedResult == ListData[count] )
					if( bPrev && count > 0 )
						return ListData[count-1];
					else
						if( !bPrev && count < ListData.Count()-1 )
							return ListData[count+1];
			}
			return null;
		}

        public event ResultSelectedHandler ResultSelected;
        public delegate void ResultSelectedHandler(YoutubeSearchV3.resultEntry SelectedResult, string strActionRequested);

		private void ResultsListBox_ScrollChanged(object sender, ScrollChangedEventArgs e)
		{
		}

		private void MoreButton_Click(object sender, RoutedEventArgs e)
		{
			GetMore();
		}

		public void GetMore()
		{
			ScrollToIndex(ListData.Count-1);
			( SearchingOverlay.GetElementByUid("txtGettingMore") as TextBlock).Visibility = Visibility.Visible;
			ShowSearchPanel();

			// Records how many items were present before the next page is requested.
			BookMark = ListData.Count;
			SearchResults.GetMore();
			SetError( SearchResults.Error );
		}

		void SetError( string strError="" )
		{	TextBlock txtErrorMessage = SearchingOverlay.GetElementByUid("txtErrorMessage") as TextBlock;
			Panel ErrorPanel = SearchingOverlay.GetElementByUid("ErrorPanel") as Panel;
			txtErrorMessage.Text = strError;
			// An empty message collapses the error panel, which is how ShowSearchPanel clears old
			// errors.
			if( !string.IsNullOrEmpty(strError) )
				ErrorPanel.Visibility = Visibility.Visible;
			else
				ErrorPanel.Visibility = Visibility.Collapsed;
		}

		private void DismissErrorButton_Click( object sender, RoutedEventArgs e )
		{	Panel ErrorPanel = SearchingOverlay.GetElementByUid("SearchingPanel") as Panel;
			ErrorPanel.Visibility = Visibility.Collapsed;
			HideSearchPanel();
			SetError("");
		}

		private void YoutubeResultsTemplate_OverlayEvent(string strEvent, YoutubeSearchV3.resultEntry SelectedResult )
		{	SelectedResult.PrevResult = GetNextResult( SelectedResult, true );
			SelectedResult.NextResult = GetNextResult( SelectedResult );

			if( ResultSelected != null )
				ResultSelected( SelectedResult, strEvent );
		}
    }



}
