using System;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Runtime.Serialization;
using System.Collections.Generic;
using System.Web.UI.WebControls;


namespace TelmeTo
{
		[DataContract (Name = "SSPackageListItemFlags", Namespace = "http://www.packagesync.example")]
		public class SSPackageListItemFlags : INotifyPropertyChanged
		{
				private string _DirectoryPath;
				public string DirectoryPath
				{
						get
						{
								// The folder is recreated on every read, so a deleted flags folder
								// comes back before any flag path is built.
								if (!Directory.Exists (_DirectoryPath))
										Directory.CreateDirectory (_DirectoryPath);
								return (_DirectoryPath);
						}
						set
						{
								_DirectoryPath = value;
								Directory.CreateDirectory (value);
						}
				}

				private Dictionary<string,bool> FlagsDictionary = new Dictionary<string,bool> ();
				private object lockobject = new object ();

				public
				SSPackageListItemFlags (string strPackagePath)
				{
						DirectoryPath = Path.Combine (strPackagePath, "flags");
						if (!Directory.Exists (DirectoryPath)) {
								Directory.CreateDirectory (DirectoryPath);
						}
				}

				public void SetFlag (string strFlag, bool value)
				{
						try {

								if (value)
										CreateFlag (strFlag);
								else
										NegateFlag (strFlag);

								// The event name is the flag name, so bindings work only where the
								// flag name matches the property name, as it does for every
								// property here except Read.
								OnPropertyChanged (new PropertyChangedEventArgs (strFlag));
						} catch (Exception e) {
								// A failure is shown in a message box and swallowed, so callers
								// never see an exception and the event is not raised.
								System.Windows.MessageBox.Show ("set flag error: " + e.Message);
						}
				}

				public event PropertyChangedEventHandler PropertyChanged;

				protected virtual void OnPropertyChanged (PropertyChangedEventArgs e)
				{
						PropertyChangedEventHandler handler = PropertyChanged;
						if (handler != null) {
								handler (this, e);
						}
				}


				private string GetFlagFilePath (string strFlagName)
				{
						return Path.Combine (DirectoryPath, strFlagName + ".flag");
				}


				private string GetNegatedFlagFilePath (string strFlagName)
				{
						return Path.Combine (DirectoryPath, @"NOT " + strFlagName + @".flag");
				}

				public bool GetFlag (string strFlagName)
				{
						// The name is trimmed here, but SetFlag writes it untrimmed. A name with
						// spaces is set under one file and read from another.
						return (File.Exists (GetFlagFilePath (strFlagName.Trim ())));
				}


				public bool OldGetFlag (string strFlagName)
				{

						lock (lockobject) {
								bool retvalue = false;

								// A result is cached for the object's lifetime the first time it
								// is read, and later file changes are not re-read here.
								if (FlagsDictionary.ContainsKey (strFlagName)) {
										FlagsDictionary.TryGetValue (strFlagName, out retvalue);
										return (retvalue);
								}

								//
								//      see if the flag is in the dictionary
								//
								//      if not, check for it
								//
								retvalue = File.Exists (GetFlagFilePath (strFlagName));
								FlagsDictionary.Remove (strFlagName);
								FlagsDictionary.Add (strFlagName, retvalue);
								return (retvalue);
						}
				}

				private void CreateFlag (string strFlagName)
				{
						//
						//      delete negated file if present
						//              then write the flag file
						//
						if (File.Exists (GetNegatedFlagFilePath (strFlagName))) {
								File.Delete (GetNegatedFlagFilePath (strFlagName));
						}
						CreateFile (GetFlagFilePath (strFlagName));
				}

				private void CreateFile (string strFilePath)
				{
						// This tries up to 3 times, 100 ms apart, only on IOException. If all
						// three fail, the mark is silently not written. Other exceptions propagate
						// to SetFlag.
						for (int i = 0; i < 3; i++) {
								try {

										// This opens the file for append, so each set adds one UTC
										// line and moves LastWriteTimeUtc forward. CreationTime
										// stays at the first set.
										using (StreamWriter file = new StreamWriter(strFilePath, true))
										{
												file.WriteLine(DateTime.Now.ToUniversalTime().ToString());
												file.Flush();
												file.Close();
										}
								} catch (System.IO.IOException) {
										Thread.Sleep (100);
										continue;
								}
								break;
						}
				}

				private void NegateFlag (string strFlagName)
				{
						// if flag exists, delete it
						if (File.Exists (GetFlagFilePath (strFlagName)))
								File.Delete (GetFlagFilePath (strFlagName));	// flag existence negates it...

						// Clearing a mark writes a NOT file instead of only deleting, so a cleared
						// mark keeps a timestamp. That lets a local clear beat an older remote set
						// in SyncFlags.
						CreateFile (GetNegatedFlagFilePath (strFlagName));	// create negated flag...
				}

				private DateTime LastFlagUpdate (string strFlagName)
				{

						// if flag exists, use it
						FileInfo file = new FileInfo (GetFlagFilePath (strFlagName));
						if (file.Exists)
								return file.LastWriteTimeUtc;
						// otherwise, look for the modified ('negated') flag
						file = new FileInfo (GetNegatedFlagFilePath (strFlagName));
						if (!file.Exists)
								return default(DateTime);	// not negated, don't change...
						return file.LastWriteTimeUtc;
				}


