// Stand-in for the outside libraries BfPlatCommon and TelvoTixCommon (not served by any
// registry): the central platform's request signature, sent after verifycode=. MD5 of
// secret + data + secret in UTF-8, as 32 upper-case hex digits.
using System.Security.Cryptography;
using System.Text;

namespace BfPlatCommon
{
    public static class Sign
    {
        public static string GetSign(string secret, string data)
        {
            using (MD5 md5 = MD5.Create())
            {
                var sb = new StringBuilder();
                foreach (byte b in md5.ComputeHash(Encoding.UTF8.GetBytes(secret + data + secret)))
                    sb.Append(b.ToString("X2"));
                return sb.ToString();
            }
        }
    }
}

namespace TelvoTixCommon
{
    /// <summary>The same signature under the other library's name.</summary>
    public static class Sign
    {
        public static string GetSign(string secret, string data)
        {
            return BfPlatCommon.Sign.GetSign(secret, data);
        }
    }
}
