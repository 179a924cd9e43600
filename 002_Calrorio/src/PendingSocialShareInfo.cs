/*
 * Holds a subject, items to share, share option names and a package id as public fields, with no
 * behaviour.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace Calrorio
{
    public class PendingSocialShareInfo
    {
        public string Subject;
        /// <summary>
        /// Starts null, since nothing here creates the list.
        /// </summary>
        public System.Collections.Generic.List<EllaFen.BrowserSearchPage.SearchItem> ShareItems;
        public System.Collections.Generic.List<string> ShareOptionNames;
        public string PackageId;
    }
}
