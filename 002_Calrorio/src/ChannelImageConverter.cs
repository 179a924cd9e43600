/*
 * Supplies WPF binding converters for the channel list: two turn a channel object into an image,
 * one turns a channel name into the age of its saved channel.xml, and one sizes channel cards from
 * the list width. Both image converters follow the same path. They build a per-channel file path
 * under App.GetChannelStoragePath and return that file when it exists and is current. A channel
 * with no OwnerID gets unknown.png; otherwise they download from a URL and load the local copy or
 * the URL itself. All four converters throw from ConvertBack, and the first three log failures
 * through App.LogException and return null or an empty string.
 */
using System;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using System.Globalization;
using TelmeTo;
using TelmeTo.ServiceReference;
using System.Windows;

namespace Calrorio
{
    /// <summary>
    /// Accepts a TelmeToChannel, an SSChannel, a PlaylistViewer or any other object; values of
    /// other types use their ToString() as the channel name.
    /// </summary>
    public class ChannelImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only bindings that target ImageSource are answered; any other target gets null
            // before the disk is touched.
            if (targetType != typeof(System.Windows.Media.ImageSource)) return null;

            try
            {

                if (value == null) return null;
                
                String channelName = value.ToString();
                String strAvatarImageURL = null;
                String channelLogoFile = null;

                TelmeToChannel telmeToChannel = value as TelmeToChannel;
                SSChannel ssChannel = value as SSChannel;
                PlaylistViewer telmeToPlaylist = value as PlaylistViewer;
                
                if (telmeToChannel != null)
                {

                    channelName = telmeToChannel.Name;
                    // Only a TelmeToChannel brings a ready avatar URL; the other types leave it
                    // null and depend on the URL built further down.
                    strAvatarImageURL = telmeToChannel.Avatar;

                } else if (ssChannel != null)
                {
                  channelName = ssChannel.Name;
                }
                


                // The cached logo sits in the channel's storage folder, so two values with the
                // same name share one file.
                channelLogoFile = App.GetChannelStoragePath(channelName) + "ChannelLogo.jpg";
                              
                // A cached logo wins when it exists and is current; for any value that is not a
                // TelmeToChannel the helper always reports current, so any existing file is used.
                if (System.IO.File.Exists(channelLogoFile) && AvatarIsOlderThanLastChannelUpdate(channelLogoFile, telmeToChannel))
                {
                    return App.LoadCachedBitmap(channelLogoFile, false);
                }
                else if ((telmeToChannel != null) && string.IsNullOrEmpty(telmeToChannel.OwnerID))
                {
                    // A TelmeToChannel without an OwnerID gets the bundled placeholder; if that
                    // image file is missing, control falls through to the URL steps.
                    string defaultUserImagePath = App.GetImagePath("unknown.png");

                    if (System.IO.File.Exists(defaultUserImagePath))
                    {
                        return new BitmapImage(new System.Uri(defaultUserImagePath));
                    }
                }

                // When no avatar URL came with the value, one is built from the owner ID and the
                // URL-encoded channel name; the final else branch only logs, leaves the URL empty
                // and so ends in null.
                if (string.IsNullOrEmpty(strAvatarImageURL))
                {
                    if (telmeToPlaylist != null)
                    {
                      strAvatarImageURL = "https://channel-storage.example/" + telmeToChannel.OwnerID + "/channels/" + System.Web.HttpUtility.UrlEncode(channelName) + "/ChannelLogo.jpg";
                    }
                    else if (ssChannel != null)
                    {                            
                       strAvatarImageURL = "https://channel-storage.example/" + telmeToChannel.OwnerID + "/channels/" + System.Web.HttpUtility.UrlEncode(channelName) + "/ChannelLogo.jpg";
                    } else
                    {
                      App.LogEvent("ChannelImageConverter... no idea how this is happening yet: value=" + value.ToString());
                    }
                }


                if (!String.IsNullOrEmpty(strAvatarImageURL))
                {

                    System.IO.FileInfo channelLogoFileInfo = new System.IO.FileInfo(channelLogoFile);

                    // Downloads only when no local copy exists; an existing but outdated copy is
                    // reused below as it is.
                    if (!System.IO.File.Exists(channelLogoFile))
                    {
                        // For a missing file FileInfo reports a far-past placeholder write time,
                        // so this one-hour check passes and the download runs.
                        TimeSpan ts = System.DateTime.Now - channelLogoFileInfo.LastWriteTime;
                        // make an effort to cache this for now!
                        if (ts.TotalHours > 1)
                        {
                          // Messages from the download go to LogEvent, which discards them.
                          TelmeTo.SSFile.DownloadFile(strAvatarImageURL, channelLogoFile, LogEvent);
                        }
                    }
                    
                    
                    // After a failed download the image is loaded straight from the URL instead of
                    // the local path.
                    if (System.IO.File.Exists(channelLogoFile))
                    {
                        return App.LoadCachedBitmap(channelLogoFile, true);
                    }
                    else
                    {
                        return App.LoadCachedBitmap(strAvatarImageURL, false);
                    }
                    
                } // end if avatarurl not null or empty... 


                // Reached when there was no usable cached file, no placeholder and no URL.
                return null;

            }
            catch (Exception ex)
            {
               // Any exception, including I/O or download failures, is logged and yields null, so
               // the binding shows no image.
               App.LogException(ex, "ChannelImageConverter");
               return null;
            }


        }

        /// <summary>
        /// A missing file counts as older; otherwise this is true only when the file was last
        /// written before App.AppStartupTime.
        /// </summary>
        private Boolean IsFileOlderThanAppStart(String strFileName)
        {

            System.IO.FileInfo fileInfo = new System.IO.FileInfo(strFileName);

            if (fileInfo.Exists == false) return true;

            if (fileInfo.LastWriteTime < App.AppStartupTime)
            {
                return true;
            }

            return false;

        }

        /// <summary>
        /// Logging callback handed to SSFile.DownloadFile; its empty body drops every message.
        /// </summary>
        public void LogEvent(String strEvent)
        {
        }


        /// <summary>
        /// True means the cached image may be used: always for a null channel, otherwise when the
        /// file is non-empty and was written at or after channel.LastUpdate. The file must exist,
        /// since FileInfo.Length throws for a missing file.
        /// </summary>
        public Boolean AvatarIsOlderThanLastChannelUpdate(String strChannelImagePath, TelmeToChannel channel)
        {
            if (channel == null) return true;

            System.IO.FileInfo avatarFileInfo = new System.IO.FileInfo(strChannelImagePath);

            // this means there was an error and we never wrote this file to the new channelLogoFile
            if (avatarFileInfo.Length == 0) return false;
            
            // Example: a file written at 10:00 with LastUpdate at 11:00 gives false, so Convert
            // skips the cache and goes on to the download path.
            if (avatarFileInfo.LastWriteTime < channel.LastUpdate)
            {
                return false;
            }

            
            return true;

        }


        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

    }

    /// <summary>
    /// Same flow as ChannelImageConverter, but for the owner's avatar, cached as OwnerAvatar.jpg,
    /// with the URL taken from OwnerAvatar.
    /// </summary>
    public class OwnerAvatarImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (targetType != typeof(System.Windows.Media.ImageSource)) return null;

            try
            {

                if (value == null) return null;
                

                String channelName = value.ToString();
                String ownerName = null;
                String strAvatarImageURL = null;
                String channelAvatarFile = null;


                TelmeToChannel telmeToChannel = value as TelmeToChannel;
                if (telmeToChannel != null)
                {
                    channelName = telmeToChannel.Name;
                    ownerName = telmeToChannel.OwnerName;
                    strAvatarImageURL = telmeToChannel.OwnerAvatar;
                } else
                {
                    SSChannel ssChannel = value as SSChannel;
                    if (ssChannel != null)
                    {
                      channelName = ssChannel.Name;
                    }
                 }
                


                // Same channel folder as the logo, under a different file name, so both images can
                // be cached side by side.
                channelAvatarFile = App.GetChannelStoragePath(channelName) + "OwnerAvatar.jpg";
                
                if (System.IO.File.Exists(channelAvatarFile) && AvatarIsOlderThanLastChannelUpdate(channelAvatarFile, telmeToChannel))
                {
                    return App.LoadCachedBitmap(channelAvatarFile, false);
                } else if ((telmeToChannel != null) && string.IsNullOrEmpty(telmeToChannel.OwnerID))
                {
                    string defaultUserImagePath = App.GetImagePath("unknown.png");

                    if (System.IO.File.Exists(defaultUserImagePath))
                    {
                        return new BitmapImage(new System.Uri(defaultUserImagePath));
                    }
                }

                // When OwnerAvatar is empty, the URL is built from the owner ID and the encoded
                // channel name.
                if (string.IsNullOrEmpty(strAvatarImageURL))
                {
                    strAvatarImageURL = "https://channel-storage.example/" + telmeToChannel.OwnerID + "/channels/" + System.Web.HttpUtility.UrlEncode(channelName) + "/OwnerAvatar.jpg";
                }
                
                
                // Unlike the logo converter, this downloads whenever the cache check did not
                // return, even when a stale local file exists.
                TelmeTo.SSFile.DownloadFile(strAvatarImageURL, channelAvatarFile, LogEvent);
                if (System.IO.File.Exists(channelAvatarFile))
                {
                    // The local file is preferred once it exists; otherwise the URL is loaded
                    // directly.
                    return App.LoadCachedBitmap(channelAvatarFile, true);
                } else
                if (!string.IsNullOrEmpty(strAvatarImageURL))
                {
                    return App.LoadCachedBitmap(strAvatarImageURL, false);
                }
                return null;
            }
            catch (Exception ex)
            {
                // Errors are logged and the binding gets null.
                App.LogException(ex, "OwnerAvatarImageConverter");
                return null;
            }


        }

        private Boolean IsFileOlderThanAppStart(String strFileName)
        {

            System.IO.FileInfo fileInfo = new System.IO.FileInfo(strFileName);

            if (fileInfo.Exists == false) return true;

            if (fileInfo.LastWriteTime < App.AppStartupTime)
            {
                return true;
            }

            return false;

        }

        public void LogEvent(String strEvent)
        {
        }


        /// <summary>
        /// Same rule as the logo converter: true for a null channel, false for an empty file or one
        /// written before channel.LastUpdate.
        /// </summary>
        public Boolean AvatarIsOlderThanLastChannelUpdate(String strChannelImagePath, TelmeToChannel channel)
        {
            if (channel == null) return true;

            System.IO.FileInfo avatarFileInfo = new System.IO.FileInfo(strChannelImagePath);

            // this means there was an error and we never wrote this file to the new channelAvatarFile
            if (avatarFileInfo.Length == 0) return false;

            if (avatarFileInfo.LastWriteTime < channel.LastUpdate)
            {
                return false;
            }


            return true;
        }


        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }


        
        
    }




  /// <summary>
  /// Turns a channel name into the last write time of its channel.xml, either as a timestamp string
  /// or as elapsed text.
  /// </summary>
  public class LastChannelCheckConverter : IValueConverter
  {

      public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
      {
        try
        {

        // Only string targets are served; any other target gets null.
        if (targetType != typeof(System.String)) return null;
       
        Boolean bAsTimeElapsed = false;

        if (parameter != null)
        {
          // The parameter must read true or false in any case; any other text makes Boolean.Parse
          // throw, and the catch turns that into an empty string.
          bAsTimeElapsed = Boolean.Parse(parameter.ToString());
        }


        // value.ToString() gives the channel name; a null value throws here and also ends in an
        // empty string.
        System.IO.FileInfo channelFile = new System.IO.FileInfo(App.GetChannelStoragePath( value.ToString()) +"channel.xml");
                
        if (channelFile.Exists)
        {
            if (bAsTimeElapsed == true)
            {
                return GetTimeSinceDateTime(channelFile.LastWriteTime);
            } else
            {
              // Formats with the current thread culture rather than the culture argument.
              return channelFile.LastWriteTime.ToString();
            }
        } else
        {
           // A channel with no saved channel.xml shows as an empty string.
           return "";
        }
        
      

        }
        catch (Exception ex)
        {
          App.LogException(ex, "LastChannelCheckConverter");
          return String.Empty;
        }

      }


      /// <summary>
      /// Example: 1 day, 2 hours and 5 minutes ago gives "last check 1 days, 2 hours,5 min ago";
      /// under a day the days part is left out, as in "last check 0 hours,5 min ago".
      /// </summary>
      public static string GetTimeSinceDateTime(DateTime dt)
      {

        String strResult;
        // Both operands are local time, since FileInfo.LastWriteTime is also local.
        System.TimeSpan timeSinceChecked = System.DateTime.Now - dt;
        strResult = "last check ";
                    
        if (timeSinceChecked.Days > 0)
        {
          strResult = strResult + timeSinceChecked.Days.ToString() + " days, ";
        }

        strResult = strResult + timeSinceChecked.Hours.ToString() + " hours,";
        strResult = strResult + timeSinceChecked.Minutes.ToString() + " min ago";

        return strResult;

      }

      public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
      {
          throw new NotImplementedException();
      }



  }

    /// <summary>
    /// Adaptive channel-card sizing for the list view.
    /// The design card is 600 x 350, an exact 12:7 aspect. Cards keep that
    /// aspect and their width stays within the 300-500 px range.
    /// The parameter selects which dimension to return:
    ///   "width"      - the scaled card width   (the default)
    ///   "height"     - the scaled card height
    ///   "blockwidth" - the width taken by the whole cards that fit in one
    ///                  row of the list.
    /// </summary>
    public class ChannelCardSizeConverter : IValueConverter
    {
        private const double DesignWidth = 600.0;
        private const double DesignHeight = 350.0;
        private const double MaxCardWidth = 500.0;
        private const double MinCardWidth = 300.0;
        private const double ListChrome = 8.0;
        private const double ThemedScrollBarWidth = 34.0;  // matches the app's themed scroll bar
        /// <summary>
        /// Space kept for the vertical scroll bar: the larger of the system width and the themed
        /// width, plus 4. With a system width of at most 34 this comes to 38.
        /// </summary>
        private static double ScrollBarReserve
        {
          get
          {
            return Math.Max(SystemParameters.VerticalScrollBarWidth, ThemedScrollBarWidth) + 4.0;
          }
        }

        /// <summary>
        /// Example: a 1000-wide list with a 38 reserve leaves 1000 - 8 - 38 = 954.
        /// </summary>
        private static double UsableWidth(double listWidth)
        {
            return listWidth - ListChrome - ScrollBarReserve;
        }

        /// The fewest columns whose card width still fits the usable
        /// width at or below MaxCardWidth.
        private static int ColumnCount(double usable)
        {
            // Example: 954 / 500 = 1.908 rounds up to 2 columns; widths up to 500 give 1, and zero
            // or negative widths still give 1.
            return Math.Max(1, (int)Math.Ceiling(usable / MaxCardWidth));
        }

        /// <summary>
        /// Splits the usable width evenly over ColumnCount columns and clamps the result; an
        /// unusable width (NaN, infinite, zero or negative) yields 500.
        /// </summary>
        public static double CardWidth(double listWidth)
        {
            double usable = UsableWidth(listWidth);

            if (double.IsNaN(usable) || double.IsInfinity(usable) || usable <= 0) return MaxCardWidth;

            // scale the card so its column count fills the width, within the size limits
            double scaled = usable / ColumnCount(usable);
            // Example: 954 / 2 = 477 stays as it is; a usable width of 250 gives 1 column of 250,
            // raised to 300, so that card is wider than the space.
            return Math.Max(MinCardWidth, Math.Min(MaxCardWidth, scaled));
        }

        /// <summary>The width taken by the whole cards that fit in one row
        /// of the list.</summary>
        public static double BlockWidth(double listWidth)
        {
            double usable = UsableWidth(listWidth);

            if (double.IsNaN(usable) || double.IsInfinity(usable) || usable <= 0) return MaxCardWidth;

            double scaled = CardWidth(listWidth);
            // Counts the whole cards of the clamped width and multiplies back. Example: 954 / 477
            // = 2 cards, 954 wide; with a usable width of 250 the floor is 0, forced up to 1,
            // giving 300.
            return Math.Max(1, (int)Math.Floor(usable / scaled)) * scaled;
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A value that is not a double, including null, counts as width 0, which leads to the
            // 500 fallback.
            double listWidth = value is double ? (double)value : 0;
            // Dimension names compare case-insensitively, and any name other than height or
            // blockwidth returns the width.
            string dimension = parameter != null ? parameter.ToString() : "width";

            if (string.Equals(dimension, "height", StringComparison.OrdinalIgnoreCase))
            {
                // Example: a 477 card gives 477 * 350 / 600 = 278.25.
                return CardWidth(listWidth) * (DesignHeight / DesignWidth);
            }

            if (string.Equals(dimension, "blockwidth", StringComparison.OrdinalIgnoreCase))
            {
                return BlockWidth(listWidth);
            }

            return CardWidth(listWidth);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // One-way only: a binding that writes back gets an exception.
            throw new NotImplementedException();
        }
    }
}
