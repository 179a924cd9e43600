/*
 * Lets the user pick a folder from four sources: a drive tree that loads lazily, a fixed set of
 * Windows special folders, a per-mode list of saved folders stored through the host's
 * LoadSetting/SaveSetting delegates, and a favorites list kept in an XML file under local
 * application data. Every source reports a choice through SelectedFolderChanged, while setting
 * SelectedFolder goes the other way and expands the tree down to that path. BrowseMode decides
 * which saved-folder list is shown and which special folder is preselected. Setting it loads that
 * list at once, so LoadSetting and SaveSetting should be assigned before BrowseMode.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.ComponentModel;


using System.Windows.Threading;
namespace EllaFen
{
	public partial class DirectorySelector : UserControl
	{
		/// <summary>
		/// Backing field; write it through BrowseMode so that the saved-folder section and the
		/// preselection are refreshed.
		/// </summary>
		BrowseMode _BrowseMode;
		public BrowseMode BrowseMode
		{
			get => _BrowseMode;
			set
			{
				_BrowseMode = value;
				OnBrowseModeChanged();
			}
		}
		/// <summary>
		/// Placeholder child that is never assigned, so it holds null. It is added to unexpanded
		/// tree nodes so they show an expander, and EnsureChildrenLoaded recognises it by reference
		/// and swaps it for real subfolders.
		/// </summary>
		object dummyNode;
		/// <summary>
		/// Host-supplied read of a setting, taking a key and a default and returning the stored
		/// string; saved folders are read through it as one '|'-joined string.
		/// </summary>
		public Func<string, string, string> LoadSetting { get; set; }
		/// <summary>
		/// Host-supplied write of a setting; it receives the '|'-joined saved-folder string under
		/// the mode's key.
		/// </summary>
		public Action<string, object> SaveSetting { get; set; }

		void OnBrowseModeChanged()
		{
			// Unknown hides the saved-folder section entirely. Any other mode shows it with the
			// mode's display name as header and reloads its list from settings.
			if (_BrowseMode != BrowseMode.Unknown)
			{
				SavedFoldersSection.Visibility = Visibility.Visible;
				SavedFoldersHeader.Text = _BrowseMode.GetDisplayName();
				LoadSavedFolders();
			}
			else
			{
				SavedFoldersSection.Visibility = Visibility.Collapsed;
			}
			// Runs for every mode, including Unknown; it returns quietly when the mode has no
			// default directory.
			AutoSelectSpecialFolder();
		}

		/// <summary>
		/// Host-side counterpart of SpecialFoldersToggle_Click: it sets the state directly instead
		/// of flipping it and uses the same two arrow geometries, the first for open and the second
		/// for closed.
		/// </summary>
		public void SetQuickAccessExpanded(bool expanded)
		{
			SpecialFolders.Visibility = expanded ? Visibility.Visible : Visibility.Collapsed;
			SpecialFoldersArrow.Data = expanded
				? Geometry.Parse("M0,0L32,0 16,21.1z")
				: Geometry.Parse("M0,0L21.100001,16 0,32z");
		}

		public void SetFolderTreeExpanded(bool expanded)
		{
			FolderTree.Visibility = expanded ? Visibility.Visible : Visibility.Collapsed;
			FolderTreeArrow.Data = expanded
				? Geometry.Parse("M0,0L32,0 16,21.1z")
				: Geometry.Parse("M0,0L21.100001,16 0,32z");
		}

		/// <summary>
		/// Selects the first special-folder entry whose path equals the mode's default directory,
		/// ignoring case, and scrolls it into view. Nothing happens if the list is not yet bound or
		/// no entry matches.
		/// </summary>
		void AutoSelectSpecialFolder()
		{
			string defaultDir = _BrowseMode.GetDefaultDirectory();
			if (string.IsNullOrEmpty(defaultDir)) return;
			if (!(SpecialFolders.DataContext is List<SpecialFolderWithDescription> folders)) return;

			for (int i = 0; i < folders.Count; i++)
			{
				if (string.Equals(folders[i].FullPath, defaultDir, StringComparison.OrdinalIgnoreCase))
				{
					SpecialFolders.SelectedIndex = i;
					SpecialFolders.ScrollIntoView(folders[i]);
					break;
				}
			}
		}

		#region Saved Folders

		/// <summary>
		/// Working copy of the current mode's saved folders in display order; it is bound directly
		/// as the list's ItemsSource.
		/// </summary>
		List<string> _savedFolders = new List<string>();

		/// <summary>
		/// Rebuilds _savedFolders from the setting string. For example, "C:\A||D:\B" gives two
		/// entries, because empty pieces are dropped.
		/// </summary>
		void LoadSavedFolders()
		{
			_savedFolders.Clear();
			string key = _BrowseMode.GetSettingKey();
			if (LoadSetting != null)
			{
				string raw = LoadSetting(key, "");
				if (!string.IsNullOrEmpty(raw))
				{
					_savedFolders.AddRange(raw.Split(new[] { '|' }).Where(s => !string.IsNullOrEmpty(s)));
				}
			}

			// Seed with defaults if empty
			if (_savedFolders.Count == 0)
			{
				// Seeds are only shown, not persisted; they are written out on the first add or
				// remove through PersistSavedFolders.
				string defaultDir = _BrowseMode.GetDefaultDirectory();
				if (!string.IsNullOrEmpty(defaultDir) && Directory.Exists(defaultDir))
					_savedFolders.Add(defaultDir);

				// For Media mode, also add Music folder as a seed
				if (_BrowseMode == BrowseMode.Media)
				{
					string music = Environment.GetFolderPath(Environment.SpecialFolder.MyMusic);
					// Skips Music when it is already the seeded default, so it isn't listed twice.
					if (!string.IsNullOrEmpty(music) && Directory.Exists(music) && !_savedFolders.Contains(music))
						_savedFolders.Add(music);
				}
			}

			RefreshSavedFoldersList();
			// Subscribers get a copy, so changing the list they receive does not alter
			// _savedFolders.
			SavedFoldersChanged?.Invoke(GetSavedFolders());
		}

		/// <summary>
		/// Writes the whole list back under the mode's key, so ["C:\A","D:\B"] becomes "C:\A|D:\B".
		/// With no SaveSetting, the change lasts only until the next reload.
		/// </summary>
		void PersistSavedFolders()
		{
			if (SaveSetting == null) return;
			string key = _BrowseMode.GetSettingKey();
			SaveSetting(key, string.Join("|", _savedFolders));
		}

		public delegate void SavedFoldersChangedHandler(List<string> folders);
		public event SavedFoldersChangedHandler SavedFoldersChanged;
		public List<string> GetSavedFolders() => new List<string>(_savedFolders);

		/// <summary>
		/// Opens the WinForms folder picker, starting at the current selection when that folder
		/// exists. A cancelled dialog, or a folder already saved (compared ignoring case), changes
		/// nothing. Otherwise the folder is appended, the list redrawn, persisted and announced, in
		/// that order.
		/// </summary>
		void AddSavedFolder_Click(object sender, RoutedEventArgs e)
		{
			var dlg = new System.Windows.Forms.FolderBrowserDialog();
			if (!string.IsNullOrEmpty(SelectedFolder) && Directory.Exists(SelectedFolder))
				dlg.SelectedPath = SelectedFolder;
			if (dlg.ShowDialog() != System.Windows.Forms.DialogResult.OK) return;
			string selected = dlg.SelectedPath;
			if (_savedFolders.Contains(selected, StringComparer.OrdinalIgnoreCase)) return;
			_savedFolders.Add(selected);
			RefreshSavedFoldersList();
			PersistSavedFolders();
			SavedFoldersChanged?.Invoke(GetSavedFolders());
		}

		void RemoveSavedFolderItem_Click(object sender, RoutedEventArgs e)
		{
			// The remove button carries its folder path in Tag; List.Remove drops only the first
			// entry equal to it by exact string comparison.
			string folder = (sender as Button)?.Tag as string;
			if (folder == null) return;
			_savedFolders.Remove(folder);
			RefreshSavedFoldersList();
			PersistSavedFolders();
			SavedFoldersChanged?.Invoke(GetSavedFolders());
		}

		/// <summary>
		/// Resetting ItemsSource to null first makes the list control re-read _savedFolders, which
		/// raises no change notifications of its own.
		/// </summary>
		void RefreshSavedFoldersList()
		{
			SavedFoldersList.ItemsSource = null;
			SavedFoldersList.ItemsSource = _savedFolders;
		}

		/// <summary>
		/// Gives a folder name that is wider than its Canvas a looping back-and-forth scroll. The
		/// text is measured with no constraint so that it reports its full width. The Canvas width
		/// is read later, at Loaded priority, after layout has given it a size.
		/// </summary>
		void FolderText_Loaded(object sender, RoutedEventArgs e)
		{
			TextBlock tb = sender as TextBlock;
			if (tb == null) return;

			// Measure the unconstrained text width
			tb.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
			double textWidth = tb.DesiredSize.Width;

			// The parent is a Canvas
			Canvas canvas = tb.Parent as Canvas;
			if (canvas == null) return;

			canvas.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Loaded, new Action(() =>
			{
				double containerWidth = canvas.ActualWidth;
				if (containerWidth <= 0) containerWidth = 120; // fallback estimate

				if (textWidth <= containerWidth)
				{
					// Text fits — no scrolling needed, just position at left
					Canvas.SetLeft(tb, 0);
					return;
				}

				// Text is too wide — scroll right to left
				double startX = containerWidth - textWidth; // start at visible right edge
				double endX = 0;

				// Worked example: text 200 wide in a 120-wide canvas gives startX -80, overflow 80
				// and scrollDuration max(2, 80/40) = 2 s.
				Canvas.SetLeft(tb, startX);

				// Calculate duration based on overflow distance (pixels per second scroll speed)
				double overflow = textWidth - containerWidth;
				double scrollSpeed = 40.0; // pixels per second
				double scrollDuration = Math.Max(2.0, overflow / scrollSpeed);

				// Pause at the start, scroll, pause at end, then reset
				TimeSpan pauseDuration = TimeSpan.FromSeconds(1.5);

				// With those numbers the keyframes sit at -80 for 0 s and 1.5 s, at 0 for 3.5 s
				// and 5 s, and back at -80 at 7 s, after which the cycle repeats forever.
				var animation = new System.Windows.Media.Animation.DoubleAnimationUsingKeyFrames
				{
					RepeatBehavior = System.Windows.Media.Animation.RepeatBehavior.Forever
				};

				TimeSpan t = TimeSpan.Zero;
				animation.KeyFrames.Add(new System.Windows.Media.Animation.LinearDoubleKeyFrame(startX, t));
				t += pauseDuration; // hold at start
				animation.KeyFrames.Add(new System.Windows.Media.Animation.LinearDoubleKeyFrame(startX, t));
				t += TimeSpan.FromSeconds(scrollDuration); // scroll right to left
				animation.KeyFrames.Add(new System.Windows.Media.Animation.LinearDoubleKeyFrame(endX, t));
				t += pauseDuration; // hold at end
				animation.KeyFrames.Add(new System.Windows.Media.Animation.LinearDoubleKeyFrame(endX, t));
				t += TimeSpan.FromSeconds(scrollDuration); // scroll back to start
				animation.KeyFrames.Add(new System.Windows.Media.Animation.LinearDoubleKeyFrame(startX, t));

				// While the animation runs, its value overrides the value set by SetLeft.
				tb.BeginAnimation(Canvas.LeftProperty, animation);
			}));
		}

		/// <summary>
		/// Flips the saved-folder content between visible and collapsed, then picks the arrow
		/// geometry from the new state so that arrow and content always agree.
		/// </summary>
		void SavedFoldersToggle_Click(object sender, RoutedEventArgs e)
		{
			SavedFoldersContent.Visibility = SavedFoldersContent.Visibility == Visibility.Visible
				? Visibility.Collapsed : Visibility.Visible;
			SavedFoldersArrow.Data = SavedFoldersContent.Visibility == Visibility.Visible
				? Geometry.Parse("M0,0L32,0 16,21.1z")
				: Geometry.Parse("M0,0L21.100001,16 0,32z");
		}

		/// <summary>
		/// Same flip-and-sync pattern as SavedFoldersToggle_Click, applied to the special-folder
		/// list.
		/// </summary>
		void SpecialFoldersToggle_Click(object sender, RoutedEventArgs e)
		{
			SpecialFolders.Visibility = SpecialFolders.Visibility == Visibility.Visible
				? Visibility.Collapsed : Visibility.Visible;
			SpecialFoldersArrow.Data = SpecialFolders.Visibility == Visibility.Visible
				? Geometry.Parse("M0,0L32,0 16,21.1z")
				: Geometry.Parse("M0,0L21.100001,16 0,32z");
		}

		/// <summary>
		/// Same flip-and-sync pattern, applied to the drive tree.
		/// </summary>
		void FolderTreeToggle_Click(object sender, RoutedEventArgs e)
		{
			FolderTree.Visibility = FolderTree.Visibility == Visibility.Visible
				? Visibility.Collapsed : Visibility.Visible;
			FolderTreeArrow.Data = FolderTree.Visibility == Visibility.Visible
				? Geometry.Parse("M0,0L32,0 16,21.1z")
				: Geometry.Parse("M0,0L21.100001,16 0,32z");
		}

		#endregion

		/// <summary>
		/// Builds one tree root per logical drive, each with the placeholder child and
		/// folder_Expanded attached, so no subfolders are read here. It then collects the chosen
		/// special folders and binds them before loading favorites.
		/// </summary>
		public DirectorySelector()
		{
			InitializeComponent();

			string[] logicalDrives = Directory.GetLogicalDrives();
			foreach (string drive in logicalDrives)
			{
				TreeViewItem item = new TreeViewItem();
				item.Header = drive;
				item.Tag = drive;
				item.FontWeight = FontWeights.Normal;
				item.Items.Add(dummyNode);
				item.Expanded += new RoutedEventHandler(folder_Expanded);
				FolderTree.Items.Add(item);
			}

			//get the special folders
			List<SpecialFolderWithDescription> folders = new List<SpecialFolderWithDescription>();
			// Enum.GetValues yields one entry per enum name, so a value with two names arrives
			// twice with the same ToString; the Description check keeps one entry per name.
			foreach (Environment.SpecialFolder folder in
			Enum.GetValues(typeof(Environment.SpecialFolder)))
			{
				// Matching on the lowercased name keeps eight specific folders; every other folder
				// is only written to the console.
				switch (folder.ToString().ToLower())
				{
					case "desktop":
					case "mymusic":
					case "desktopdirectory":
					case "networkshortcuts":
					case "mydocuments":
					case "mypictures":
					case "myvideos":
					case "favorites":
						if (!folders.Any(x => x.Description == folder.ToString()))
						{
							folders.Add(new SpecialFolderWithDescription()
							{
								Description = folder.ToString(),
								FullPath = Environment.GetFolderPath(folder)
							});
						}
						break;
				}
				Console.WriteLine(string.Format("{0}: {1}", folder,
				Environment.GetFolderPath(folder)));
			}
			// The list is stored as DataContext rather than ItemsSource, and
			// AutoSelectSpecialFolder reads it back from there.
			SpecialFolders.DataContext = folders;
			RefreshFavoritesList();
		}

		/// <summary>
		/// Backing field that Tree_OnPreviewMouseDown writes directly, so a click does not re-run
		/// tree navigation.
		/// </summary>
		string _SelectedFolder;

		public string SelectedFolder
		{
			get => _SelectedFolder;
			set
			{
				// Drops one trailing backslash except on a bare drive root: "C:\Temp\" becomes
				// "C:\Temp", while "C:\" (length 3) is kept.
				if (!string.IsNullOrEmpty(value) && value.EndsWith("\\") && value.Length > 3)
				{
					value = value.Substring(0, value.Length - 1);
				}
				// Plain string equality, so a value that differs only in case still counts as new
				// and navigates again.
				if (_SelectedFolder != value)
				{
					_SelectedFolder = value;
					SetSelectedDirectory(value);
				}
			}
		}

		/// <summary>
		/// Finds the first drive root whose Tag prefixes the path, ignoring case, loads that root's
		/// children and walks down to the folder. Missing or empty paths are ignored, and an
		/// exception is shown to the user in a message box.
		/// </summary>
		void SetSelectedDirectory(string strDir)
		{
			if (string.IsNullOrEmpty(strDir)) return;
			if (!Directory.Exists(strDir)) return;
			try
			{
				foreach (TreeViewItem itm in FolderTree.Items)
				{
					// itm.Tag holds the drive root
					var itmPath = itm.Tag.ToString();
					if (strDir.StartsWith(itmPath, StringComparison.OrdinalIgnoreCase))
					{
						// expand the matching drive letter folder until we find the target folder
						itm.IsExpanded = true;
						EnsureChildrenLoaded(itm);
						NavigateToFolder(strDir, itm);
						return;
					}
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
		}

		/// <summary>
		/// Loads children only while the single child is the placeholder, so repeated calls do
		/// nothing. The placeholder is cleared before reading, so if GetDirectories throws, the
		/// node stays empty and is not retried. Each child's header is the text after the last
		/// backslash.
		/// </summary>
		void EnsureChildrenLoaded(TreeViewItem item)
		{
			if (item.Items.Count == 1 && item.Items[0] == dummyNode)
			{
				item.Items.Clear();
				try
				{
					foreach (string s in Directory.GetDirectories(item.Tag.ToString()))
					{
						TreeViewItem subitem = new TreeViewItem();
						subitem.Header = s.Substring(s.LastIndexOf("\\") + 1);
						subitem.Tag = s;
						subitem.FontWeight = FontWeights.Normal;
						subitem.Items.Add(dummyNode);
						subitem.Expanded += new RoutedEventHandler(folder_Expanded);
						item.Items.Add(subitem);
					}
				}
				catch (Exception) { }
			}
		}

		/// <summary>
		/// Descends one level per call. An exact match is selected, expanded, scrolled into view
		/// and focused. Otherwise the child whose path plus a backslash prefixes the target is
		/// expanded, loaded and searched. If no child matches, nothing is selected.
		/// </summary>
		void NavigateToFolder(string targetDir, TreeViewItem parentItem)
		{
			foreach (TreeViewItem childItem in parentItem.Items)
			{
				if (childItem?.Tag == null) continue;
				string childPath = childItem.Tag.ToString();

				// Exact match
				if (string.Equals(childPath, targetDir, StringComparison.OrdinalIgnoreCase))
				{
					childItem.IsSelected = true;
					childItem.IsExpanded = true;
					childItem.BringIntoView();
					childItem.Focus();
					return;
				}

				// targetDir is under this child - expand and recurse
				string childPrefix = childPath.EndsWith("\\") ? childPath : childPath + "\\";
				if (targetDir.StartsWith(childPrefix, StringComparison.OrdinalIgnoreCase))
				{
					childItem.IsExpanded = true;
					EnsureChildrenLoaded(childItem);
					NavigateToFolder(targetDir, childItem);
					return;
				}
			}
		}


		/// <summary>
		/// Expanded bubbles up through parent items, so the handler walks from OriginalSource up
		/// the visual tree to the nearest TreeViewItem. It loads children only when that item is
		/// the sender itself.
		/// </summary>
		void folder_Expanded(object sender, RoutedEventArgs e)
		{
			Console.WriteLine("DirectorySelector:folder_Expanded:" + e.Source?.ToString());
			DependencyObject chk = e.OriginalSource as DependencyObject;
			while ((chk != null) && !(chk is TreeViewItem))
			{
				chk = VisualTreeHelper.GetParent(chk);
			}
			if (chk == null) return;

			TreeViewItem item = (TreeViewItem)sender;
			if (chk != item)
			{
				// folder_Expanded triggered due to one of the subitems in turn bubbling to the parent.
				// This results in the mouse click immediately collapsing the element
				return;
			}
			ExpandTreeItem(item);
		}

		void ExpandTreeItem(TreeViewItem item)
		{
			EnsureChildrenLoaded(item);
		}

		/// <summary>
		/// Handles only clicks on an item's own row; clicks inside a nested item are left to that
		/// item. Clicking a collapsed item expands and selects it and raises SelectedFolderChanged
		/// with its path. Clicking an expanded item only collapses it. Both cases mark the event
		/// handled.
		/// </summary>
		void Tree_OnPreviewMouseDown(object sender, MouseButtonEventArgs e)
		{
			// sender is the TreeViewItem style we defined
			TreeViewItem item = (TreeViewItem)sender;
			if (item == null) return;

			// Let expanders and other child controls handle their own clicks
			DependencyObject chk = e.OriginalSource as DependencyObject;
			while ((chk != null) && !(chk is TreeViewItem))
			{
				chk = VisualTreeHelper.GetParent(chk);
			}
			if (chk != item) return;

			if (item.IsExpanded)
			{
				// Collapse on second click
				item.IsExpanded = false;
				e.Handled = true;
				return;
			}

			// Expand and select on first click
			item.IsExpanded = true;
			item.IsSelected = true;
			string folder = item.Tag?.ToString() ?? "";
			_SelectedFolder = folder;
			SelectedFolderChanged?.Invoke(folder);
			e.Handled = true;
		}

		public delegate void SelectedFolderChangedHandler(string strFolderPath);
		public event SelectedFolderChangedHandler SelectedFolderChanged;

		/// <summary>
		/// Same as assigning SelectedFolder, so normalisation and tree navigation apply.
		/// </summary>
		internal void SetDirectory(string strSelectedFolder)
		{
			SelectedFolder = strSelectedFolder;
		}



		/// <summary>
		/// Raises SelectedFolderChanged with the entry's path but leaves _SelectedFolder and the
		/// tree untouched.
		/// </summary>
		void SpecialFolders_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			SpecialFolderWithDescription sfwd = (SpecialFolders.SelectedItem as SpecialFolderWithDescription);
			if (sfwd != null)
			{
				if (this.SelectedFolderChanged != null)
				{
					this.SelectedFolderChanged(sfwd.FullPath);
				}
				e.Handled = true;
			}
		}

		private void TreeViewItem_PreviewMouseDown(object sender, MouseButtonEventArgs e)
		{
		}

		/// <summary>
		/// Row model for the special-folder list, holding the enum name as Description and the
		/// resolved path.
		/// </summary>
		public class SpecialFolderWithDescription
		{
			public string Description { get; set; }
			public string FullPath { get; set; }
		}

		#region Favorite Folders

		/// <summary>
		/// Null until first needed. GetFavoriteFolders loads it once, and every later change edits
		/// this same list in place.
		/// </summary>
		List<string> _favoriteFolders;

		/// <summary>
		/// Fixed file under LocalApplicationData; SaveFavoriteFoldersXml creates its directory when
		/// missing.
		/// </summary>
		static string FavoritesXmlPath => Path.Combine(
			Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
			"Mitaren", "FavoriteFolders.xml");

		List<string> GetFavoriteFolders()
		{
			if (_favoriteFolders == null)
			{
				_favoriteFolders = LoadFavoriteFoldersXml();
			}
			return _favoriteFolders;
		}

		/// <summary>
		/// Reads the Path attribute of each Folder element under the root, skipping empty values. A
		/// missing file, or one that fails to load, gives an empty list.
		/// </summary>
		static List<string> LoadFavoriteFoldersXml()
		{
			var list = new List<string>();
			string path = FavoritesXmlPath;
			if (!File.Exists(path)) return list;
			try
			{
				var doc = System.Xml.Linq.XDocument.Load(path);
				foreach (var elem in doc.Root.Elements("Folder"))
				{
					string f = elem.Attribute("Path")?.Value;
					if (!string.IsNullOrEmpty(f))
						list.Add(f);
				}
			}
			catch { }
			return list;
		}

		/// <summary>
		/// Rewrites the whole file from the in-memory list. Any I/O error is swallowed, so the list
		/// in memory can differ from the file.
		/// </summary>
		void SaveFavoriteFoldersXml()
		{
			try
			{
				string path = FavoritesXmlPath;
				string dir = Path.GetDirectoryName(path);
				if (!Directory.Exists(dir)) Directory.CreateDirectory(dir);
				var folders = GetFavoriteFolders();
				var doc = new System.Xml.Linq.XDocument(
					new System.Xml.Linq.XElement("FavoriteFolders",
						folders.Select(f =>
							new System.Xml.Linq.XElement("Folder",
								new System.Xml.Linq.XAttribute("Path", f)))
					)
				);
				doc.Save(path);
			}
			catch { }
		}

		/// <summary>
		/// Binds a copy, so the list control shows a snapshot taken at each refresh.
		/// </summary>
		void RefreshFavoritesList()
		{
			FavoritesList.ItemsSource = null;
			FavoritesList.ItemsSource = new List<string>(GetFavoriteFolders());
		}

		public bool IsFavoriteFolder(string folder)
		{
			if (string.IsNullOrEmpty(folder)) return false;
			return GetFavoriteFolders().Any(
				f => string.Equals(f, folder, StringComparison.OrdinalIgnoreCase));
		}

		/// <summary>
		/// Removes the folder if present (ignoring case) or appends it, then saves and refreshes.
		/// It returns true when the folder was added and does not raise FavoritesChanged.
		/// </summary>
		public bool ToggleFavorite(string folder)
		{
			if (string.IsNullOrEmpty(folder)) return false;
			var folders = GetFavoriteFolders();
			int idx = folders.FindIndex(
				f => string.Equals(f, folder, StringComparison.OrdinalIgnoreCase));
			bool added;
			if (idx >= 0)
			{
				folders.RemoveAt(idx);
				added = false;
			}
			else
			{
				folders.Add(folder);
				added = true;
			}
			SaveFavoriteFoldersXml();
			RefreshFavoritesList();
			return added;
		}

		void FavoritesToggle_Click(object sender, RoutedEventArgs e)
		{
			// visible holds the new state and is true when the list was hidden.
			bool visible = FavoritesList.Visibility != Visibility.Visible;
			FavoritesList.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
			FavoritesArrow.Data = visible
				? Geometry.Parse("M0,0L32,0 16,21.1z")
				: Geometry.Parse("M0,0L21.100001,16 0,32z");
		}

		public void SetFavoritesExpanded(bool expanded)
		{
			FavoritesList.Visibility = expanded ? Visibility.Visible : Visibility.Collapsed;
			FavoritesArrow.Data = expanded
				? Geometry.Parse("M0,0L32,0 16,21.1z")
				: Geometry.Parse("M0,0L21.100001,16 0,32z");
		}

		/// <summary>
		/// Only existing folders are reported; selecting a favorite whose folder is gone raises
		/// nothing.
		/// </summary>
		void FavoritesList_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			string folder = FavoritesList.SelectedItem as string;
			if (!string.IsNullOrEmpty(folder) && Directory.Exists(folder))
			{
				SelectedFolderChanged?.Invoke(folder);
				e.Handled = true;
			}
		}

		/// <summary>
		/// Removes every match of the button's Tag path, ignoring case, then saves, refreshes and
		/// raises FavoritesChanged.
		/// </summary>
		void RemoveFavoriteItem_Click(object sender, RoutedEventArgs e)
		{
			var btn = sender as Button;
			string folder = btn?.Tag as string;
			if (string.IsNullOrEmpty(folder)) return;
			GetFavoriteFolders().RemoveAll(
				f => string.Equals(f, folder, StringComparison.OrdinalIgnoreCase));
			SaveFavoriteFoldersXml();
			RefreshFavoritesList();
			FavoritesChanged?.Invoke();
		}

		public delegate void FavoritesChangedHandler();
		public event FavoritesChangedHandler FavoritesChanged;

		#endregion

	}
}
