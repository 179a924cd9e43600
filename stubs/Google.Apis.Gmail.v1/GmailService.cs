// Stand-in for Google.Apis.Gmail.v1 (not served by any registry): only the Gmail OAuth scope the sign-in asks for.
namespace Google.Apis.Gmail.v1
{
    public class GmailService
    {
        public class Scope
        {
            /// <summary>Full mailbox access over IMAP/SMTP: read, compose, send and delete.</summary>
            public static string MailGoogleCom = "https://mail.google.com/";
        }
    }
}
