// Stand-in for Unosquare.FFME (not served by any registry): the three types the project names. No FFmpeg media engine is included; the project plays media with WPF's MediaElement.
using System;

namespace Unosquare.FFME
{
    public static class Library
    {
        /// <summary>Folder holding the FFmpeg binaries.</summary>
        public static string FFmpegDirectory { get; set; }
    }
}

namespace Unosquare.FFME.Common
{
    public class MediaOpenedEventArgs : EventArgs
    {
    }

    public class MediaFailedEventArgs : EventArgs
    {
    }
}