				public bool Read {
						// This is the same mark as Viewed, stored in Viewed.flag.
						get{ return (Viewed); }
						set{ Viewed = value; }
				}

				public bool Viewed {
						get{ return (GetFlag ("Viewed")); }
						set{ SetFlag ("Viewed", value); }
				}

				public bool Followup {
						get{ return (GetFlag ("Followup")); }
						set{ SetFlag ("Followup", value); }
				}


				public bool Archived {
						get{ return (GetFlag ("Archived")); }
						set{ SetFlag ("Archived", value); }
				}

				public bool DownloadApproved {
						get{ return (GetFlag ("DownloadApproved")); }
						set{ SetFlag ("DownloadApproved", value); }
				}

				public bool DownloadCanceled {
						get{ return (GetFlag ("DownloadCanceled")); }
						set{ SetFlag ("DownloadCanceled", value); }
				}


				public bool FullDownload {
						get{ return (GetFlag ("FullDownload")); }
						set{ SetFlag ("FullDownload", value); }
				}


				public bool Removed {
						get{ return (GetFlag ("Removed")); }
						set{ SetFlag ("Removed", value); }
				}

				/// <summary>
				/// This reads CreationTime in local time, which is when the mark was first set, not
				/// the last set. SyncFlags compares LastWriteTimeUtc instead.
				/// </summary>
				public DateTime FlaggedTime {
						get{
								FileInfo file = new FileInfo (GetFlagFilePath ("Followup"));
								return (file.CreationTime);
						}
				}

				public DateTime DownloadApprovedTime {
						get{
								FileInfo file = new FileInfo (GetFlagFilePath ("DownloadApproved"));
								return (file.CreationTime);
						}
				}

				public DateTime DownloadCompletedTime {
						get{
								FileInfo file = new FileInfo (GetFlagFilePath ("FullDownload"));
								return (file.CreationTime);
						}
				}

				public DateTime LastViewedTime {
						get{
								FileInfo file = new FileInfo (GetFlagFilePath ("Viewed"));
								return (file.CreationTime);
						}
				}

				public bool IsPersonal {
						get{ return (GetFlag ("IsPersonal")); }
						set{ SetFlag ("IsPersonal", value); }
				}

				public bool Queued {
						get{ return (GetFlag ("Queued")); }
						set{ SetFlag ("Queued", value); }
				}

				/// <summary>
				/// This checks Queued first so that a missing file yields default(DateTime) rather
				/// than the file system's placeholder time for a file that doesn't exist.
				/// </summary>
				public DateTime QueuedTime {
						get{
								if (Queued) {
										FileInfo file = new FileInfo (GetFlagFilePath ("Queued"));
										return (file.CreationTime);
								} else {
										return (default(DateTime));
								}
						}
				}


				/// <summary>
				/// The result always lists the marks in the order V, A, F, whatever order they came
				/// in. For example, "FV" from a newer remote gives "VF".
				/// </summary>
				public string SyncFlags (string strFlags, DateTime LastUpdate)
				{
						//
						//      Syncs flags between the string given and the flags in the flags directory -
						//              whichever one is newer, gets copied to the other
						//
						//      the string has flags represented as single characters in the string (V,A,F)
						//              whose order doesn't matter
						//
						//      this routine then return the resulting flags as a string of the same type
						//

						//
						//      Set up a string with the final contents of the flags sync
						//              start it out as nothing
						//
						System.String FinalFlags = string.Empty;


						//
						//      if the string being sent in is empty, treat it as having no flags set;
						//              with no marks set here either, there is nothing to sync...
						//
						if (string.IsNullOrEmpty (strFlags)) {
								if (!Viewed && !Archived && !Followup)
										return (string.Empty);
								strFlags = string.Empty;
						}

						// LastFlagUpdate gives default(DateTime) when neither the flag file nor
						// its NOT file exists, so any real remote LastUpdate wins for a mark never
						// set here. A mark is overwritten only when the local file is strictly
						// older than LastUpdate. On a tie the local value stays.
						lock (this) {

								//
								//              VIEWED
								//
								//              if there's no flag, look at the string passed in
								//                      otherwise, leave the flag alone, they're more accurate locally
								//
								if (LastFlagUpdate ("Viewed") < LastUpdate) {
										//
										//      chek the flags that are coming in...
										//
										Viewed = strFlags.Contains ("V");
								}
								FinalFlags += Viewed ? "V" : "";


								//
								//              ARCHIVED
								//
								//              if there's no flag, look at the string passed in
								//                      otherwise, leave the flag alone, they're more accurate locally
								//
								if (LastFlagUpdate ("Archived") < LastUpdate) {
										//
										//      chek the flags that are coming in...
										//
										Archived = strFlags.Contains ("A");
								}
								FinalFlags += Archived ? "A" : "";


								//
								//              FOLLOWUP
								//
								//              if there's no flag, look at the string passed in
								//                      otherwise, leave the flag alone, they're more accurate locally
								//
								if (LastFlagUpdate ("Followup") < LastUpdate) {
										//
										//      chek the flags that are coming in...
										//
										Followup = strFlags.Contains ("F");
								}
								FinalFlags += Followup ? "F" : "";
						}

						return (FinalFlags);
				}
		}
}
