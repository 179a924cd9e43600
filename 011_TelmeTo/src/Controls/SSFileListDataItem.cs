/*
 * Wraps an SSFile as a row for a file list and copies its name, status, server path and progress
 * into bindable properties. The constructor sets Name, Package, Upload and the progress arrow
 * angle once, then calls Update. Update is called again to refresh the copies, raising
 * PropertyChanged for the status, stats and progress values. SSYoutubeExtractor files take a
 * separate path with their own progress and status text.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace TelmeTo.Controls
{
    public class SSFileListDataItem : INotifyPropertyChanged
    {
        /// <summary>
        /// The wrapped file: SSManifestList compares it by name or YouTube page URL in AddFile and
        /// by reference in UpdateFile.
        /// </summary>
        public SSFile ssfile;
        public event PropertyChangedEventHandler PropertyChanged;
        public string Name { get; set; }
        public string StatusText { get; set; }
        public string Stats { get; set; }
        public string ServerPath { get; set; }
        public SSPackage Package { get; set; }
        public bool Upload { get; set; }
        /// <summary>
        /// 0 for upload and 180 for download, set once in the constructor; it stays 0 for YouTube
        /// items.
        /// </summary>
        public int ProgressDirectionAngle { get; set; }
        /// <summary>
        /// Percentage from 0 to 100, taken from the file's fractional percentages multiplied by
        /// 100.
        /// </summary>
        public float Progress { get; set; }

        public List<string> GetLogEntries()
        {
            return ssfile.LogFile.GetLogEntries();
        }

        public SSFileListDataItem(SSFile file)
        {
            this.ssfile = file;
            this.Package = ssfile.Package;
            // YouTube items get a prefixed name and keep Upload false and the angle at 0; their
            // Package still comes from the file.
            if (ssfile is SSYoutubeExtractor)
            {
                SSYoutubeExtractor src = (SSYoutubeExtractor)ssfile;
                this.Name = "youtube - " + src.Name;
            }
            else
            {
                this.Name = ssfile.Name;
                this.Upload = ssfile.Package.Upload;
                if (this.Upload == true)
                {
                    this.ProgressDirectionAngle = 0;
                }
                else
                {
                    this.ProgressDirectionAngle = 180;
                }
            }
            this.Update();
        }

        public void Update()
        {
            if(ssfile is SSYoutubeExtractor)
            {
                SSYoutubeExtractor src = (SSYoutubeExtractor)ssfile;
                this.Progress = src.Progress;
                this.OnPropertyChanged(new PropertyChangedEventArgs("Progress"));

                this.StatusText = "yowza!";
                this.OnPropertyChanged(new PropertyChangedEventArgs("StatusText"));

                this.Stats = src.StatusText;
                this.OnPropertyChanged(new PropertyChangedEventArgs("Stats"));

                return;
            }
            
            this.StatusText = this.ssfile.StatusText;
            this.OnPropertyChanged(new PropertyChangedEventArgs("StatusText"));

            if (this.Upload == true)
            {
                this.ServerPath = this.ssfile.UploadDestinationPath;

                this.Stats = this.ssfile.StatusText;
                this.OnPropertyChanged(new PropertyChangedEventArgs("Stats"));

                if (string.IsNullOrEmpty(ssfile.URL))
                {
                    // With no URL yet, progress is the upload fraction scaled, so 0.42 gives 42;
                    // once a URL is set the upload counts as 100.
                    this.Progress = ssfile.UploadPercentage * 100;
                }
                else
                {
                    this.Progress = 100;
                }
                this.OnPropertyChanged(new PropertyChangedEventArgs("Progress"));
            }
            else
            {
                this.ServerPath = this.ssfile.DownloadSourcePath;

                this.Stats = this.ssfile.StatusText;
                this.OnPropertyChanged(new PropertyChangedEventArgs("Stats"));

                // With a known size, progress is the download fraction scaled. With a size of 0,
                // any bytes received count as complete, and nothing received shows 0.
                if (ssfile.FileSize > 0)
                {
                    this.Progress = ssfile.DownloadPercentage * 100;
                }
                else if (ssfile.BytesDownloaded > 0)
                {
                    this.Progress = 100;
                }
                else
                {
                    this.Progress = 0;
                }
                this.OnPropertyChanged(new PropertyChangedEventArgs("Progress"));
            }

            // Error text is appended to Stats after the status text; a null Error appends nothing.
            this.Stats += this.ssfile.Error;
            this.OnPropertyChanged(new PropertyChangedEventArgs("Stats"));
        }

        protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, e);
        }
    }
}
