/*
 * Encrypts and decrypts text with AES-CBC through AesCipher, using the given password and the same
 * fixed IV in both directions. A result decrypts only with the same password.
 */
using System.Text;

namespace SharedIxvavik.Library
{
    public class OpenEncripter
    {
        public string encripter(string message, string password = "PLACEHOLDER-ENCRYPTION-KEY-32-CHARS-MIN")
        {
            // AesCipher copies exactly 32 bytes from this array, so the password must encode to at
            // least 32 ASCII bytes or the copy throws.
            byte[] pass = Encoding.ASCII.GetBytes(password);
            byte[] inicVector = new byte[16];
            return AesCipher.EncryptString(message, pass, inicVector);
        }
        public string decripter(string message, string password = "PLACEHOLDER-ENCRYPTION-KEY-32-CHARS-MIN")
        {
            byte[] pass = Encoding.ASCII.GetBytes(password);
            byte[] inicVector = new byte[16];
            return AesCipher.DecryptString(message, pass, inicVector);
        }

    }
}
