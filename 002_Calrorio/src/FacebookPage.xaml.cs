/*
 * Hosts the Facebook sign-in flow inside a WPF page and posts packages to the signed-in user's
 * wall, friends, groups and managed pages through the Facebook C# SDK. InitializeFacebookSession
 * builds an OAuth dialog URL, shows a new FacebookLogonPage in PageFrame and waits for its
 * LogonComplete event. That handler builds the shared FacebookClient from FacebookAccessToken,
 * checks the user's email against the one the app holds, and then flushes the post queue through
 * PostPackages. Packages queued with AddPackageToPostQueue are posted once per share option, with
 * each result logged on the package. PostOneVeamFromEachChannel and SyncChannelWithPage post
 * channel packages to pages on background threads, using per-page tokens found through
 * FacebookAccounts, and report progress to the user page's log.
 */
using Facebook;
using TelmeTo;
using EllaFen;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Dynamic;
using System.Windows.Threading;
using TelmeTo.ServiceReference;


namespace Calrorio
{
    public partial class FacebookPage : Page
    {
        /// <summary>
        /// Pages the user manages, as returned by the accounts call, each with its own page access
        /// token. LookupAccountToken searches this list, and PostPackages clears and reloads it at
        /// the start of each cycle.
        /// </summary>
        List<AccountResult> FacebookAccounts = new List<AccountResult>();

        /// <summary>
        /// Placed into the client_id parameter of the OAuth dialog address built by GetLogonURL.
        /// </summary>
        public string FacebookAppID = "YOUR_FACEBOOK_APP_ID";

        /// <summary>
        /// Optional host window. Logoff, GoURL and SlideUpIfUserPage check it for null before using
        /// it, while SlideUp uses it directly.
        /// </summary>
        public SlidingFrameWindow SlidingWindow;

        /// <summary>
        /// A failure in InitializeComponent is logged rather than thrown, so the browser page is
        /// still created. When App.FacebookID is already non-zero, a session starts at once with
        /// PopupOnlyIfLogonFails false, so a failed logon never calls App.ShowFacebookPage.
        /// </summary>
        public FacebookPage()
        {
            try
            {
                 InitializeComponent();
            }
            catch (Exception ex)
            {
                App.LogException(ex);
            }
            FacebookBrowserPage = new BrowserPage();

            if (App.FacebookID != 0)
            {
                InitializeFacebookSession(false);

            }
        }

        /// <summary>
        /// Must hold a token before LogonComplete fires, because the completion handler treats an
        /// empty value as failure and logs off. Logoff adds it to the logout URL when it is present
        /// and then clears it.
        /// </summary>
        public string FacebookAccessToken;

        /// <summary>
        /// Requests a Graph fb_exchange_token grant, which trades the client's current access token
        /// for a longer-lived one, passing the client's AppId and AppSecret. Any exception is
        /// swallowed, including the one raised when FacebookClient is null.
        /// </summary>
        public void GetExchangeToken()
        {
            try
            {
                FacebookClient.Get("oauth/access_token", new
                {
                    client_id = FacebookClient.AppId,
                    client_secret = FacebookClient.AppSecret,
                    grant_type = "fb_exchange_token",
                    fb_exchange_token = FacebookClient.AccessToken
                });
            }
            catch (Exception)
            {
            }
        }

        FacebookClient _FacebookClient;

        /// <summary>
        /// Shared client built from the user token in the LogonComplete handler. Wall, friend,
        /// group, account and page-post reads go through it, while page writes, deletes and cache
        /// clears create their own clients from page tokens.
        /// </summary>
        public FacebookClient FacebookClient
        {
            get
            {
                return _FacebookClient;
            }
            set
            {
                _FacebookClient = value;
            }
        }

        /// <summary>
        /// Static, so it is shared by every FacebookPage instance: only the first LoggedOn read in
        /// the process takes the special path.
        /// </summary>
        static bool _FirstTime = true;

        bool _LoggedOn;

        /// <summary>
        /// Reading this property has side effects. The first read starts a logon on
        /// FacebookLogonPage when that page exists, and it reports false even if _LoggedOn is true.
        /// Later reads return the stored flag.
        /// </summary>
        public bool LoggedOn
        {
            get
            {
                if (_FirstTime)
                {
                    _FirstTime = false;
                    if (FacebookLogonPage != null)
                    {
                        FacebookLogonPage.Logon();
                    }
                    return false;
                }

                return _LoggedOn;
            }
            set
            {
                _LoggedOn = value;
            }
        }

        /// <summary>
        /// Recreated on the dispatcher by each InitializeFacebookSession call, and the completion
        /// handlers are attached to each new instance.
        /// </summary>
        public FacebookLogonPage FacebookLogonPage;
        
        /// <summary>
        /// Read later by the completion handler. When it is true, a failed logon opens the Facebook
        /// page through App.ShowFacebookPage, at most once while HasFacebookPrompted stays set.
        /// </summary>
        bool PopupOnlyIfLogonFails;
        /// <summary>
        /// Stores the popup choice before delegating, because the completion handler reads the
        /// field later. It then passes this page's own PageFrame to the overload.
        /// </summary>
        public void InitializeFacebookSession(bool bPopupOnlyIfLogonFails=false,FacebookLogonPage.LogonCompleteEventHandler LogonComplete=null)
        {
            PopupOnlyIfLogonFails = bPopupOnlyIfLogonFails;

            InitializeFacebookSession(PageFrame,LogonComplete);
        }

        public BrowserPage FacebookBrowserPage;

        /// <summary>
        /// Loads the Facebook home page into the shared BrowserPage and shows it in PageFrame.
        /// Unlike GoURL, it leaves the sliding window's title unchanged.
        /// </summary>
        public void GoHome()
        {
            this.FacebookBrowserPage.Navigate("https://www.facebook.com/", false);
            
            this.PageFrame.Navigate(this.FacebookBrowserPage);
        }

        /// <summary>
        /// Works like GoHome for any address, but passes true to Navigate and copies the address
        /// into the sliding window's title bar when a window is attached.
        /// </summary>
        public void GoURL( string strURL)
        {
            this.FacebookBrowserPage.Navigate(strURL, true);

            this.PageFrame.Navigate(this.FacebookBrowserPage);

            if (this.SlidingWindow != null)
            {
                this.SlidingWindow.TitleBarText = strURL;
            }
        }

        /// <summary>
        /// Does nothing unless both a logon page and a client exist. Otherwise it sends the logon
        /// page to the Graph logout URL, which carries a return target and the access token when
        /// one is held. It then forgets the user: App.FacebookID becomes 0, the token is cleared,
        /// and the logon panel, sliding window and strip menu are hidden.
        /// </summary>
        public void Logoff()
        {
            if (FacebookLogonPage != null)
            {
                PageFrame.Visibility = System.Windows.Visibility.Hidden;

                this.GetLogonURL();

                if (this.FacebookClient != null)
                {
                    object parameters;
                    // GetLogoutUrl takes an anonymous object, so the two shapes differ only in
                    // whether access_token is included.
                    if (!String.IsNullOrEmpty(FacebookAccessToken))
                    {
                        parameters = new
                        {
                            access_token = FacebookAccessToken,
                            next = "https://facebook.com"
                        };
                    }
                    else
                    {
                        parameters = new
                        {
                            next = "https://facebook.com"
                        };
                    }

                    Uri logoutUrl = FacebookClient.GetLogoutUrl(parameters);
                    FacebookLogonPage.Logoff(logoutUrl.ToString());
                    PageFrame.Navigate(FacebookLogonPage);

                    // With the id at zero, PostPackages returns at once until a later successful
                    // logon sets the id again.
                    App.FacebookID = 0;
                    FacebookAccessToken = String.Empty;

                    LogonPanel.Visibility = System.Windows.Visibility.Hidden;

                    if (SlidingWindow != null)
                    {
                        SlidingWindow.SlideUpAndClose(true);
                    }

                    App.MainAppWindow.StripMenu.Visibility = System.Windows.Visibility.Hidden;
                }
            }
        }

