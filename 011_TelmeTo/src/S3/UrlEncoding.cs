/*
 * Example: "é" is UTF-8 bytes C3 A9, and each byte above 0x7F casts to a char past '~', so it
 * becomes "%C3%A9"; a null value encodes as "".
 */
using System.Text;

namespace TelmeTo.S3
{
    /// <summary>Percent-encodes a query value: every UTF-8 byte outside A-Z a-z 0-9 - _ . ~ becomes %XX.</summary>
    public static class UrlEncoding
    {
        public static string Encode(string value)
        {
            StringBuilder sb = new StringBuilder();
            foreach (byte b in Encoding.UTF8.GetBytes(value ?? ""))
            {
                // Each UTF-8 byte is tested on its own, so one multi-byte character always yields
                // several %XX groups and never passes through unescaped.
                char c = (char)b;
                if ((c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z') || (c >= '0' && c <= '9') || c == '-' || c == '_' || c == '.' || c == '~')
                    sb.Append(c);
                else
                    sb.Append('%').Append(b.ToString("X2"));
            }
            return sb.ToString();
        }
    }
}
