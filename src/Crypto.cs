using System.Security.Cryptography;
using System.Text;

namespace AccountInfoLibrary
{
    public static class Crypto
    {
        /// <summary>
        /// Creates the MD5 hash of the text's UTF-8 bytes.
        /// </summary>
        /// <returns>The hash as lowercase hex.</returns>
        /// <param name="text">The text to hash.</param>
        public static string CreateMd5Hash(string text)
        {
            using (MD5 md5 = MD5.Create())
            {
                StringBuilder hex = new StringBuilder();
                foreach (byte b in md5.ComputeHash(Encoding.UTF8.GetBytes(text)))
                {
                    hex.Append(b.ToString("x2"));
                }
                return hex.ToString();
            }
        }
    }
}
