/*
 * Turns a dash-separated share string into a share target for a post. The first segment is the
 * service name, which picks a fixed avatar, brand color or display name. The second segment is the
 * description, and it decides how any later segments are read: as page, group or friend details.
 * The parameterless constructor skips all of this, so callers can fill the properties themselves.
 */
namespace Calrorio
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    public class ShareOption
    {
        public ShareOption()
        {
        }

        /// <summary>
        /// Throws if strShareOption is null. Example: "facebook-page-42-News" gives ServiceName
        /// "facebook", ServiceDesc "page", PageID "42" and PageName "News", and Channel stays null.
        /// A dash inside a name starts a new segment.
        /// </summary>
        public ShareOption(string strShareOption)
        {
            List<string> options = strShareOption.Split('-').ToList();
            ServiceName = options[0];
            // With only one segment, ServiceDesc stays null and the second switch matches no case.
            if (options.Count() > 1)
            {
                ServiceDesc = options[1];
            }

            // Matching is case-sensitive. Any other name leaves Avatar, Color and DisplayName
            // null.
            switch (ServiceName)
            {
                case "facebook":
                    Avatar = "/Images/facebook.png";
                    Color = "#1877F2";
                    break;
                case "instagram":
                    Color = "#E1306C";
                    break;
                case "youtube":
                    Color = "#FF0000";
                    break;
                case "vimeo":
                    Color = "#1AB7EA";
                    break;
                case "twitter":
                    Color = "#000000";
                    break;
                case "reddit":
                    Color = "#FF4500";
                    break;
                case "rating":
                    Avatar = "/Images/world.png";
                    DisplayName = "public";
                    break;
            }

            switch (ServiceDesc)
            {
                case "page":
                    // A missing PageID stays null, while a missing PageName gets placeholder text.
                    if (options.Count() > 2)
                    {
                        PageID = options[2];
                    }
                    if (options.Count() > 3)
                    {
                        PageName = options[3];
                    }
                    else
                    {
                        PageName = "missing pagename";
                    }
                    if (options.Count() > 4)
                    {
                        Channel = options[4];
                    }
                    break;
                // Group details follow the same layout as page details, but there is no channel
                // segment.
                case "group":
                    if (options.Count() > 2)
                    {
                        GroupID = options[2];
                    }
                    if (options.Count() > 3)
                    {
                        GroupName = options[3];
                    }
                    else
                    {
                        GroupName = "missing groupname";
                    }
                    break;
                // A missing FriendID gets placeholder text instead of null.
                case "friend":
                    if (options.Count() > 2)
                    {
                        FriendID = options[2];
                    }
                    else
                    {
                        FriendID = "missing friend id";
                    }
                    break;
            }
        }

        public string DisplayName { get; set; }
        public string ServiceName { get; set; }
        public string ServiceDesc { get; set; }
        public string Avatar { get; set; }
        public string GroupID { get; set; }
        public string GroupName { get; set; }
        public string PageID { get; set; }
        public string PageName { get; set; }
        public string FriendID { get; set; }
        public string Channel { get; set; }
        public string AutoPostResult { get; set; }
        public string Color { get; set; }
    }
}