        /// <summary>
        /// Builds the OAuth URL and, on the UI thread, creates a new FacebookLogonPage for it and
        /// shows it in the given frame. Dispatcher.Invoke blocks until that delegate has run, so
        /// FacebookLogonPage already refers to the new instance when the handlers are attached
        /// below. The caller's handler is attached first, so it runs before
        /// FacebookLogonPage_LogonComplete. Logon starts only after both handlers are in place.
        /// </summary>
        public void InitializeFacebookSession(System.Windows.Controls.Frame PageFrame, FacebookLogonPage.LogonCompleteEventHandler LogonComplete )
        {
            String strURL= GetLogonURL();

            string strLoginFailureURL = "http://www.facebook.com/connect/login_failure.html";
            string strLoginURL = "http://www.facebook.com/login.php";

            // Rewrites any login-failure address in the URL to the plain login page address before
            // the URL is handed to the logon page.
            strURL = strURL.Replace(strLoginFailureURL, strLoginURL);

            this.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
            {
                this.FacebookLogonPage = new FacebookLogonPage(strURL, this);
                PageFrame.Navigate(FacebookLogonPage);
                PageFrame.Visibility = System.Windows.Visibility.Visible;
                this.btnLogon.Visibility = System.Windows.Visibility.Visible;
            }));
            
            if (LogonComplete != null) this.FacebookLogonPage.LogonComplete += LogonComplete;

            this.FacebookLogonPage.LogonComplete += FacebookLogonPage_LogonComplete;

