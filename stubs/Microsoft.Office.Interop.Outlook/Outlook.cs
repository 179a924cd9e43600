// Stand-in for the Outlook COM interop assembly (not served by any registry): the interfaces the contact import
// (AddressBook.ImportOutlookContacts) calls. Outlook is a host program and is not rebuilt: the import creates
// Outlook through COM, which fails where Outlook is not installed, and reports the error.
namespace Microsoft.Office.Interop.Outlook
{
    public enum OlDefaultFolders
    {
        olFolderContacts = 10
    }

    public interface Application
    {
        NameSpace GetNamespace(string type);
    }

    public interface NameSpace
    {
        MAPIFolder GetDefaultFolder(OlDefaultFolders folderType);
    }

    public interface MAPIFolder
    {
        Items Items { get; }
    }

    public interface Items
    {
        int Count { get; }

        object this[object index] { get; }
    }

    public interface ContactItem
    {
        string FullName { get; }

        string Email1Address { get; }

        string Email2Address { get; }

        string Email3Address { get; }
    }
}
