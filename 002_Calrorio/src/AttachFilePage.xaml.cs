/*
 * Hosts a directory-and-file selector and sends the files it picks either to a compose page or, in
 * playlist mode, into a new multimedia package. Only the constructors that take a BrowseMode
 * connect the selector: they route its settings through App's user-setting store, set its mode and
 * subscribe one handler. With a page, picked files go to FilesSelected; in standalone playlist
 * mode they go to PlaylistBuildRequested instead. The remaining handlers respond to list and
 * button events: they attach single files, open the native folder picker, and remember the last
 * folder per mode under setting keys.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using EllaFen;

namespace Calrorio
{
	/// <summary>
	/// AttachFilePage — displays DirectoryAndFileSelector in Internal mode
	/// and wires selected files back to the active ComposePackagePage.
	/// </summary>
	public partial class AttachFilePage : System.Windows.Controls.Page
	{
		#region Declarations

		private string _InitialDirectory;
		/// <summary>
		/// The setter also pushes the path into the selector's FilePath, so assigning this moves
		/// the selector; the getter only returns the stored copy.
		/// </summary>
		public string InitialDirectory
		{
			get { return _InitialDirectory; }
			set
			{
				_InitialDirectory = value;
				DirectoryAndFileSelector.FilePath = value;
			}
		}

		/// <summary>
		/// Left null by the standalone constructor, so each handler that attaches files checks it
		/// first.
		/// </summary>
		private ComposePackagePage PackagePage;
		/// <summary>
		/// Not assigned by the page-only constructor, so it keeps the enum's default value there.
		/// </summary>
		private BrowseMode _browseMode;

		#endregion

		#region Constructors
		public AttachFilePage(ComposePackagePage Page)
		{
			InitializeComponent();
			this.PackagePage = Page;
		}

		/// <summary>
		/// Steps run in this order: settings delegates, then WireSettingsDelegates, then the mode,
		/// then the FilesSelected subscription.
		/// </summary>
		public AttachFilePage(ComposePackagePage Page, BrowseMode mode)
		{
			InitializeComponent();
			this.PackagePage = Page;
			_browseMode = mode;
			DirectoryAndFileSelector.LoadSetting = (key, defaultVal) => App.GetUserSetting(key, defaultVal);
			DirectoryAndFileSelector.SaveSetting = (key, val) => { App.SaveUserSetting(key, val); };
			DirectoryAndFileSelector.WireSettingsDelegates();
			DirectoryAndFileSelector.BrowseMode = mode;
			DirectoryAndFileSelector.FilesSelected += DirectoryAndFileSelector_FilesSelected;
		}

		/// <summary>Standalone open-file mode without a package.</summary>
		public AttachFilePage(BrowseMode mode, bool playlistMode)
		{
			InitializeComponent();
			this.PackagePage = null;
			_browseMode = mode;
			DirectoryAndFileSelector.LoadSetting = (key, defaultVal) => App.GetUserSetting(key, defaultVal);
			DirectoryAndFileSelector.SaveSetting = (key, val) => { App.SaveUserSetting(key, val); };
			DirectoryAndFileSelector.WireSettingsDelegates();
			DirectoryAndFileSelector.BrowseMode = mode;
			if (playlistMode)
			{
				DirectoryAndFileSelector.IsPlaylistMode = true;
				DirectoryAndFileSelector.PlaylistBuildRequested += DirectoryAndFileSelector_PlaylistBuildRequested;
			}
		}
		#endregion

		#region ComposePackagePage link
		/// <summary>
		/// Attaches files one by one in list order, using full paths; an empty list attaches
		/// nothing.
		/// </summary>
		private void DirectoryAndFileSelector_FilesSelected(List<FileInfo> selectedFiles)
		{
			if (PackagePage == null)
			{
				App.LogEvent("AttachFilePage.FilesSelected: PackagePage is null — cannot attach files");
				return;
			}
			foreach (System.IO.FileInfo fi in selectedFiles)
			{
				PackagePage.AttachFile(fi.FullName);
			}
		}

		private void DirectoryAndFileSelector_PlaylistBuildRequested(List<FileInfo> selectedFiles)
		{
			// Create a new Multimedia package, attach all selected files, then open its inline list
			var page = App.MainAppWindow.NewPackage(lstAttachmentOptions: "Multimedia");
			if (page == null) return;

			foreach (FileInfo fi in selectedFiles)
				page.AttachFile(fi.FullName, bOpenEditor: false);

			page.ShowItemsList();
		}

		#endregion

		#region Listbox/Buttons
		/// <summary>
		/// Only Internal mode attaches on a single list click; any other mode ignores the click.
		/// </summary>
		private void DirectoryAndFileSelector_FileListBoxSelected(FileInfo SelectedFileInfo)
		{
			if (_browseMode != BrowseMode.Internal) return;
			if (PackagePage != null)
				PackagePage.AttachFile(SelectedFileInfo.FullName);
		}

		/// <summary>
		/// A Tag of "launchfolder" opens the native picker, seeded from "LastAttachmentsPath" or
		/// the Personal folder when unset, and saves the folder the picker returns back under the
		/// same key; any other button shows the page's item list.
		/// </summary>
		private void DirectoryAndFileSelector_ButtonClicked(object sender, RoutedEventArgs e)
		{
			Button button = e.OriginalSource as Button;
			if (button.Tag != null && button.Tag.ToString() == "launchfolder")
			{
				// "Browse for folder…" — opens the native picker and
				// attaches the selected files.
				if (PackagePage == null) return;
				string fallback = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
				string suggested = App.GetUserSetting("LastAttachmentsPath", fallback);
				string lastsubfolder = PackagePage.OpenFileDialogAndAttachSelections(suggested);
				App.SaveUserSetting("LastAttachmentsPath", lastsubfolder);
			}
			else
			{
				if (PackagePage != null)
					PackagePage.ShowItemsList();
			}
		}
		#endregion

		private void DirectoryAndFileSelector_DirectoryListBoxSelected(DirectoryInfo SelectedSubdirInfo)
		{
			// Persist the last-browsed folder into the per-mode key — landing
			// here means the user navigated into a different directory inside
			// the selector, which is a deliberate intent and worth remembering.
			var key = _browseMode == BrowseMode.Photos    ? "LastPhotosPath"    :
			          _browseMode == BrowseMode.Documents ? "LastDocumentsPath" :
			          "LastAttachmentsPath";
			App.SaveUserSetting(key, SelectedSubdirInfo.FullName);
		}
	}
}
