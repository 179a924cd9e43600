/*
 * Lets the user browse folders in a tree that is filled only as nodes expand, load the photos of
 * the chosen folder into the shared PhotoCollection, pick photos in a grid or a single-photo view,
 * and attach the picked ones to the owning compose page. On load the last used path, or My
 * Pictures, fills the path box, the drive tree is built and expanded toward that path, and a
 * one-second timer slides the folder panel open. Closing the panel starts a second one-second
 * timer that hands the path to Photos, whose UpdateComplete event refreshes the status label. Done
 * attaches every selected photo and closes the frame.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Threading; 
using Calrorio.Controls; 

namespace Calrorio
{
    /// <summary>
    /// Interaction logic for AttachPhotosPage.xaml
    /// </summary>
    public partial class AttachPhotosPage : Page
    {
        /// <summary>
        /// Taken from the "Photos" ObjectDataProvider resource, so code and XAML bindings work on
        /// the same collection object.
        /// </summary>
        public PhotoCollection Photos;

        private ComposePackagePage PackagePage;
        /// <summary>
        /// A single null child marks a tree item whose subfolders have not been read yet;
        /// folder_Expanded swaps it for real children on first expansion.
        /// </summary>
        object dummyNode = null;
        /// <summary>
        /// Tree item for the current path, set when expansion reaches that exact folder or when the
        /// user selects one; DAGrow_Completed selects and scrolls to it.
        /// </summary>
        TreeViewItem selectedtreeitem;
        private bool m_bDropDown;
        private DispatcherTimer DropDownTimer;
        /// <summary>
        /// Open height of the folder panel; stays 0 until the first drop-down timer tick sets it to
        /// 400.
        /// </summary>
        private double DropDownHeight;
        private DispatcherTimer LoadTimer;
        public AttachPhotosPage(ComposePackagePage Page)
        {
            PackagePage = Page;
            InitializeComponent();
            // Must follow InitializeComponent, which creates the page resources this lookup reads.
            Photos = (PhotoCollection)((ObjectDataProvider)Resources["Photos"]).Data;
            Photos.UpdateComplete += new PhotoCollection.UpdateCompleteEventHandler(Photos_UpdateComplete);
        }

        public string SelectedImagePath { get; set; }

        /// <summary>
        /// Adds one root per logical drive, each holding the placeholder child so it can expand.
        /// </summary>
        private void InitializeFolderBrowserTree()
        {
            //Logical Drives
            string[] arrDrives = Directory.GetLogicalDrives();
            foreach (string sDrive in arrDrives)
            {
                TreeViewItem item = new TreeViewItem();
                item.Header = sDrive;
                item.Tag = sDrive;
                item.FontWeight = FontWeights.Normal;
                item.Items.Add(dummyNode);
                item.Expanded += new RoutedEventHandler(folder_Expanded);
                item.MouseDoubleClick += new MouseButtonEventHandler(item_MouseDoubleClick);

                FolderView.Items.Add(item);
                //if sDrive is where the Photos are located, expand it
                if (txtPhotosPath.Text.Contains(sDrive))
                    item.IsExpanded = true;                
            }
        }

        /// <summary>
        /// Acts like the change-directory button: toggles the panel, and if that closes it, starts
        /// loading the folder.
        /// </summary>
        private void item_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            btnChangeDirectory_Click(null, null);
        }

        void folder_Expanded(object sender, RoutedEventArgs e)
        {
            TreeViewItem item = (TreeViewItem)sender;

            // Only an item still holding just the placeholder is filled, so each folder is read
            // once.
            if (item.Items.Count == 1 && item.Items[0] == dummyNode)
            {
                item.Items.Clear();
                try
                {
                    // GetDirectories can throw for unreadable folders or drives that are not
                    // ready; the empty catch leaves the item with whatever children were added
                    // before the failure.
                    foreach (string sDir in Directory.GetDirectories(item.Tag.ToString()))
                    {
                        TreeViewItem subitem = new TreeViewItem();
                        // Header is the text after the last backslash, e.g. "C:\Users\Me" shows as
                        // "Me".
                        subitem.Header = sDir.Substring(sDir.LastIndexOf("\\") + 1);
                        subitem.Tag = sDir;
                        subitem.FontWeight = FontWeights.Normal;
                        subitem.Items.Add(dummyNode);
                        subitem.Expanded += new RoutedEventHandler(folder_Expanded);
                        // Setting IsExpanded raises Expanded again, recursing one level further
                        // along the saved path.
                        if (txtPhotosPath.Text.Contains(sDir))
                            subitem.IsExpanded = true;
                        if (txtPhotosPath.Text == sDir)
                        {
                            selectedtreeitem = subitem;
                        }
                        item.Items.Add(subitem);
                    }
                }
                catch (Exception) { }
            }
        }

        /// <summary>
        /// Rebuilds the full path by walking from the selected item up through its parents and
        /// prepending each header. Selecting "Me" under "Users" under drive "C:\" gives "Me", then
        /// "Users\Me", then "C:\Users\Me". The drive header already ends in a backslash, so no
        /// separator is added after it.
        /// </summary>
        private void foldersItem_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            TreeViewItem item = (TreeViewItem)((TreeView)sender).SelectedItem;
            if (item == null)
                return;
            SelectedImagePath = "";            
            string strPath = "";
            string strSeparator = "";
            do
            {
                //Get part of path
                strPath = item.Header.ToString();
                if (strPath.Contains("\\")) strSeparator = ""; //strPath ends with a \ so no need for it in preceeding node
                SelectedImagePath = strPath + strSeparator + SelectedImagePath;
                // The loop stops at the root item, whose parent is the TreeView itself.
                if (item.Parent.GetType().Equals(typeof(TreeView)))
                    break;
                item = (TreeViewItem)item.Parent;
                strSeparator = "\\";  
            } 
            while (true);
            selectedtreeitem = FolderView.SelectedItem as TreeViewItem;
            // Only the path box changes here; photos load when the panel closes.
            txtPhotosPath.Text = SelectedImagePath; 
        }

        void Photos_UpdateComplete()
        {
            UpdateStatus();
        }

        private void UpdateStatus()
        {
            // E.g. 12 photos with 3 picked reads "12 photos loaded...(3 selected)".
            lblStatus.Content = Photos.Count.ToString() + " photos loaded...";
            if (Photos.SelectedCount > 0)
                lblStatus.Content += "(" + Photos.SelectedCount.ToString() + " selected)";
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            PackagePage.CloseAttachmentFrame(false);
        }

        private void btnDone_Click(object sender, RoutedEventArgs e)
        {
            // Every attached photo shares one subject naming the loaded folder; with nothing
            // selected the frame just closes.
            string strSubject = "[Photos] " + Photos.DirectoryName;
            foreach (Calrorio.Controls.Photo photo in Photos)
            {
                if (photo.Selected)
                {
                    PackagePage.AttachFile(photo.Source, strSubject, true, null, null, null);
                }
            }
            PackagePage.CloseAttachmentFrame(false);
        }

        private void OnPhotoClick(object sender, RoutedEventArgs e)
        {
        }

        private void editPhoto(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Each call flips the panel state; the closing half of the toggle loads the folder in the
        /// path box.
        /// </summary>
        private void btnChangeDirectory_Click(object sender, RoutedEventArgs e)
        {
            m_bDropDown = !m_bDropDown;
            DropDownFolderList(m_bDropDown);
            if (!m_bDropDown)
                StartLoadTimer();
        }

        /// <summary>
        /// Animates the folder panel and the photo panel in opposite directions over 200 ms, so one
        /// grows by DropDownHeight as the other shrinks by the same amount; the animated heights
        /// stay at their end values afterwards.
        /// </summary>
        private void DropDownFolderList(bool bDropDown)
        {
            m_bDropDown = bDropDown;
            Duration duration = new Duration(TimeSpan.FromMilliseconds(200));
            DoubleAnimation da, da2;
            if (bDropDown)
            {
                da = new DoubleAnimation(0, DropDownHeight, duration);
                da2 = new DoubleAnimation(DropDownHeight, 0, duration);
                da.Completed += new EventHandler(DAGrow_Completed);
                FolderViewPanel.BeginAnimation(Grid.HeightProperty, da);
                PicturePanel.BeginAnimation(DockPanel.HeightProperty, da2);
            }
            else
            {
                da2 = new DoubleAnimation(DropDownHeight, 0, duration);
                da = new DoubleAnimation(0, DropDownHeight, duration);
                da2.Completed += new EventHandler(DAShrink_Completed);
                FolderViewPanel.BeginAnimation(Grid.HeightProperty, da2);
                PicturePanel.BeginAnimation(DockPanel.HeightProperty, da);
            }
        }

        void DAShrink_Completed(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Once the panel is open, highlights and scrolls to the tree item for the current path and
        /// gives the tree focus.
        /// </summary>
        void DAGrow_Completed(object sender, EventArgs e)
        {
            if (selectedtreeitem != null)
            {
                selectedtreeitem.IsSelected = true;
                selectedtreeitem.BringIntoView();
                FolderView.Focus();
            }

        } 



        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            //Default to My Pictures
            string strDefaultPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyPictures);  
            // Read back under the same key that StartLoadTimer saves, so the page reopens on the
            // last loaded folder.
            txtPhotosPath.Text = App.GetUserSetting("LastPhotosPath", strDefaultPath);
            InitializeFolderBrowserTree(); 

            PhotoListGrid.Visibility = Visibility.Visible;
            PhotoViewGrid.Visibility = Visibility.Collapsed; 
            // The panel opens one second after load rather than immediately.
            StartDropDownTimer();
        }

        private void StartDropDownTimer()
        {
            // One-shot timer: its Tick handler stops it before dropping the panel.
            DropDownTimer = new DispatcherTimer();
            DropDownTimer.Tick += new EventHandler(DropDownTimer_Tick);
            DropDownTimer.Interval = new TimeSpan(0, 0, 1);
            DropDownTimer.Start();
        }

        private void DropDownTimer_Tick(object sender, EventArgs e)
        {
            if (DropDownTimer != null)
                if (DropDownTimer.IsEnabled)
                {
                    DropDownTimer.Stop();
                }
            // Fixes the open height before the first drop-down; until then both animations would
            // run between 0 and 0.
            DropDownHeight = 400;
            DropDownFolderList(true);
        }

        /// <summary>
        /// Clears the list if the path changed, saves the path as the last folder, and defers the actual load by one
        /// second.
        /// </summary>
        private void StartLoadTimer()
        {
            // Stops a pending load so quick toggles never leave two timers that both load.
            if (LoadTimer != null)
                if (LoadTimer.IsEnabled)
                {
                    LoadTimer.Stop();
                }
            // Reopening the same folder keeps the current photos and their selection.
            if (Photos.Path != txtPhotosPath.Text)
                Photos.Clear();
            App.SaveUserSetting("LastPhotosPath", txtPhotosPath.Text);
            DirectoryInfo PictureDir = new DirectoryInfo(txtPhotosPath.Text);
            try
            {
                // GetFiles throws for a missing or unreadable folder; the catch then shows the
                // error and no load timer starts, though the path has already been saved. The
                // count covers all files, not only images.
                lblStatus.Content = "Loading " + PictureDir.Name + "... (" + PictureDir.GetFiles().Count().ToString() + " files)";
                LoadTimer = new DispatcherTimer();
                LoadTimer.Tick += new EventHandler(LoadTimer_Tick);
                LoadTimer.Interval = new TimeSpan(0, 0, 1);
                LoadTimer.Start();
            }
            catch (Exception ex)
            {
                lblStatus.Content = ex.Message;
            }              
        }


        private void LoadTimer_Tick(object sender, EventArgs e)
        {
            // One-shot: assigning a new Path is what starts the reload; for an unchanged path only
            // the status text is restored.
            LoadTimer.Stop();
             if (Photos.Path != txtPhotosPath.Text)
                Photos.Path = txtPhotosPath.Text;
             else
                UpdateStatus();
        }

        private void ToggleButton_Checked(object sender, RoutedEventArgs e)
        {
            ToggleButton TB = sender as ToggleButton;
            (TB.DataContext as Calrorio.Controls.Photo).Selected = TB.IsChecked.GetValueOrDefault();
            UpdateStatus();
        }

        private void ToggleButton_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            ToggleButton TB = sender as ToggleButton;
            Photos.SelectedPhoto = TB.DataContext as Calrorio.Controls.Photo;
            // The photo source string is used directly as the image URI.
            PhotoViewImageHolder.Source = new BitmapImage(new Uri(Photos.SelectedPhoto.Source));
            PhotoListGrid.Visibility = Visibility.Collapsed;
            PhotoViewGrid.Visibility = Visibility.Visible;
            UpdatePictureViewerControls();
        }

        private void btnView_Click(object sender, RoutedEventArgs e)
        {
            Button B = sender as Button;
            Photos.SelectedPhoto = B.DataContext as Calrorio.Controls.Photo;
            PhotoViewImageHolder.Source = new BitmapImage(new Uri(Photos.SelectedPhoto.Source));
            PhotoListGrid.Visibility = Visibility.Collapsed;
            PhotoViewGrid.Visibility = Visibility.Visible;
            UpdatePictureViewerControls();
        }

        private void btnBackToList_Click(object sender, RoutedEventArgs e)
        {
            PhotoListGrid.Visibility = Visibility.Visible;
            PhotoViewGrid.Visibility = Visibility.Collapsed;
            UpdateStatus();
        }

        private void btnSelect_Click(object sender, RoutedEventArgs e)
        {
            // Flips the selection of the photo shown in the single view.
            Photos.SelectedPhoto.Selected = !Photos.SelectedPhoto.Selected;
            UpdatePictureViewerControls();
        }

        private void UpdatePictureViewerControls()
        {
            try
            {
                btnSelect.Content = Photos.SelectedPhoto.Selected ? "Deselect" : "Select";
                // A selected photo gets a 1-pixel border. Any error, such as no photo being shown,
                // is reported in a message box.
                PhotoBorder.BorderThickness = new Thickness(Photos.SelectedPhoto.Selected ? 1 : 0);
                PhotoViewGrid.DataContext = Photos.SelectedPhoto;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        } 

        private void btnNextPicture_Click(object sender, RoutedEventArgs e)
        {
            // The collection decides which photo is next; the view then shows it and refreshes its
            // controls.
            PhotoViewImageHolder.Source = new BitmapImage(new Uri(Photos.NextPhoto.Source));
            UpdatePictureViewerControls();
        }

        private void btnPreviousPicture_Click(object sender, RoutedEventArgs e)
        {
            PhotoViewImageHolder.Source = new BitmapImage(new Uri(Photos.PreviousPhoto.Source));
            UpdatePictureViewerControls();
        }

        private void btnSelectAll_Click(object sender, RoutedEventArgs e)
        {
            // Marks every photo in the collection as selected.
            foreach (Calrorio.Controls.Photo P in Photos)
            {
                P.Selected = true;
            }
        }
    }
}
