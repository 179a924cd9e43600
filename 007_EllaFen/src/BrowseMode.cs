using System;

namespace EllaFen
{
	/// <summary>
	/// What a directory selector browses for; picks the folder it starts in and the setting its
	/// saved folders are kept under.
	/// </summary>
	public enum BrowseMode
	{
		Unknown,
		Internal,
		Photos,
		Documents,
		Media,
		AllFiles
	}

	public static class BrowseModeExtensions
	{
		public static string GetDefaultDirectory(this BrowseMode mode)
		{
			switch (mode)
			{
				case BrowseMode.Photos: return Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
				case BrowseMode.Documents: return Environment.GetFolderPath(Environment.SpecialFolder.Personal);
				case BrowseMode.Media: return Environment.GetFolderPath(Environment.SpecialFolder.MyVideos);
				case BrowseMode.AllFiles: return Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
				default: return null;
			}
		}

		public static string GetSettingKey(this BrowseMode mode)
		{
			return "SavedFolders_" + mode;
		}

		public static string GetDisplayName(this BrowseMode mode)
		{
			switch (mode)
			{
				case BrowseMode.Photos: return "Photo Folders";
				case BrowseMode.Documents: return "Document Folders";
				case BrowseMode.Media: return "Media Folders";
				case BrowseMode.AllFiles: return "Folders";
				case BrowseMode.Internal: return "Attachment Folders";
				default: return "";
			}
		}
	}
}
