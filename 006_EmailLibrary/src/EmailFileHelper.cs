using System.IO;
using System.Threading.Tasks;
using MimeKit;

namespace EmailLibrary
{
    /// <summary>
    /// Reads a stored .eml message file.
    /// </summary>
    public static class EmailFileHelper
    {
        /// <summary>
        /// The file is opened for shared reading, so a sync writing beside it does not block the reader.
        /// </summary>
        public static async Task<MimeMessage> LoadMimeMessageAsync(string filePath)
        {
            using (var stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
            {
                return await MimeMessage.LoadAsync(stream);
            }
        }
    }
}
