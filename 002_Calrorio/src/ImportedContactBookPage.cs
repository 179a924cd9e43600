/*
 * Shows the contacts of one imported address book, picked by the service named in the page's
 * navigation URI. On load it opens that service's XML file under the contacts storage root, fills
 * the list, and shows either the import panel or the list panel. Typing in the filter box restarts
 * a one-second timer, and the list is filtered only when it fires. Clicking a contact stamps its
 * last-contact time and passes it to a compose page in the main window or in the page's own
 * window. Status strings from the import component are run on the UI thread.
 */
using System;
using System.Reflection;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Threading;

using Calrorio;

namespace Calrorio
    {
    /// <summary>
    /// Interaction logic for ImportedContactBookPage.xaml
    /// </summary>
[Obfuscation( ApplyToMembers = true)]
  public partial class ImportedContactBookPage : Page
    {
    DispatcherTimer FilterChangedTimer;
    private string m_strService;
    private AddressBook Book;
    public ImportedContactBookPage()
      {
      InitializeComponent();
      }
    //--------------------------ContactButton_Click-----------------------------
    private void ContactButton_Click( object sender, RoutedEventArgs e)
      {
      // The button's DataContext is the Contact bound to its list row.
      Contact Contact = ( sender as Button ).DataContext as Contact;

      Contact.LastContact = DateTime.Now;

      Window OpenPackageWindow = Window.GetWindow( this);

      // In the main window a new "Multimedia" package is started with this contact; in any other
      // window the contact is added as an email recipient to the package already open there.
      if ( OpenPackageWindow == App.MainAppWindow )
        {
        ComposePackagePage ComposePage = App.MainAppWindow.NewPackage("Multimedia", null, Contact,null,null,null,null);
        Contact.ReverseLastSelection();
        ComposePage.OpenShareOptionsFrame();
        }
      else
        {
          ComposePackagePage ComposePage = App.MainAppWindow.OpenExistingPackageFromWindow(OpenPackageWindow);
          ComposePage.AddEmailRecipient(Contact,false);
          Contact.ReverseLastSelection();
          ComposePage.OpenShareOptionsFrame();
        }

      e.Handled = true;
      }

    private void ImportButton_Click(object sender, RoutedEventArgs e)
      {
      }

    private void cloudsponge_StatusEvent(String strStatus)
      {
      // The status callback can arrive off the UI thread, so the action touching controls and the
      // main window runs through Dispatcher.Invoke.
      Action action = () =>
        {
        if ( strStatus == "CloseConsent")
          {
          if ( App.MainAppWindow.OnlineViewerWindow != null )
            {
            App.MainAppWindow.OnlineViewerWindow.SlideUpAndClose(true);
            }
          App.MainAppWindow.OnlineViewerWindow = null;
          }
        else
        if ( strStatus == "SaveBook" )
          {
          Book.Save();
          }
        else
          {
          txtStatus.Text = strStatus;
          }

        };
      Dispatcher.Invoke( DispatcherPriority.Normal, action);
      }

    private void Image_MouseDown(object sender, MouseButtonEventArgs e)
      {

      }

    private void ContactsList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
      {
     }

    /// <summary>
    /// Stops and drops any pending filter timer and sets the box back to white, which marks that no
    /// filter is waiting.
    /// </summary>
    private void ResetFilterTimer( bool bClearTextBox = false)
      {
      if ( bClearTextBox )
        {
        txtFilter.Text = "";
        }

      if ( FilterChangedTimer != null )
        {
        FilterChangedTimer.Stop();
        FilterChangedTimer = null;
        }
      txtFilter.Background = Brushes.White;
      }
    //---------------------------txtFilter_TextChanged----------------------------------
    private void txtFilter_TextChanged( object sender, TextChangedEventArgs e)
      {
      // Each keystroke discards the previous timer, so filtering runs only after one second
      // without typing; yellow marks a pending filter.
      ResetFilterTimer();

      txtFilter.Background = Brushes.LightGoldenrodYellow;
      // start timer here
      FilterChangedTimer = new System.Windows.Threading.DispatcherTimer();
      FilterChangedTimer.Tick += new EventHandler( SearchTextChangedTimer_Tick);
      FilterChangedTimer.Interval = new TimeSpan( 0, 0, 1);
      FilterChangedTimer.Start();
      }

    private void SearchTextChangedTimer_Tick(object sender, EventArgs e)
      {
      // Resetting on the first tick makes the timer fire once.
      ResetFilterTimer();

      // Book.GetContacts takes the filter text here, while Page_Loaded passes null to get the
      // whole list.
      ContactsList.DataContext = Book.GetContacts( txtFilter.Text);
      }

    private void Page_Loaded(object sender, RoutedEventArgs e)
      {
      // Loaded can fire again when the page is shown again, so the book is built only once, but
      // the status text is set every time.
      if ( Book == null)
        {
        string strUri = NavigationService.CurrentSource.ToString();
        m_strService = GetServiceFromUri( strUri);
        txtService.Text = m_strService;

        string strPath = App.GetRootContactsStoragePath() + @"\" + m_strService + ".xml";
        Book = new AddressBook( strPath);
        // The handler is attached before LoadContactsFile, so it is in place during the load.
        Book.ContactAddedOrUpdated += Book_ContactAddedOrUpdated;
        Book.LoadContactsFile();
        ContactsList.DataContext = Book.GetContacts( null);
        txtLastImport.Text = Book.LastTimeModified.ToString();
        if ( Book.HasBeenImported)
          {
          ImportPanel.Visibility = Visibility.Hidden;
          ListPanel.Visibility = Visibility.Visible;
          }
        else
          {
          ImportPanel.Visibility = Visibility.Visible;
          ListPanel.Visibility = Visibility.Hidden;
          }
        }

      txtStatus.Text = "changes here will not affect your " + m_strService + " data";
      }

    private void Book_ContactAddedOrUpdated(Contact contact,bool bNew)
      {

      }

    /// <summary>
    /// Returns everything after the first "?service=", for example "x.xaml?service=abc" gives index
    /// 6 and Substring(15) returns "abc". A missing match, or a match at position 0, gives
    /// "Unknown".
    /// </summary>
    private string GetServiceFromUri( string strUri)
      {
      string Search = "?service=";
      int Index = strUri.IndexOf( Search);

      if ( Index < 1)
        {
        return "Unknown";
        }

      return strUri.Substring( Index + Search.Length);
      }

    private void ClearFilterButton_Click(object sender, RoutedEventArgs e)
      {
      // Clearing the text raises TextChanged, so the full list comes back after the one-second
      // delay.
      txtFilter.Text = "";
      }
    }

  }
