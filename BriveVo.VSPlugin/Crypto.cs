using System;
using System.Security.Cryptography;
using System.Text;

namespace SolvoTro.XPL
{
    // Crypto: the reversible encryption of the stored password; only the current user can decrypt it
    public class Crypto
    {
        /// <summary>
        /// Protected with the current user's DPAPI scope and no extra entropy. The Base64 text is
        /// the form that goes into the registry.
        /// </summary>
        public static string Encrypt(string text)
        {
            byte[] data = ProtectedData.Protect(Encoding.UTF8.GetBytes(text), null, DataProtectionScope.CurrentUser);
            return Convert.ToBase64String(data);
        }

        /// <summary>
        /// Throws if the text is not Base64 or cannot be unprotected for this user. TasksControl's
        /// Password getter then reads as null.
        /// </summary>
        public static string Decrypt(string text)
        {
            byte[] data = ProtectedData.Unprotect(Convert.FromBase64String(text), null, DataProtectionScope.CurrentUser);
            return Encoding.UTF8.GetString(data);
        }
    }
}
