namespace EmailLibrary.Providers
{
    /// <summary>Kind of a mail folder/mailbox in a provider.</summary>
    public enum MailFolderType
    {
        /// <summary>
        /// Other is the first member and thus the default value for an unset folder kind.
        /// </summary>
        Other,
        Inbox,
        Sent,
        Drafts,
        Trash,
        Spam,
        Archive,
        Important,
        Starred,
        All
    }
}
