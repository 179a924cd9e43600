using System;
using System.IO;
using MailKit.Net.Pop3;
using MailKit.Security;

namespace EllaFen
{
    /// <summary>
    /// Downloads an account's new POP3 messages into a folder, one .eml file per message named by
    /// its server UID; messages already saved there are skipped.
    /// </summary>
    class EmailPOP3Model
    {
        readonly string FolderPath;
        readonly string UserName;
        readonly string Password;
        readonly string ServerDomain;
        readonly int ServerPort;

        public delegate void LogEvent(string strEvent);
        public event LogEvent OnLogEvent;

        public EmailPOP3Model(string folderpath, string username, string password, string serverdomain, int port)
        {
            FolderPath = folderpath;
            UserName = username;
            Password = password;
            ServerDomain = serverdomain;
            ServerPort = port;
        }

        void Log(string strEvent)
        {
            OnLogEvent?.Invoke(strEvent);
        }

        public void DownloadNewMessages()
        {
            try
            {
                Directory.CreateDirectory(FolderPath);
                using (Pop3Client client = new Pop3Client())
                {
                    client.Connect(ServerDomain, ServerPort, SecureSocketOptions.Auto);
                    client.Authenticate(UserName, Password);
                    Log("connected to " + ServerDomain + ": " + client.Count + " messages");
                    var uids = client.GetMessageUids();
                    int downloaded = 0;
                    for (int i = 0; i < uids.Count; i++)
                    {
                        string file = Path.Combine(FolderPath, string.Join("_", uids[i].Split(Path.GetInvalidFileNameChars())) + ".eml");
                        if (File.Exists(file))
                            continue;
                        client.GetMessage(i).WriteTo(file);
                        downloaded++;
                    }
                    client.Disconnect(true);
                    Log("downloaded " + downloaded + " new messages");
                }
            }
            catch (Exception e)
            {
                Log("download failed: " + e.Message);
            }
        }
    }
}
