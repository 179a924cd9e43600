using System;
using System.ComponentModel;
using System.IO;

namespace EmailLibrary
{
    /// <summary>
    /// One mail account as the account list and pages see it: its address, stored credentials,
    /// sync status and last log line. The sync itself lives in EmailAccountViewModel.
    /// </summary>
    public class AccountViewModel : INotifyPropertyChanged
    {
        private string _email;
        private string _status;
        private string _lastLogEvent;
        private DateTime _lastTimeSelected;

        public AccountViewModel(string email, EmailAccountCredentials credentials)
        {
            _email = email;
            Credentials = credentials;
        }

        public EmailAccountCredentials Credentials { get; private set; }

        public string Email { get => _email; set { _email = value; OnPropertyChanged(nameof(Email)); } }

        /// <summary>The token lives in the credentials; setting it here does not save them.</summary>
        public string Token
        {
            get => Credentials?.Token;
            set { if (Credentials != null) Credentials.Token = value; OnPropertyChanged(nameof(Token)); }
        }

        /// <summary>For example "syncing" while EmailAccountViewModel runs a sync.</summary>
        public string Status { get => _status; set { _status = value; OnPropertyChanged(nameof(Status)); } }

        public string LastLogEvent { get => _lastLogEvent; set { _lastLogEvent = value; OnPropertyChanged(nameof(LastLogEvent)); } }

        /// <summary>The account list shows the most recently opened accounts first.</summary>
        public DateTime LastTimeSelected { get => _lastTimeSelected; set { _lastTimeSelected = value; OnPropertyChanged(nameof(LastTimeSelected)); } }

        /// <summary>Path data of the envelope icon shown beside the account.</summary>
        public string ImagePathData => "M2,4 H22 V20 H2 Z M2,4 L12,13 L22,4";

        /// <summary>
        /// Marks the account deleted: the marker file in its folder makes the account list skip the
        /// folder and remove it on the next load.
        /// </summary>
        public void Remove()
        {
            string folder = Credentials?.FolderPath;
            if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder)) return;
            string marker = Path.Combine(folder, "account_deleted.marker");
            if (!File.Exists(marker))
                File.Create(marker).Close();
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
