/*
 * Supplies orderings and equality for SSPackageListItem: two comparers sort newest first, by
 * received or by creation time, and a third treats items sharing a PackageID as duplicates.
 */
using System.Collections.Generic;

namespace TelmeTo
{
    public class ReceivedTimeComparer : IComparer<SSPackageListItem>
    {
        public int Compare(SSPackageListItem first, SSPackageListItem second)
        {
            // Returning 1 when first is earlier places later dates first, giving descending order.
            if (first.DateReceived < second.DateReceived) { return 1; }
            if (first.DateReceived > second.DateReceived) { return -1; }
            return 0;
        }
    }
    public class SentTimeComparer : IComparer<SSPackageListItem>
    {
        public int Compare(SSPackageListItem first, SSPackageListItem second)
        {
            // Both sides are converted to UTC so that values of different DateTime kinds compare
            // on one clock.
            if (first.DateCreated.ToUniversalTime() < second.DateCreated.ToUniversalTime()) { return 1; }
            if (first.DateCreated.ToUniversalTime() > second.DateCreated.ToUniversalTime()) { return -1; }
            return 0;
        }
    }
    public class DistinctItemComparer : IEqualityComparer<SSPackageListItem>
    {
        public bool Equals(SSPackageListItem x, SSPackageListItem y)
        {
            return x.PackageID == y.PackageID;
        }

        public int GetHashCode(SSPackageListItem obj)
        {
            // Hashing only PackageID matches Equals, so duplicates share a bucket.
            return obj.PackageID.GetHashCode();
        }
    }
}
