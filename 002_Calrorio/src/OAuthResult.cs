using System.Linq;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;

namespace Calrorio
{
    /// <summary>
    /// OAuth result containing the user's profile info and tokens from the sign-in flow.
    /// </summary>
    public class OAuthResult
    {
        /// <summary>
        /// Plain holder filled by the sign-in flow; any property may be null if the provider didn't
        /// supply it.
        /// </summary>
        public string AccessToken { get; set; }
        public string Email { get; set; }
        public string DisplayName { get; set; }
        public string PictureUrl { get; set; }
    }
}