            this.FacebookLogonPage.Logon();
        }

        /// <summary>
        /// Builds the OAuth dialog address for the client-side flow: response_type=token asks
        /// Facebook to return the access token in the redirect to the login-success page. The scope
        /// list requests email, friend list, and page publishing and management permissions. The
        /// Uri constructor throws UriFormatException if the assembled string is malformed.
        /// </summary>
        string GetLogonURL()
        {
            return new Uri
               ("https://www.facebook.com/dialog/oauth?client_id=" + this.FacebookAppID.ToString() +
                
                   "&redirect_uri=https://www.facebook.com/connect/login_success.html" +
                   "&scope=email,user_friends," +
                           "publish_pages," +
                           "manage_pages" +
                           "&display=page" +
                   "&response_type=token"
                   ).ToString();
        }

        /// <summary>
        /// Closes the sliding window only while the flag set by a successful logon is still raised.
        /// It then clears the flag, so a second call does nothing.
        /// </summary>
        public void SlideUpIfUserPage()
        {
            
            if (_bFacebookUserPageShowing && SlidingWindow != null)
            {
                SlidingWindow.SlideUpAndClose(true);
            }

            _bFacebookUserPageShowing = false;
        }

        /// <summary>
        /// Unlike SlideUpIfUserPage, this does not check SlidingWindow, so a window must be
        /// attached before it is called.
        /// </summary>
        public void SlideUp()
        {
            SlidingWindow.SlideUpAndClose(true);

        }

        
        /// <summary>
        /// Set to true at the end of a successful logon and cleared by SlideUpIfUserPage.
        /// </summary>
        bool _bFacebookUserPageShowing;

        /// <summary>
        /// Runs when the logon page raises LogonComplete. An empty token ends the session through
        /// App.LogOff. A failed attempt is retried. A successful one fetches the profile, checks
        /// the email and id, stores the token, starts the welcome timer and, only if the try block
        /// finishes without returning, posts queued packages through PostPackages.
        /// </summary>
        void FacebookLogonPage_LogonComplete(bool bSuccess)
        {
            if (string.IsNullOrEmpty(FacebookAccessToken))
            {
                LoggedOn = false;
                txtStatus.Text = "error: " + "Facebook Access Token null";


                App.LogOff(true, true);

                return;
            }

            // The client is replaced before bSuccess is checked, so even a failed attempt leaves a
            // client built from the current token.
            FacebookClient = new FacebookClient(this.FacebookAccessToken);

            if (bSuccess == false)
            {
                // The prompt appears at most once until HasFacebookPrompted is cleared, and
                // clearing it also sets ResetLogon on the logon page.
                if (PopupOnlyIfLogonFails && !HasFacebookPrompted)
                {
                    HasFacebookPrompted = true;

                    App.ShowFacebookPage();
                }

                    // The retry restarts the logon and brings the logon page back into PageFrame
                    // whether or not the prompt was shown.
                    this.FacebookLogonPage.Logon();

                    this.PageFrame.Navigate(this.FacebookLogonPage);
                LoggedOn = false;

                return;
            }

            LogonPanel.Visibility = System.Windows.Visibility.Visible;

            try
            {
                // makes call to facebook with user/me
                dynamic oUser = FacebookClient.Get("me?fields=email,id,name");
                // The dynamic profile object is kept in FacebookUser and passed to
                // App.FacebookUserPage.SetUser further down.
                this.FacebookUser = oUser;

                App.CurrentUserName = oUser.name;

                string strID = oUser.id;

                string strEmail = oUser.email;

                // Without an email the logon cannot continue. The user is told why, logged off,
                // and sent to Facebook in the browser to check the profile, and the application
                // then closes.
                if (String.IsNullOrEmpty(strEmail))
                {
                    string strMessage = "this could be caused by your email not being validated by Facebook, that you didn't give Facebook permission to give it to us or that it is undeliverable... please review your facebook profile and try again";
                    string strCaption = "facebook did not return an email address for you";

                    MessageWindow.ShowMessageWindow(strMessage, strCaption);

                    App.LogOff(true, true);

                    //take you to your facebook profile to verify your email
                    string strURL = "http://facebook.com";
                    // Opens the Facebook site in Internet Explorer so the user can check the
                    // profile, and the app closes right after.
                    System.Diagnostics.Process.Start("iexplore.exe" , strURL);

                    App.CloseApp(false);
                    
                    return;
                }

                // An email stored from an earlier sign-in must match this one. When
                // App.CurrentUserEmail is empty, any address is accepted and stored below. A
                // mismatch logs off with the second LogOff flag false, unlike the empty-email
                // path.
                if (!String.IsNullOrEmpty(App.CurrentUserEmail) && App.CurrentUserEmail != strEmail)
                {
                    string strMessage = "you are logged on with a different facebook email " +
                        "(" + strEmail +
                        ") than the one you logged mitaren with (" + App.CurrentUserEmail + ")" +
                        "\r\n\r\nthis is not currently supported\r\n\r\nplease logon again";

                    string strCaption = "sorry " + App.CurrentUserEmail + " will be logged off";

                    MessageWindow.ShowMessageWindow(strMessage, strCaption);

                    LoggedOn = false;

                    App.LogOff(true, false);

                    return;
                }

                App.CurrentUserEmail = strEmail;


                // The token is saved to user settings only after both email checks pass.
                App.SaveUserSetting("FacebookAccessToken", this.FacebookAccessToken);

                
                // long.Parse throws on a non-numeric id, and the catch below shows that as an
                // error. A parsed value of 0 is treated as failure and logs the user off.
                App.FacebookID = (long.Parse(strID));

                if (App.FacebookID == 0)
                {
                    App.FacebookID = (long.Parse(strID));

                    if (App.FacebookID == 0)
                    {
                        MessageWindow.ShowMessageWindow("you are logged on facebook but for some reason our code failed to parse your id.   we are working on it.", "you will be logged off");

                        LoggedOn = false;

                        App.LogOff(true, false);
                        return;
                    }
                }


                App.FacebookUserPage.SetUser(oUser);

                // welcome message...
                if (WelcomeTimer == null)
                {
                    WelcomeTimer = new System.Windows.Threading.DispatcherTimer();

                }

                WelcomeTimer.Interval = new TimeSpan(0, 0, 5);
                WelcomeTimer.Tick += new EventHandler(WelcomeTimer_Tick);
                WelcomeTimer.Start();

                this._bFacebookUserPageShowing = true;

                txtStatus.Text = "logging on...";
                btnLogon.Visibility = System.Windows.Visibility.Collapsed;

                LoggedOn = true;

                App.SyncMitarenAsFacebookUser();
            }
            catch (Exception ex)
            {
                LoggedOn = false;
                txtStatus.Text = "error: " + ex.Message;
                // A failure caused by the user logging out only updates the status text. Other
                // errors are logged and shown in a message window. Every catch path returns, so
                // PostPackages is skipped.
                if (ex.Message.Contains("because the user logged out"))
                    return;


                App.LogException(ex);

                MessageWindow.ShowMessageWindow(this.txtStatus.Text);

                return;
            }

            // Posts packages that were queued while the user was not logged on. It does no posting
            // when nothing is queued, and it returns early if a cycle is already running.
            PostPackages();
        }

        DispatcherTimer WelcomeTimer;

        /// <summary>
        /// Stops and drops the timer so the next logon creates a fresh one. A null timer is
        /// skipped.
        /// </summary>
        public void StopWelcomeTimer()
        {
            if (WelcomeTimer != null)
                WelcomeTimer.Stop();

            WelcomeTimer = null;
        }

        /// <summary>
        /// Stopping the timer first makes the welcome command and the user-page buttons appear only
        /// once for this timer.
        /// </summary>
        void WelcomeTimer_Tick(object sender, EventArgs e)
        {
            this.StopWelcomeTimer();

            App.MainAppWindow.RunCommand("welcome");

            App.FacebookUserPage.ShowButtons(true);

        }

        /// <summary>
        /// Profile returned by the call requesting the fields email, id and name.
        /// </summary>
        public dynamic FacebookUser;

        #region send to wall

        /// <summary>
        /// Returns the page access token for a page id, or an empty string when the user does not
        /// manage that page. An empty list triggers a load first, so a user who manages no pages
        /// causes a Graph request on every lookup.
        /// </summary>
        private string LookupAccountToken(string strPageID)
        {
            if (FacebookAccounts.Count == 0)
            {
                LoadFacebookAccounts();
            }

            foreach (AccountResult ar in FacebookAccounts)
            {
                if (ar.id == strPageID)
                {
                    return ar.access_token;
                }
            }

            return String.Empty;
        }

        /// <summary>
        /// Appends to FacebookAccounts without clearing it; the posting cycle clears the list
        /// before each reload.
        /// </summary>
        private void LoadFacebookAccounts()
        {
            // Queries the accounts edge of the node given by App.FacebookID. The data array is
            // sorted by name before being appended, so a load into an empty list leaves it in name
            // order.
            dynamic accounts = FacebookClient.Get("/" + App.FacebookID.ToString() + "/accounts");

            IList<object> data = (IList<object>)accounts["data"];

            foreach (var account in data.Cast<dynamic>().OrderBy(account => account.name).Select(item => new AccountResult
            {
                id = (string)item.id,
                name = item.name,
                access_token = item.access_token,
                category = item.category
            }).ToList())
            {
                FacebookAccounts.Add(account);
            }
        }

        /// <summary>
        /// One entry of the accounts data array: the page id, name, category and the page's own
        /// access token.
        /// </summary>
        private class AccountResult
        {
            public string id;
            public string perms;
            public string name;
            public string category;
            public string access_token;
        }

        /// <summary>
        /// One page post as read by LoadPagePosts. The times stay as the raw Graph strings, with
        /// formatted views for display, and Likes holds the raw likes object.
        /// </summary>
        public class PostResult
        {
            public object _Likes;

            public string PostID { get; set; }

            public string Link { get; set; }

            public string Name { get; set; }

            public string Caption { get; set; }

            public string Picture { get; set; }

            public string Message { get; set; }

            /// <summary>
            /// Parses a time string and reformats it with the current culture's default DateTime
            /// format. Unparseable input is returned unchanged. Null makes DateTime.Parse throw, so
            /// null comes back as null.
            /// </summary>
            public static string FormatTime(string s)
            {
                try
                {
                    DateTime dtTime = DateTime.Parse(s);
                    return dtTime.ToString();
                }
                catch (Exception)
                {
                    return s;
                }
            }

            public string TimeCreated { get; set; }

            public string FormattedTimeCreated
            {
                get
                {
                    return FormatTime(TimeCreated);
                }
            }

            public string TimeUpdated { get; set; }

            public string FormattedTimeUpdated
            {
                get
                {
                    return FormatTime(TimeUpdated);
                }
            }

            public object Likes
            {
                get
                {
                    return _Likes;
                }
                set
                {
                    _Likes = value;
                }
            }

            public string Result { get; set; }
        }

        /// <summary>
        /// Guard against re-entrant PostPackages cycles. Every return path after the flag is set
        /// clears it again.
        /// </summary>
        bool m_bPosting;
        /// <summary>
        /// Backing field for PostCount, which counts calls to PostToPage made by
        /// PostOneVeamFromEachChannel.
        /// </summary>
        int _PostCount;


        /// <summary>
        /// Posts every queued package not already in PackagesPosted. For each share option it skips
        /// options with a recorded fail reason or an existing log, posts through the matching
        /// helper, and logs the result on the package. Accounts are reloaded first so page tokens
        /// are current. A package joins PackagesPosted only when none of its option results was an
        /// unrecognised error. Nothing runs without a Facebook id.
        /// </summary>
        public void PostPackages()
        {
            if (App.FacebookID == 0)
            {
                return;
            }

            if (m_bPosting == true)
            {
                App.LogEvent("returning because m_bPosting is true");
                return;
            }


            m_bPosting = true;

            if (PackagesToPost != null)
            {
                try
                {
                    FacebookAccounts.Clear();
                    LoadFacebookAccounts();
                    
                    // Walking from the last index down handles the most recently queued package
                    // first.
                    for (int i = this.PackagesToPost.Count - 1; i >= 0; i--)
                    {
                        SSPackage package = PackagesToPost[i];

                        try
                        {

                            // PackagesPosted is non-null here because AddPackageToPostQueue, the
                            // only place that creates PackagesToPost, creates it at the same time.
                            if (this.PackagesPosted.Contains(package))
                            {
                                continue;
                            }

                            bool bDoWallPost = true;

                            foreach (string strOption in package.ShareOptions)
                            {
                                try
                                {

                                    if (!String.IsNullOrEmpty(package.GetShareOptionFailReason(strOption)))
                                    {
                                        continue;
                                    }

                                    if (package.DoesShareOptionLogExist(strOption))
                                    {
                                        continue;
                                    }

                                    // A recent error on any option halts the whole cycle, not just
                                    // this package, which spaces retries at least a minute apart.
                                    // Packages still waiting are handled by the next call.
                                    if (package.IsShareOptionErrorLogLessThanOneMinuteOld(strOption))
                                    {
                                        bDoWallPost = false;
                                        m_bPosting = false;
                                        return;
                                    }

                                    string strPostResult = String.Empty;



                                    ShareOption shareOption = new ShareOption(strOption);

                                    string strVerifyDataInIdField = String.Empty;

                                    // strVerifyDataInIdField holds the id that a result must
                                    // contain to count as success: the group, friend or page id,
                                    // or the user's own id for a wall post.
                                    switch (shareOption.ServiceDesc)
                                    {
                                        case "group":
                                            strVerifyDataInIdField = shareOption.GroupID;
                                            strPostResult = PostToGroup(package, shareOption.GroupID, shareOption.GroupName);

                                            break;

                                        case "friend":
                                            strVerifyDataInIdField = shareOption.FriendID;
                                            strPostResult = SendPackageToFacebookFriend(package, shareOption.FriendID);

                                            break;

                                        case "wall":
                                            strVerifyDataInIdField = App.FacebookID.ToString();
                                            strPostResult = PostToWall(package);

                                            break;


                                        case "page":
                                            strVerifyDataInIdField = shareOption.PageID;
                                            strPostResult = PostToPage(package, shareOption.PageID, shareOption.Channel);

                                           

                                            break;

                                        // An unknown option leaves the result empty, so after the
                                        // message box the cycle stops at the check below.
                                        default:
                                            MessageBox.Show("Unhandled share option:" + strOption);
                                            break;
                                    }

                                    // An empty result, such as PostToPage's null when no page
                                    // token exists, stops the cycle without logging the option, so
                                    // that option is tried again on the next cycle.
                                    if (String.IsNullOrEmpty(strPostResult))
                                    {
                                        m_bPosting = false;
                                        return;
                                    }

                                   

                                    // Example: a post to page 123 that returns "123_456" is logged
                                    // as success under the option name. A result containing
                                    // "Exception" is logged under option-fail. Anything else, such
                                    // as an API error message, is logged under option-error and
                                    // keeps the package out of PackagesPosted.
                                    if (strPostResult.Contains(strVerifyDataInIdField))
                                        package.ShareOptionLogEntry(strOption, strPostResult);
                                    else if (strPostResult.Contains("Exception"))
                                        package.ShareOptionLogEntry(strOption + "-fail", strPostResult);
                                    else
                                    {
                                        package.ShareOptionLogEntry(strOption + "-error", strPostResult);
                                        bDoWallPost = false;
                                    }

                                    package.LogEvent("waiting 100 ms after facebook post...");
                                   // A short pause separates consecutive Graph posts within a
                                   // cycle.
                                   System.Threading.Thread.Sleep(100);

                                }
                                catch (Exception ex)
                                {
                                    package.ShareOptionLogEntry(strOption + "-error", ex.Message);
                                }
                            }


                            if (bDoWallPost)
                            {
                                this.PackagesPosted.Add(package);
                            }



                            // The status page is told the package's sync finished after every
                            // attempt, whether or not the package was marked posted.
                            App.StatusPage.OutgoingManifest_PackageSyncComplete(package);



                        }
                        catch (Exception ex)
                        {
                            package.LogEvent("error in FacebookPage.PostPackages:" + ex.Message);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A failure outside the per-package handling, such as loading accounts,
                    // restarts the Facebook session before it is logged.
                    Reset();

                    App.LogException(ex);
                  
                }
            }

            m_bPosting = false;
        }

        /// <summary>
        /// Posts a package link to a group feed with the shared user client and returns the
        /// response text, or the exception message on any failure. A thumbnail that does not start
        /// with http is expanded to a storage path: "a.jpg" for owner u1 and package p9 becomes the
        /// storage base followed by u1/playlists/p9/a.jpg.
        /// </summary>
        private string PostToGroup(SSPackage package, string strGroupID, string strGroupName)
        {
            try
            {
                string strGroupFeedUrl = String.Format("{0}/{1}", strGroupID, "feed");

                string strPicture = package.Thumbnail;

                if (!strPicture.ToLower().StartsWith("http"))
                {
                    strPicture = "https://storage.example/" + package.OwnerID + "/playlists/" +
                         package.ID + "/" + package.Thumbnail;
                }
              

                var parameters = new Dictionary<string, object>();

                parameters["name"] = package.Subject;
                parameters["message"] = package.Tag;
                    parameters["description"] = package.Tag;
                    parameters["picture"] = strPicture;
                    parameters["link"] = package.ViewingURL + "&viewer=facebook";


                    parameters["type"] = "veam";
                    parameters["timeline_visibility"] = "starred";
                
                return FacebookClient.Post(strGroupFeedUrl, parameters).ToString();
            
            }
            catch (System.Exception exc)
            {
                return exc.Message;
            }
        }

        /// <summary>
        /// Starts a background thread that tries, for each of the user's channels, to post that
        /// channel's next package to each Facebook page named in its share options.
        /// App.FaceBook.FacebookPages must already be loaded, because DoesPostExist checks for
        /// duplicates against it. Each page option waits one second after its attempt, and skip
        /// reasons go to the all-pages log.
        /// </summary>
        public void PostOneVeamFromEachChannel()
        {
            if (App.FaceBook.FacebookPages == null)
            {
                AllPagesPostsLogEntry(PostEntryType.ErrorEntry,"facebook pages not loaded yet");
                return;
            }


            new System.Threading.Thread(new ThreadStart(() =>
            {

                try
                {
                        AllPagesPostsLogEntry(PostEntryType.LogEntry,"begin post cycle");

                        IEnumerable<SSChannel> userchannels = App.ChannelManager.FilterCommand(SSChannelManager.ChannelSet.UserChannels, App.CurrentUser);

                        // A null or empty channel set ends the cycle with an error entry, since
                        // there is nothing to post.
                        if (userchannels==null || userchannels.Count()==0)
                        {
                            AllPagesPostsLogEntry(PostEntryType.ErrorEntry,"end post cycle... user is not logged on or has not created any channels yet... connection error?");

                            return;
                        }

                        foreach (SSChannel userchannel in userchannels)
                        {
                            bool bFoundPageChannel = false;

                            // A channel with no share options is skipped, and channels after it
                            // in the sequence are still processed this cycle.
                            if (userchannel.ShareOptions == null)
                                continue;

                            foreach (string strOption in userchannel.ShareOptions)
                            {
                                ShareOption so = new ShareOption(strOption);

                                if (so.ServiceDesc == "page")
                                {
                                    bFoundPageChannel = true;

                                    string strPageID = so.PageID;
                                    string strPageName = so.PageName;

                                    SSPackageListItem packagelistitem = userchannel.GetNextPackageToPost();

                                    if (packagelistitem == null)
                                    {
                                        AllPagesPostsLogEntry(PostEntryType.ErrorEntry,
                                            "no eligible veams for " + userchannel.Name + " page name: " + strPageName +
                                                      " page id: " + strPageID);
                                    }
                                    else
                                    {
                                        // When the channel gives a reason, the post is logged as
                                        // delayed and the package's attempt time is left
                                        // untouched.
                                        string strWhyCannotPost = userchannel.ReasonCannotPost();

                                        if (!String.IsNullOrEmpty(strWhyCannotPost))
                                        {
                                            AllPagesPostsLogEntry(PostEntryType.DelayedPostEntry,strWhyCannotPost, userchannel);
                                        }
                                        else
                                        {
                                            // An existing post for this package on the page ends
                                            // the option loop for the whole channel. The channel's
                                            // remaining page options, the attempt time and the
                                            // one-second wait are all skipped.
                                            if (DoesPostExist(packagelistitem, so, userchannel))
                                            {
                                                break;
                                            }

                                            strWhyCannotPost = packagelistitem.ReasonCannotPost();

                                            if (!String.IsNullOrEmpty(strWhyCannotPost))
                                            {
                                                AllPagesPostsLogEntry(PostEntryType.DelayedPostEntry,strWhyCannotPost, userchannel, packagelistitem);
                                            }
                                            else
                                            {
                                                // The cast requires the list item to be a
                                                // TelmeToPackage. An InvalidCastException reaches
                                                // the outer catch and ends the whole cycle.
                                                string strResult = PostToPage((TelmeToPackage)packagelistitem, so.PageID, userchannel.Name);

                                                // The counter and both auto-post times advance after
                                                // every call to PostToPage, whatever text it
                                                // returned.
                                                PostCount++;

                                                AllPagesPostsLogEntry(PostEntryType.SuccessfulPostEntry,strResult, userchannel, packagelistitem, so);

                                                packagelistitem.LastFacebookAutoPost = DateTime.Now;

                                                userchannel.LastFacebookAutoPost = DateTime.Now;
                                            }

                                            // Recorded whether the package was posted or held back
                                            // by its own reason, but not when the channel was
                                            // delayed or a duplicate was found.
                                            packagelistitem.LastFacebookPostAttempt = DateTime.Now;
                                        }
                                    }

                                    System.Threading.Thread.Sleep(1000);
                                }
                            }

                            // A channel whose share options contain no page entry is logged as
                            // unassociated.
                            if (!bFoundPageChannel)
                            {
                                AllPagesPostsLogEntry(PostEntryType.NoChannelAssociation,userchannel.Name + " not associated with a facebook page", userchannel);
                            }

                        }

                        AllPagesPostsLogEntry(PostEntryType.LogEntry,"end post cycle");
                    }
                catch (Exception ex)
                {
                    AllPagesPostsLogEntry(PostEntryType.ErrorEntry, ex.Message);
                }
            })).Start();


        }

        /// <summary>
        /// Returns true when a page that matches the option by case-insensitive name or by id
        /// already has a post whose link contains the package id. Pages are checked in list order,
        /// and the first matching page with no loaded posts ends the search with false. Missing
        /// page data or any exception also gives false, after a log entry.
        /// </summary>
        public bool DoesPostExist(SSPackageListItem packagelistitem, ShareOption shareoption, SSChannel userchannel)
        {

            try
            {
                if (App.FaceBook.FacebookPages != null)
                {
                    foreach (PageResult pg in App.FaceBook.FacebookPages)
                    {
                        if (pg.Name.ToLower() == shareoption.PageName.ToLower() || pg.ID == shareoption.PageID)
                        {
                            if (pg.Posts != null)
                            {
                                foreach (PostResult pr in pg.Posts)
                                {
                                    if (!String.IsNullOrEmpty(pr.Link) && pr.Link.Contains(packagelistitem.ID))
                                    {

                                        App.FacebookUserPage.AllPagesPostsLogEntry(PostEntryType.ErrorEntry,
                                            "post already exists from:" + pr.TimeCreated);

                                        return true;
                                    }
                                }
                            }
                            else
                            {
                                App.FacebookUserPage.AllPagesPostsLogEntry(PostEntryType.ErrorEntry,
                                    "page has no posts yet:" + pg.Name);

                                return false;
                            }
                        }
                    }
                }
                else
                {
                    App.FacebookUserPage.AllPagesPostsLogEntry(PostEntryType.ErrorEntry,"no facebook pages found");
                }

            }
            catch (Exception ex)
            {
                App.FacebookUserPage.AllPagesPostsLogEntry(PostEntryType.ErrorEntry,"error: "+ex.Message);
                App.LogException(ex);
            }

            return false;
        }

        /// <summary>
        /// Deletes every post on matching pages whose link contains the package id and returns the
        /// number of confirmed deletions. It returns -1 when pages are not loaded, and the count so
        /// far after an exception. A deletion counts only if the result holds both "removed" and
        /// the post id: "123_9 removed" qualifies, while the error text also says "removed" but
        /// carries the post name instead of the id.
        /// </summary>
        public int RemoveExistingPagePosts(SSPackageListItem packagelistitem, ShareOption shareoption, SSChannel userchannel)
        {
            int nRemoved = 0;
            try
            {
                if (App.FaceBook.FacebookPages != null)
                {
                    foreach (PageResult pg in App.FaceBook.FacebookPages)
                    {
                        if (pg.Name.ToLower() == shareoption.PageName.ToLower()|| pg.ID==shareoption.PageID)
                        {
                            if (pg.Posts != null)
                            {
                                foreach (PostResult pr in pg.Posts)
                                {
                                    if (!String.IsNullOrEmpty(pr.Link) && pr.Link.Contains(packagelistitem.ID))
                                    {
                                        string strResult = RemovePost(pg.ID, pr);

                                        if (strResult != null && strResult.Contains("removed") && strResult.Contains(pr.PostID))
                                            nRemoved++;
                                    }
                                }
                            }
                            else
                            {
                                App.FacebookUserPage.AllPagesPostsLogEntry(PostEntryType.ErrorEntry,"no posts found for page:" + pg.Name);
                            }

                        }
                    }
                }
                else
                {
                    App.FacebookUserPage.AllPagesPostsLogEntry(PostEntryType.ErrorEntry,"no facebook pages found");
                    return -1;
                }

                if (nRemoved > 0)
                {
                    AllPagesPostsLogEntry(PostEntryType.RemovedPostEntry, nRemoved.ToString() + " duplicates removed: " + userchannel.Name, userchannel, packagelistitem, shareoption);
                }

                return nRemoved;
            }
            catch (Exception ex)
            {
                App.LogException(ex);

                return nRemoved;
            }



        }



      

        /// <summary>
        /// Incremented from the background thread in PostOneVeamFromEachChannel.
        /// </summary>
        public int PostCount
        {
            get
            {
                return _PostCount;
            }
            set
            {
                _PostCount = value;
            }
        }

        /// <summary>
        /// Forwards to App.FacebookUserPage so entries from this page go to the user page's log.
        /// </summary>
        private void AllPagesPostsLogEntry(PostEntryType entryType, string strEntry, SSChannel userchannel = null, SSPackageListItem packagelistitem = null, ShareOption shareoption = null)
        {
            App.FacebookUserPage.AllPagesPostsLogEntry(entryType, strEntry, userchannel, packagelistitem, shareoption);
        }

        /// <summary>
        /// After the user confirms, loads the page's posts on the calling thread. A background
        /// thread then posts each channel package that no existing post links to. A failed post
        /// stops the sync; successful posts are spaced ten seconds apart, and the user page list is
        /// rebound after each one. The return value is false on every path, so the outcome shows
        /// only through PostLogEntry.
        /// </summary>
        public bool SyncChannelWithPage(TelmeToChannel ChannelBeingEdited, string strFacebookPageID)
        {
            string strMessage = "all veams in the channel will be published on page if not already there";
            string strCaption = "publish mitaren channel to facebook page?";

            if (MessageWindow.ShowMessageWindow(strMessage, strCaption, MessageBoxButton.OKCancel) == MessageBoxResult.Cancel) return false;

            List<PostResult> posts = LoadPagePosts(strFacebookPageID);

            if (posts == null)
            {
                PostLogEntry("page posts could not be loaded for page:" + strFacebookPageID, false);
                return false;
            }

            PostLogEntry("begin sync" + ChannelBeingEdited.Name + " " + posts.Count().ToString() + " posts",true);

            string strMessageHeader = "channel:" + ChannelBeingEdited.Name + "\r\n\r\n" + "channel sync with page\r\n\r\n";

            int nTotal = 0;
            int nSkipped = 0;
            int nPosted = 0;
            int nError = 0;

            new System.Threading.Thread(new ThreadStart(() =>
            {

                try
                {
                    foreach (TelmeToPackage package in ChannelBeingEdited.Packages)
                    {
                        bool bFound = false;


                        nTotal++;

                        // A package counts as already posted when any post link contains its id,
                        // and each such post increments nSkipped.
                        foreach (PostResult pr in posts)
                        {
                            string strLink = pr.Link;

                            if (strLink != null && strLink.Contains(package.ID))
                            {
                                nSkipped++;
                                bFound = true;
                            }
                        }

                        if (bFound == false)
                        {
                            string strMessageDetail = string.Empty;


                            string strResult = PostToPage(package, strFacebookPageID, ChannelBeingEdited.Name);

                            // A post counts as successful when the returned post id contains the
                            // page id.
                            if (strResult.Contains(strFacebookPageID))
                            {
                                // This check runs before nPosted is incremented, so the
                                // PostMitarenAdToPage post follows the 1st, 4th, 7th and later
                                // successful posts (nPosted 0, 3, 6).
                                if (nPosted % 3 == 0)
                                {
                                    PostMitarenAdToPage(strFacebookPageID);
                                }

                                nPosted++;
                            }
                            else
                            {
                                nError++;
                                strMessageDetail += "error:" + strResult;

                                break;
                            }





                            App.FacebookUserPage.BindList(false);

                            PostLogEntry("waiting...",true);

                            System.Threading.Thread.Sleep(10000);
                        }

                    }

                    PostLogEntry("sync complete " +nPosted.ToString()+ " posts " +nError.ToString() + " errors",false);
                }
                catch (Exception ex)
                {
                    PostLogEntry("sync stopped " + nPosted.ToString() + " posts " + nError.ToString() + " errors: " + ex.Message, false);
                }
            })).Start();

            return false;
        }

        /// <summary>
        /// Fetches a page's posts into that page's Posts list and returns the list. It returns null
        /// when pages are not loaded, the id matches no page, or a non-session error occurs. If ids
        /// repeat, the last matching page is used. An expired session triggers Reset and returns
        /// whatever was gathered before the error.
        /// </summary>
        public List<PostResult> LoadPagePosts(string strPageID)
        {
                PageResult pg = null;

                    if (App.FaceBook.FacebookPages == null)
                    {
                        App.FacebookUserPage.AllPagesPostsLogEntry(PostEntryType.LogEntry,"error in LoadPagePosts ...no facebook pages found");
                        return null;
                    }

                    foreach (PageResult fbpage in App.FaceBook.FacebookPages)
                    {
                        if (fbpage.ID == strPageID)
                        {
                            pg = fbpage;
                        }

                    }

                    if (pg == null) return null;

            pg.Posts.Clear();

            try
            {
                int CountdownSafetyFactor = 0;

                DateTime tsTimerStart = DateTime.Now;
                TimeSpan tsTimerEnd;
                double dTimeSeconds;

                
                bool bLoop = true;

                string postFeedUrl = "/" + strPageID + "/posts?fields=id,link,name,caption,picture,message,likes,created_time";

                string strNextPostFeedURL = null;

                // Follows Graph paging. Each response is an object whose first member is the data
                // array and whose second, when present, carries the next-page address. The loop
                // ends only through the return below or through an exception.
                do 
                {
                    dynamic postFeed = FacebookClient.Get(postFeedUrl);

                    // get the nested data.
                    IList<object> fbPosts = (IList<object>)postFeed["data"];

                    // Each batch is ordered newest first by created_time before being copied into
                    // PostResult objects.
                    List<PostResult> fbPostList = (from dynamic post in fbPosts
                                                        orderby post.created_time descending
                        select new PostResult()
                        {
                            TimeCreated = (string)post.created_time,
                            TimeUpdated = (string)post.updated_time,
                            PostID = (string)post.id,
                            Link = (string)post.link,
                            Name = (string)post.name,
                            Caption = (string)post.caption,
                            Picture = (string)post.picture,
                            Message = (string)post.message,
                            Likes = (dynamic)post.likes
                        }).ToList();

                    // A response with only the data member is treated as the end of the feed and
                    // returns the posts gathered from earlier responses.
                    if (postFeed.Count == 1)
                    {
                        return pg.Posts;
                    }

                    CountdownSafetyFactor++;

                    // Indexes the response by position: member 1 is the paging object, and its
                    // next value becomes the address of the following request.
                    strNextPostFeedURL = postFeed[1]["next"];

                    postFeedUrl = strNextPostFeedURL;

                   
                    foreach (PostResult post in fbPostList)
                    {
                        if (!this.FilterResult(post))
                            pg.Posts.Add(post);
                    }
                   

                } while (bLoop);

                tsTimerEnd = DateTime.Now - tsTimerStart;
                dTimeSeconds = tsTimerEnd.TotalMilliseconds / 1000;

                App.FacebookUserPage.AllPagesPostsLogEntry(PostEntryType.LogEntry,"loaded  " + pg.Posts.Count().ToString() + " in " + dTimeSeconds.ToString() + " sec. for " + pg.Name);
            }
            catch (System.Exception exc)
            {
                if (exc.Message.ToLower().Contains("session has expired"))
                {
                    Reset();
                }
                else
                {
                    App.FacebookUserPage.AllPagesPostsLogEntry(PostEntryType.ErrorEntry, "error in LoadPagePosts: " + exc.Message);
                    App.LogException(exc);
                    return null;
                }
            }

            return pg.Posts;
        }

        /// <summary>
        /// Returns false for every post, so LoadPagePosts keeps all of them.
        /// </summary>
        bool FilterResult(PostResult result)
        {
            return false;
        }

        /// <summary>
        /// Forwards to the user page's post log, passing bShowDisabler through unchanged.
        /// </summary>
        public void PostLogEntry(string strEntry, bool bShowDisabler = true)
        {
            App.FacebookUserPage.PostLogEntry(strEntry, bShowDisabler);
        }

        /// <summary>
        /// Asks the Graph API to re-scrape a post's link with the page's own token, so Facebook
        /// refreshes its cached preview. Returns true on success, or false after logging the error.
        /// A page the user does not manage gives an empty token for the request.
        /// </summary>
        public bool ClearCache(string strPageID, PostResult postResult)
        {
            var fbAccToken = LookupAccountToken(strPageID);

            var fbClient = new FacebookClient(fbAccToken);


            //post with scrape true on the tied object, in this case the photo itself which holds the com

            try
            {
                var parameters = new Dictionary<string, object>();
                parameters["scrape"] = "true";
                parameters["id"] = postResult.Link;

                fbClient.Post(parameters);

                PostLogEntry("cache cleared: " + postResult.Name, true);

                return true;

            }
            catch (Exception ex)
            {
                PostLogEntry("error:" + postResult.Name + " can not be unlinted: " + ex.Message, true);

                return false;
            }
        }

        /// <summary>
        /// Overload that takes the post's id and name from the PostResult.
        /// </summary>
        public string RemovePost(string strPageID, PostResult postResult)
        {
            return RemovePost(strPageID, postResult.PostID, postResult.Name);
        }

        /// <summary>
        /// Deletes a post with the page's own token. Returns "&lt;id&gt; removed" on success, which
        /// RemoveExistingPagePosts looks for, or an error string naming the post on failure.
        /// </summary>
        public string RemovePost(string strPageID, string strPostID, string strPostName)
        {
            var fbAccToken = LookupAccountToken(strPageID);

            var fbClient = new FacebookClient(fbAccToken);

            try
            {
                fbClient.Delete(strPostID);

                this.AllPagesPostsLogEntry(PostEntryType.RemovedPostEntry,strPostName + " removed");

                return strPostID + " removed";

            }
            catch (Exception ex)
            {
                return "error: " + ex.Message + "-" + strPostName + " can not be removed:";

            }
        }






        #endregion



        #region post to page

        /// <summary>
        /// Posts a fixed broadcaster invitation with the page token. SyncChannelWithPage calls it
        /// after some successful posts. Returns the response text or the exception message.
        /// </summary>
        private string PostMitarenAdToPage(string strPageID)
        {
            try
            {
                string strPageFeedUrl = String.Format("{0}/{1}", strPageID, "feed");


                var parameters = new Dictionary<string, object>();

                parameters["name"] = "Mitaren broadcasters";
                parameters["message"] = "Make money with Mitaren!";
                parameters["description"] = "become a Mitaren broadcaster";
                parameters["picture"] = "http://broadcast.example/images/facebooklinter_homepage.jpg";
                parameters["link"] = "http://broadcast.example/broadcasters";

                parameters["type"] = "veam";

                var fbAccToken = LookupAccountToken(strPageID);

                var fbClient = new FacebookClient(fbAccToken);

                return fbClient.Post("feed", parameters).ToString();

            }
            catch (System.Exception exc)
            {
                return exc.Message;
            }
        }


        /// <summary>
        /// Builds the viewing address from the package id, owner and channel name. It prefers the
        /// linter thumbnail and falls back to the plain thumbnail when that is empty.
        /// </summary>
        private string PostToPage(TelmeToPackage package, string strPageID, string strChannelName)
        {
            string strViewingURL = "http://broadcast.example/viewxek.aspx?packageid=" + package.ID + "&userid=" + package.OwnerID + "&channel=" + strChannelName;

            string strThumbnail = package.LinterThumbnailURL;

            if (String.IsNullOrEmpty(strThumbnail))
            {
                strThumbnail = package.ThumbnailURL;
            }

            return PostToPage(strPageID, strChannelName, package.ID, package.OwnerID, strThumbnail, package.Subject, package.Tag, strViewingURL);


        }


        /// <summary>
        /// Passes the package's own viewing address and thumbnail through unchanged.
        /// </summary>
        private string PostToPage(SSPackage package, string strPageID, string strChannelName)
        {

            return PostToPage(strPageID, strChannelName, package.ID, package.OwnerID, package.Thumbnail, package.Subject, package.Tag, package.ViewingURL);


        }

       
            
        /// <summary>
        /// Posts a link to a page feed with that page's access token and returns only the new
        /// post's id. Returns null when no page token is found, which PostPackages treats as a
        /// reason to stop its cycle. Any exception is logged to the all-pages log, and its message
        /// is returned instead.
        /// </summary>
        private string PostToPage(string strPageID, string strChannelName, string strPackageID, string strOwnerID,string strThumbnail, string strSubject, string strTag, string ViewingURL)
        {
            try
            {
               

                string strPageFeedUrl = String.Format("{0}/{1}", strPageID, "feed");

                string strPicture = strThumbnail;

               
                // A relative thumbnail becomes a storage path, as in the other posting helpers. An
                // absolute one has mqdefault replaced with hqdefault.
                if (!strPicture.ToLower().StartsWith("http"))
                {
                    strPicture = "https://storage.example/" + strOwnerID + "/playlists/" +
                                   strPackageID + "/" + strThumbnail;
                }
                else
                {
                    strPicture = strPicture.Replace("mqdefault", "hqdefault");
                }


                var parameters = new Dictionary<string, object>();

                parameters["name"] = strSubject;
                parameters["message"] = strTag;
                parameters["description"] = strTag;
                parameters["picture"] = strPicture;
                String strLinkURL = ViewingURL + "&viewer=facebook&channel=" + strChannelName;

                // The link is rewritten from the viewxek.aspx page to the "veam" path.
                // "&viewer=facebook&channel=" is added before that, so the channel appears twice
                // when ViewingURL already carries it, as it does from the TelmeToPackage
                // overload.
                strLinkURL = strLinkURL.Replace("viewxek.aspx", "veam");

                parameters["link"] = strLinkURL;


                parameters["type"] = "link";


                string strToken = LookupAccountToken(strPageID);

                if (String.IsNullOrEmpty(strToken))
                {
                    PostLogEntry("no token found for page:",true);
                    return null;
                }

                var fbClient =  new FacebookClient(strToken);

                // The response is cast to JsonObject, so a response that is not an object throws
                // into the catch.
                JsonObject result = (JsonObject)fbClient.Post("feed", parameters);

                return result["id"].ToString();

            }
            catch (System.Exception exc)
            {
                App.FacebookPage.AllPagesPostsLogEntry(PostEntryType.ErrorEntry,exc.Message);

                return exc.Message;
            }
        }

      

        #endregion

        #region post to wall

        /// <summary>
        /// Posts a package link to the signed-in user's own feed with the shared client. Only
        /// FacebookApiException is caught here, so other exceptions reach the per-option handler in
        /// PostPackages and are logged as -error.
        /// </summary>
        private string PostToWall(SSPackage package)
        {
            try
            {
                string strWallFeedUrl = String.Format("{0}/{1}", App.FacebookID, "feed");

                string strPicture = package.Thumbnail;

                if (!strPicture.ToLower().StartsWith("http"))
                {
                    strPicture = "https://storage.example/" + package.OwnerID + "/playlists/" +
                                   package.ID + "/" + package.Thumbnail;
                }


                var parameters = new Dictionary<string, object>();

                parameters["name"] = package.Subject;
                parameters["message"] = package.Tag;
                parameters["description"] = package.Tag;
                parameters["picture"] = strPicture;
                parameters["link"] = package.ViewingURL + "&viewer=facebook";


                parameters["type"] = "veam";
                parameters["timeline_visibility"] = "starred";

                return FacebookClient.Post(strWallFeedUrl, parameters).ToString();

            }
            catch (FacebookApiException exc)
            {
                return exc.Message;
            }
        }

        #endregion

        #region send to friend

            /// <summary>
            /// Sends a package to a friend by posting to the user's messages edge, with the friend
            /// id as a parameter. PostPackages then checks the result for that friend id. Only
            /// FacebookApiException is caught.
            /// </summary>
            private string SendPackageToFacebookFriend(SSPackage package, string strFacebookFriendId)
            {

                try
                {
                    string strUserFeedUrl = String.Format("{0}/{1}", App.FacebookID, "messages");

                    string strPicture = package.Thumbnail;

                    if (!strPicture.ToLower().StartsWith("http"))
                    {
                        strPicture = "https://storage.example/" + package.OwnerID + "/playlists/" +
                                       package.ID + "/" + package.Thumbnail;
                    }


                    var parameters = new Dictionary<string, object>();

                    parameters["id"] = strFacebookFriendId;
                    parameters["name"] = package.Subject;
                    parameters["message"] = package.Tag;
                    parameters["description"] = package.Tag;
                    parameters["picture"] = strPicture;
                    parameters["link"] = package.ViewingURL + "&viewer=facebook";


                    parameters["type"] = "veam";
                    parameters["timeline_visibility"] = "starred";

                    return FacebookClient.Post(strUserFeedUrl, parameters).ToString();

                }
                catch (FacebookApiException exc)
                {
                    return exc.Message;
                }
            }

            /// <summary>
            /// Publishes an Open Graph like action on the user's node for the package's viewing
            /// address, tagging the given user in the message with the @[id] form. Returns the
            /// response text, or the message of any exception.
            /// </summary>
            private string PostToUserFeed(SSPackage package, string strFacebookUserId)
            {

                try
                {
                    string strUserFeedUrl = String.Format("{0}/{1}", App.FacebookID, "og.likes");

                    string strPicture = package.Thumbnail;

                    if (!strPicture.ToLower().StartsWith("http"))
                    {
                        strPicture = "https://storage.example/" + package.OwnerID + "/playlists/" +
                                       package.ID + "/" + package.Thumbnail;
                    }


                    var parameters = new Dictionary<string, object>();

                    parameters["name"] = package.Subject;
                    parameters["message"] = package.Tag + " @[" + strFacebookUserId + "]";
                    parameters["description"] = package.Tag;
                    parameters["picture"] = strPicture;
                    parameters["link"] = package.ViewingURL + "&viewer=facebook";
                    parameters["object"] = package.ViewingURL + "&viewer=facebook";

                    parameters["type"] = "mitarenfb:veam";
                    parameters["timeline_visibility"] = "starred";

                    return FacebookClient.Post(strUserFeedUrl, parameters).ToString();

                }
                catch (Exception exc)
                {
                    return exc.Message;
                }
            }

        #endregion


        /// <summary>
        /// Removes the first queued package with the given id. Returning right after Remove means
        /// the foreach never advances over the changed list. Returns false when the queue does not
        /// exist, no id matches, or an exception is logged.
        /// </summary>
        public bool RemovePackageFromPostQueue(string strPackageID)
        {
            try
            {
                if (this.PackagesToPost == null)
                {
                    return false;
                }

                foreach (SSPackage p in PackagesToPost)
                {
                    if (p.ID == strPackageID)
                    {
                        PackagesToPost.Remove(p);

                        return true;

                    }
                }

                return false;


            }
            catch (Exception exc)
            {
                App.LogException(exc, "FacebookPage:RemovePackageFromPostQueue");
                return false;
            }
        }

        /// <summary>
        /// Creates both queue lists on first use and returns false for a package whose id is
        /// already queued. A package that is no longer queued can be added again, but PostPackages
        /// skips it while PackagesPosted still contains it.
        /// </summary>
        public bool AddPackageToPostQueue(SSPackage package)
        {
            if (PackagesToPost == null)
            {
                PackagesToPost = new List<SSPackage>();

            }

            if (PackagesPosted == null)
            {
                PackagesPosted = new List<SSPackage>();

            }

            foreach (SSPackage p in PackagesToPost)
            {
                if (p.ID == package.ID)
                {
                    return false;

                }
            }

            PackagesToPost.Add(package);

            return true;

        }

        /// <summary>
        /// Filled by AddPackageToPostQueue and emptied only by RemovePackageFromPostQueue.
        /// PostPackages leaves entries in place and relies on PackagesPosted to skip packages it
        /// has finished.
        /// </summary>
        List<SSPackage> PackagesToPost;
        /// <summary>
        /// Packages whose options produced no unrecognised error. Membership is checked with
        /// List.Contains, so it depends on the element type's equality.
        /// </summary>
        List<SSPackage> PackagesPosted;

        /// <summary>
        /// Starts a session when not logged on, showing the Facebook page only if that logon fails,
        /// then queues and posts the package. It returns true even when the package was already
        /// queued. If the user id is still 0 at that point, PostPackages returns and the package
        /// waits for the post issued after a successful logon.
        /// </summary>
        public bool PostPackageToFacebook(SSPackage package)
        {
            foreach (var shareoption in package.ShareOptions)
            {
                if (!package.DoesShareOptionLogExist(shareoption)) break;
            }

            if (!LoggedOn)
                InitializeFacebookSession(true);

            AddPackageToPostQueue(package);

            PostPackages();

            return true;

        }


        /// <summary>
        /// Backing field recording whether the logon-failure popup has been shown.
        /// </summary>
        bool m_bFacebookPrompted = false;

        /// <summary>
        /// Clearing the flag also sets ResetLogon on the current logon page, so the next failed
        /// logon can prompt again.
        /// </summary>
        public bool HasFacebookPrompted
        {
            get
            {
                return m_bFacebookPrompted;
            }
            set
            {
                m_bFacebookPrompted = value;

                if (!m_bFacebookPrompted && this.FacebookLogonPage != null)
                {
                    this.FacebookLogonPage.ResetLogon = true;
                }
            }
        }




  

        /// <summary>
        /// Marks the user logged off and, on the UI thread, resets and restarts the existing logon
        /// page without creating a new one.
        /// </summary>
        public void OldReset()
        {
            LoggedOn = false;
            
            if (FacebookLogonPage != null)
            {

                this.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
                {
                    this.FacebookLogonPage.ResetLogon = true;

                    this.PageFrame.Navigate(this.FacebookLogonPage);
                    this.FacebookLogonPage.Logon();
                }));


            }


        }

        /// <summary>
        /// Starts a fresh session with a new logon page after logging the reset. PostPackages and
        /// LoadPagePosts call it after a posting failure or an expired session.
        /// </summary>
        public void Reset()
        {
            App.PlaySound("click");

            App.FacebookUserPage.AllPagesPostsLogEntry(PostEntryType.ErrorEntry, "resetting facebook session"); // force the facebook page to reload...

            // The standard completion handler is attached inside InitializeFacebookSession, so
            // it runs once on each completion after a reset.
            this.InitializeFacebookSession(false);
        }
        

        
        
    

        /// <summary>
        /// Logs off, then sets LoggedOn false through App.FacebookPage, raises the Facebook error
        /// flag on the strip menu and runs the welcome command.
        /// </summary>
        public void LogoffFacebook()
        {
            Logoff();

            App.FacebookPage.LoggedOn = false;

            App.MainAppWindow.StripMenu.SetFacebookErrorFlag(true);

            App.MainAppWindow.RunCommand("welcome");

           
        }


        private void m_FacebookSession_LogoutCompleted(object sender, System.ComponentModel.AsyncCompletedEventArgs e)
        {
           

        }

        /// <summary>
        /// Starts only the app's user sync and the service user sync; no Facebook logon is started
        /// here.
        /// </summary>
        private void btnLogon_Click(object sender, RoutedEventArgs e)
        {
            txtStatus.Text = "logging on...";
            btnLogon.Visibility = System.Windows.Visibility.Collapsed;
            
            App.SyncMitarenAsFacebookUser();

            App.StatusPage.CallServiceToSyncUser(true);
        }

        /// <summary>
        /// Calls Logoff, which does nothing unless both a logon page and a client exist.
        /// </summary>
        private void btnLogoff_Click(object sender, RoutedEventArgs e)
        {
            Logoff();
        }
    }

}
