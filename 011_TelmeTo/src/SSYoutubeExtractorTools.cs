using System;
using System.IO;

namespace TelmeTo
{
    public static class SSYoutubeExtractorTools
    {
        /// <summary>
        /// Clears the read-only, hidden and system marks a media player or the shell may put on a
        /// downloaded video, so the file can be moved aside or written again.
        /// </summary>
        public static void DeleteWMPTags(string strFilePath)
        {
            try
            {
                if (!File.Exists(strFilePath)) return;
                FileAttributes attributes = File.GetAttributes(strFilePath);
                File.SetAttributes(strFilePath, attributes & ~(FileAttributes.ReadOnly | FileAttributes.Hidden | FileAttributes.System));
            }
            catch (Exception)
            {
            }
        }
    }
}
