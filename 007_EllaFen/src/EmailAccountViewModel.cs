/*
 * Wraps an EmailPOP3Model for one mail account. The constructor builds the model from the account
 * details and forwards its log lines, and DownloadNewMessages hands the download straight to it.
 */
using System.Windows;
using MailKit.Net.Imap;
using MailKit.Net.Smtp;
using MailKit.Security;
using MailKit;
using MimeKit;

namespace EllaFen
{
	class EmailAccountViewModel : System.ComponentModel.INotifyPropertyChanged
	{
		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

		public string UserName { get; set; }
		public string Password { get; set; }
		public string ServerDomain { get;  set; }
		public int ServerPort { get; set; }


		/// <summary>
		/// Created once in the constructor with the values the properties hold then; later property
		/// changes don't reach it.
		/// </summary>
		EmailPOP3Model PopModel;

		public EmailAccountViewModel(string folderpath, string username, string password, string serverdomain, int port)
		{
			this.ServerDomain = serverdomain;
			this.ServerPort = port;
			this.UserName = username;
			this.Password = password;
			this.PopModel = new EmailPOP3Model(folderpath, username, password, serverdomain, port);
			// Log lines from the POP3 model are relayed through this class's OnLogEvent. Subscribe
			// there before calling DownloadNewMessages to see them.
			PopModel.OnLogEvent += PopModel_OnLogEvent;
		}

		private void PopModel_OnLogEvent(string strEvent)
		{
			OnLogEvent?.Invoke(strEvent);
		}

		public delegate void LogEvent(string strEvent);
		public event LogEvent OnLogEvent;
		/// <summary>
		/// Delegates entirely to the POP3 model, so any exception it throws reaches the caller.
		/// </summary>
		public void DownloadNewMessages()
		{
			this.PopModel.DownloadNewMessages();
		}



	}
}
