/*
 * Plain settable data holder pairing an email, a filtered-email count and an account.
 */
namespace EmailLibrary
{
    public class FilteredAccountInfo
    {
        public string Email { get; set; }
        public int FilteredEmailCount { get; set; }
        public AccountViewModel Account { get; set; }

    }
}
