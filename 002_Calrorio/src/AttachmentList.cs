using System.Collections.ObjectModel;

namespace Calrorio
{
    /// <summary>
    /// The attachments of the package being composed, in playlist order.
    /// </summary>
    public class AttachmentList : ObservableCollection<AttachmentListItem>
    {
        public void RemoveItem(AttachmentListItem item)
        {
            Remove(item);
        }
    }
}
