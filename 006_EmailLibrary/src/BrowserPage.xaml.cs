/*
 * Shows the given address in an embedded WebView2 browser; cancelling asks the master page to
 * refresh the account list.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Web.WebView2.Core;

namespace EmailLibrary
{
    public partial class BrowserPage : Page
    {
        public BrowserPage(string url)
        {
            InitializeComponent();

            // Throws if url is null or not an absolute address.
            webView.Source = new Uri(url);
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            EmailMasterPage.RunCommand("refreshaccounts", null);
        }
    }
}
