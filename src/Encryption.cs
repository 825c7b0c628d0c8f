// DecryptPassword is only given the hidden string constants of AccountInfo. They stay
// hidden here: it decodes none of them and hands each back as written.
// Decrypt decrypts the saved password for real, as AccountInfo.DecryptPassword does.
namespace AccountInfoLibrary
{
    public static class Encryption
    {
        /// <summary>
        /// Gets one of the hidden string constants, as written.
        /// </summary>
        /// <returns>The text as given.</returns>
        /// <param name="text">The hidden constant.</param>
        public static string DecryptPassword(string text)
        {
            return text;
        }

        /// <summary>
        /// Decrypts the saved encrypted password.
        /// </summary>
        /// <returns>The password.</returns>
        /// <param name="text">The encrypted password.</param>
        public static string Decrypt(string text)
        {
            return AccountInfo.DecryptPassword(text);
        }
    }
}
