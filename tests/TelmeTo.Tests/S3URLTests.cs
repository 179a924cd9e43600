/*
 * Checks query-string signing of S3 URLs by computing the expected HMAC-SHA1 signature
 * independently and comparing it with what S3URL produces. One case signs an unsigned
 * bucket-and-key URL and checks the access key, an Expires value within two minutes ahead, and the
 * signature. The other case fixes the expiry and asks for HTTPS, then compares the whole URL,
 * percent-encoding included.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using TelmeTo.S3;
using Xunit;

namespace TelmeTo.Tests
{
    public class S3URLTests
    {
        // Query-string authentication: HMAC-SHA1 of "GET\n\n\n{expires}\n/{bucket}/{key}".
        static string ExpectedSignature(string secret, string canonical)
        {
            using (var hmac = new HMACSHA1(Encoding.UTF8.GetBytes(secret)))
                return Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(canonical)));
        }

        [Fact]
        public void UnsignedUrlGetsSignatureForItsBucketAndKey()
        {
            string unsigned = S3URL.GetUnsignedURL("telmeto", "u1/playlists/p1/playlist.xml");

            string signed = S3URL.GetSignedUrl(unsigned, new S3Credentials("AKID", "secret"));

            Assert.StartsWith("http://telmeto.s3.amazonaws.com/u1/playlists/p1/playlist.xml?AWSAccessKeyId=AKID&Expires=", signed);
            var query = HttpUtility.ParseQueryString(new Uri(signed).Query);
            long expires = long.Parse(query["Expires"]);
            // Expires is absolute Unix seconds, so its distance from now must fall between 0 and
            // 120 seconds.
            Assert.InRange(expires - DateTimeOffset.UtcNow.ToUnixTimeSeconds(), 0, 120);
            // ParseQueryString has already decoded the parameter, so the plain Base64 signature is
            // what gets compared.
            Assert.Equal(ExpectedSignature("secret", "GET\n\n\n" + expires + "\n/telmeto/u1/playlists/p1/playlist.xml"), query["Signature"]);
        }

        [Fact]
        public void KeyAndSignatureArePercentEncoded()
        {
            var expiry = new DateTime(2030, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            // The signed resource uses the same percent-encoded key as the URL path, with
            // lowercase hex.
            string canonical = "GET\n\n\n1893456000\n/telmeto/u1/my%20clip%2b.mp4";
            // A secret whose signature holds '+', '/' or '=' shows the query encoding.
            string secret = "s0";
            while (ExpectedSignature(secret, canonical).IndexOfAny(new[] { '+', '/' }) < 0) secret += "x";
            string signature = ExpectedSignature(secret, canonical);

            string signed = S3URL.GetSignedUrl("telmeto", "u1/my clip+.mp4", expiry, "AKID", secret, true);

            string expected = "https://telmeto.s3.amazonaws.com/u1/my%20clip%2b.mp4?AWSAccessKeyId=AKID&Expires=1893456000&Signature="
                + signature.Replace("+", "%2B").Replace("/", "%2F").Replace("=", "%3D");
            Assert.Equal(expected, signed);
        }
    }
}
