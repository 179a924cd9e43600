/*
 * Plain data holders for Facebook pages, groups and friends. PageResult also works out which of
 * the user's channels share to the page and keeps a cache of the page's posts. Posts are reloaded
 * through App.FacebookPage only when the cache is more than 30 minutes old.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Facebook;
using TelmeTo;
using Microsoft.Win32;
using System.Web;

namespace Calrorio
{
    public class PageResult
    {
        public int bookmark_order = 0;

        public string ID { get; set; }
        public string Name { get; set; }
        public string Category { get; set; }
        public string URL { get { return Link; } }
        public string Link { get; set; }
        public System.DateTime LastPostUpdate;
        public JsonObject AvatarObject { get; set; }
        public string Avatar { get; set; }

        
        public List<SSChannel> AssociatedChannels
        {
            get
            {
                List<SSChannel> Result = new List<SSChannel>();
                // This changes the shared dropdown's channel set as a side effect, so the channels
                // read next are all of the user's own channels.
                App.FacebookUserPage.ChannelListDropDown.ChannelSet = SSChannelManager.ChannelSet.AllMine;
                foreach (SSChannel SC in App.FacebookUserPage.ChannelListDropDown.Channels)
                {
                    string[] ShareOptions = ((TelmeTo.ServiceReference.TelmeToChannel)SC).ShareOptions;
                    // A match is any share option that contains the page ID as a substring, and
                    // the channel is added once for each such option.
                    if (ShareOptions != null)
                        foreach(string SO in ShareOptions)
                            if(SO.Contains(this.ID))
                            Result.Add(SC);
                }

                return Result;
            }
        }

        public double MinutesSinceLastUpdate { get { return (DateTime.Now - LastPostUpdate).TotalMinutes; } }

        private List<FacebookPage.PostResult> _Posts = new List<FacebookPage.PostResult>();
        public List<FacebookPage.PostResult> Posts { get
            {
                // LastPostUpdate starts at DateTime.MinValue, so the first read always loads
                // posts.
                if (MinutesSinceLastUpdate > 30)
                {

                    // The time is stamped before loading, so after a failed load the next retry
                    // still waits 30 minutes.
                    LastPostUpdate = DateTime.Now;
                    // If the load returns null, the previously cached posts are kept.
                    _Posts = App.FacebookPage.LoadPagePosts(ID) ?? _Posts;



                }
                 return _Posts;
            }
            set { _Posts = value; }
        }


    }

    public class GroupResult
    {
        public int bookmark_order = 0;
        public string ID { get; set; }
        public string Name { get; set; }
        public string Category { get; set; }
        public JsonObject Avatar { get; set; }
    }

    /// <summary>
    /// A Facebook friend as the Graph API returns it; a Contact is made from it.
    /// </summary>
    public class FriendResult
    {
        public string id { get; set; }
        public string name { get; set; }
        public string email { get; set; }
        public JsonObject avatar { get; set; }
    }

}
