/*
 * Hosts the folders and keeps one page per folder name, created on first request and reused
 * afterward. OpenFolderPage is the entry point: it records the current folder, fetches or creates
 * the page, caches the In, Out, Search and People pages in public fields, and can navigate a frame
 * to it. Other code pushes new packages, counts and read state through here to the cached pages.
 * GetLastContactTime reads the In and Out pages, so those must be opened first, as SetupFolders
 * does.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;
using TelmeTo;
using System.Collections;
using System.Windows.Threading;

namespace Calrorio
{
    /// <summary>
    /// Treats package entries as equal when their PackageID values match, and hashes that same ID
    /// so equal entries land in the same bucket.
    /// </summary>
    public class DistinctItemComparer : IEqualityComparer<SSPackageListItem>
    {
        public bool Equals(SSPackageListItem x, SSPackageListItem y)
        {
            return x.PackageID == y.PackageID;
        }

        public int GetHashCode(SSPackageListItem obj)
        {
            return obj.PackageID.GetHashCode();
        }
    }

    public partial class FoldersPage : Page
    {
        /// <summary>
        /// Holds one page per folder name; lookups scan it linearly by FolderName.
        /// </summary>
        ObservableCollection<FolderPage> FolderPages = new ObservableCollection<FolderPage>();
        public OnlineViewerPage OnlineViewerPage;
        public FolderPage SearchFolderPage;
        public FolderPage InFolderPage;
        public FolderPage OutFolderPage;
        public ContactBooksPage PeoplePage;

        public FoldersPage()
        {
            try { InitializeComponent(); } catch (Exception ex) { App.LogException(ex); }
        }

        private string _CurrentFolder;

        public void AddPackageToSentItems(String strPackageFolderPath)
        {
            AddPackageToList("Out", strPackageFolderPath);
        }

        public void AddPackageToChannel(String strPackageFolderPath)
        {
            this.AddPackageToList("Channels", strPackageFolderPath);
            // The notification runs outside AddPackageToList's error handling, so it still shows
            // when the folder page is missing.
            App.ShowNewPackageNotification(strPackageFolderPath);
        }

        public void AddPackageToInbox(String strPackageFolderPath)
        {
            this.AddPackageToList("In", strPackageFolderPath);
            App.ShowNewPackageNotification(strPackageFolderPath);
        }


        /// <summary>
        /// Only reaches a folder page that already exists. If the folder was never opened, the
        /// package is dropped silently, and any exception is logged rather than thrown.
        /// </summary>
        public void AddPackageToList(String strFolderName, String strPackageFolderPath)
        {
            try
            {
                FolderPage folderPage = this.GetExistingFolderPage(strFolderName);
                if (folderPage != null)
                {
                    folderPage.AddPackageToList(strPackageFolderPath);

                }
            }
            catch (Exception ex)
            {
                App.LogException(ex, "FoldersPage.AddPackageToList");
            }

        }


        public FolderPage GetExistingFolderPage(String strFolderName)
        {
            foreach (FolderPage folderPage in FolderPages)
            {
                if (folderPage.FolderName == strFolderName)
                {
                    return (folderPage);
                }
            }

            return (null);
        }

        public void UpdateFolderCounts(int nNew, int nFlagged, int nQueued)
        {
            foreach (FolderPage folderPage in this.FolderPages)
            {

                // Every open page receives the same three counts.
                folderPage.UpdateFolderCounts(nNew, nFlagged, nQueued);
            }

        }

        /// <summary>
        /// Creates and loads a folder page on first request; later calls with the same name return
        /// that instance, so each name maps to one page.
        /// </summary>
        public FolderPage GetFolderPage(String strFolderName)
        {
            FolderPage folderPage = this.GetExistingFolderPage(strFolderName);
            if (folderPage != null)
            {
                return (folderPage);
            }



            folderPage = new FolderPage();
            folderPage.LoadFolder(strFolderName);
            this.FolderPages.Add(folderPage);
            return (folderPage);
        }

        public void SetupFolders()
        {
            // In and Out must be opened before UpdateStats, because opening is what fills
            // InFolderPage and OutFolderPage.
            this.OpenFolderPage("In");
            this.OpenFolderPage("Out");
            this.OpenFolderPage("People");
            this.OpenFolderPage("Search");
            App.WelcomePage.UpdateUserInfo();
            InFolderPage.UpdateStats();
            OutFolderPage.UpdateStats();

        }

        public async System.Threading.Tasks.Task SetupFoldersAsync()
        {
            this.OpenFolderPage("In");
            // Each yield hands control back to the caller between folder loads; on the UI thread
            // the rest resumes through the dispatcher, which lets queued work such as rendering
            // run in between.
            await System.Threading.Tasks.Task.Yield();
            this.OpenFolderPage("Out");
            await System.Threading.Tasks.Task.Yield();
            this.OpenFolderPage("People");
            await System.Threading.Tasks.Task.Yield();
            this.OpenFolderPage("Search");
            App.WelcomePage.UpdateUserInfo();
            InFolderPage.UpdateStats();
            OutFolderPage.UpdateStats();

        }

        public void ClearFolders()
        {
            // Each page is cleared before the list is emptied, so the next GetFolderPage call
            // builds a fresh page.
            foreach (FolderPage folderPage in this.FolderPages)
            {
                folderPage.ClearFolder();
            }
            this.FolderPages.Clear();
        }

        private void FolderButton_Click(object sender, RoutedEventArgs e)
        {
            this.Cursor = Cursors.Wait;

            Button button = sender as Button;
            // The button's visible text doubles as the folder name, so a caption of In opens the
            // inbox; the opened page then takes the button's background.
            String strFolderName = button.Content.ToString();
            Page folderPage = this.OpenFolderPage(strFolderName);
            folderPage.Background = button.Background;

            this.Cursor = Cursors.Arrow;

        }

        public void UpdateFolderForItem(SSPackageListItem item)
        {
            if (this.InFolderPage != null)
            {

                // The entry is marked read before the refresh, so the list and stats reflect its
                // read state.
                item.Read = true;
                this.InFolderPage.RefreshNewMessages(item);
                this.InFolderPage.UpdatePackageList(true);
                this.InFolderPage.UpdateStats();
            }
        }

        public ChannelListPage ChannelListPage { get; set; }
        
        public void UpdateChannelListPage(SSChannelManager.ChannelSet set = SSChannelManager.ChannelSet.NoSpecification)
        {
            if (App.CurrentUser == null)
            {
                return;  //already logged out
            }

            // The channel list page is built once and reused for later calls.
            if (this.ChannelListPage == null)
            {
                this.ChannelListPage = new ChannelListPage();
            }

            this.ChannelListPage.ShowChannelList(set);
        }

        public Page OpenFolderPage(String strFolderName)
        {
            return this.OpenFolderPage(null,strFolderName);
        }

        public string CurrentFolder
        {
            get
            {
                return _CurrentFolder;
            }
            set
            {
                _CurrentFolder = value;
            }
        }

        
        /// <summary>
        /// CurrentFolder is set even for names that match no case, and those fall through to the
        /// welcome page. With a null frame the page is only fetched, not shown, and the opening
        /// pivot is set only when navigating.
        /// </summary>
        public Page OpenFolderPage(Frame frame, String strFolderName)
        {
            this.CurrentFolder = strFolderName;
            Page page = null;
            switch (strFolderName)
            {
                case ("Search"):
                    page =this.SearchFolderPage = this.GetFolderPage(strFolderName);
                    break;

                case ("In"):
                    page = this.InFolderPage = this.GetFolderPage(strFolderName);
                    if (frame != null)
                    {
                        InFolderPage.SetOpeningPivot();
                    }

                    break;

                case ("Out"):
                    page = this.OutFolderPage = this.GetFolderPage(strFolderName);
                    if (frame != null)
                    {
                        OutFolderPage.SetOpeningPivot();
                    }

                    break;

                case ("People"):

                    if (this.PeoplePage == null)
                    {
                        this.PeoplePage = new ContactBooksPage();
                    }

                    // Address books are initialized only when a contacts book is loaded; otherwise
                    // the page is returned as is.
                    if (App.ContactsBook != null)
                    {
                        this.PeoplePage.InitializeAddressBooks();
                    }


                    page = this.PeoplePage;
                    break;



                default:
                    page = App.WelcomePage;
                    break;



            }


            if (frame != null)
            {
                this.FrameNavigate(frame, page);
            }


            return page;

        }


        public void FrameNavigate(Frame Frame,Page Page)
        {

            // The handler is attached before navigating so that, once the frame lands, the inbox
            // list can be refreshed.
            Frame.Navigated += new NavigatedEventHandler(Frame_Navigated);
			Frame.Navigate(Page);
        }

        private void Frame_Navigated(object sender, System.Windows.Navigation.NavigationEventArgs e)
        {
            // Refreshes only when the inbox is the current folder and its page exists.
            if (this.CurrentFolder == "In")
            {
                if (this.InFolderPage != null)
                {
                    this.InFolderPage.UpdatePackageList(true);
                }
            }
        }

        public DateTime GetLastContactTime(String strEmailAddress)
        {
            if (strEmailAddress == App.CurrentUserEmail)
            {
                return (DateTime.Now); ;  //always you.
            }


            // Expects both the In and Out pages to be open already.
            DateTime date1 = this.InFolderPage.GetLastContactTime(strEmailAddress);

            DateTime date2 = this.OutFolderPage.GetLastContactTime(strEmailAddress);

            // The later of the two times wins; on a tie the Out folder's time is returned, which
            // is the same value.
            if (date1 > date2)
            {
                return date1;
            }
            else
            {
                return date2;

            }
        }


    }
}
