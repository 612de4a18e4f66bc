using System;
using System.Text;
using System.Security.Cryptography;

namespace GSN.Config
{
    /// <summary>
    /// The one place where GSN.xml passwords are encrypted and decrypted: DPAPI (ProtectedData)
    /// for the current user, stored as Base64 text.
    /// </summary>
    static class PasswordEncryption
    {
        public static String encrypt(String plainText)
        {
            // an account password that was never set is written as an empty one
            byte[] data = Encoding.UTF8.GetBytes(plainText ?? "");
            return Convert.ToBase64String(
                ProtectedData.Protect(data, null, DataProtectionScope.CurrentUser));
        }
        public static String decrypt(String encryptedText)
        {
            byte[] data = Convert.FromBase64String(encryptedText);
            return Encoding.UTF8.GetString(
                ProtectedData.Unprotect(data, null, DataProtectionScope.CurrentUser));
        }
    }
}
