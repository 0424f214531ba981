using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace SharedIxvavik.Library
{
    public class AesCipher
    {
        public static string EncryptString(string plainText, byte[] key, byte[] iv)
        {
            // Instantiate a new Aes object to perform string symmetric encryption
            Aes encryptor = Aes.Create();

            encryptor.Mode = CipherMode.CBC;

            // Set key and IV
            byte[] aesKey = new byte[32];
            Array.Copy(key, 0, aesKey, 0, 32);
            encryptor.Key = aesKey;
            encryptor.IV = iv;

            // Instantiate a new MemoryStream object to contain the encrypted bytes
            MemoryStream memoryStream = new MemoryStream();

            // Instantiate a new encryptor from our Aes object
            ICryptoTransform aesEncryptor = encryptor.CreateEncryptor();

            // Instantiate a new CryptoStream object to process the data and write it to the 
            // memory stream
            CryptoStream cryptoStream = new CryptoStream(memoryStream, aesEncryptor, CryptoStreamMode.Write);

            // Will contain the plain bytes
            byte[] originalByte = Encoding.UTF8.GetBytes(plainText);

            // Write the encrypted data to the memory stream
            cryptoStream.Write(originalByte, 0, originalByte.Length);
            cryptoStream.FlushFinalBlock();

            // Get the array containing the encrypted bytes
            byte[] encryptedMessageBytes = memoryStream.ToArray();

            // Closing the streams
            memoryStream.Close();
            cryptoStream.Close();

            // Return the encrypted data from memory stream
            string encriptado = Convert.ToBase64String(encryptedMessageBytes, 0, encryptedMessageBytes.Length);
            return encriptado;
        }

        public static string DecryptString(string cipherText, byte[] key, byte[] iv)
        {
            // Instantiate a new Aes object to perform string symmetric decryption
            Aes encryptor = Aes.Create();

            encryptor.Mode = CipherMode.CBC;

            // Set key and IV
            byte[] aesKey = new byte[32];
            Array.Copy(key, 0, aesKey, 0, 32);
            encryptor.Key = aesKey;
            encryptor.IV = iv;

            // Instantiate a new MemoryStream object to contain the decrypted bytes
            using (MemoryStream memoryStream = new MemoryStream())
            {

                // Instantiate a new decryptor from our Aes object
                ICryptoTransform aesDecryptor = encryptor.CreateDecryptor();

                // Instantiate a new CryptoStream object to process the data and write it to the 
                // memory stream
                CryptoStream cryptoStream = new CryptoStream(memoryStream, aesDecryptor, CryptoStreamMode.Write);
                string plainText = string.Empty;
                try
                {
                    // Will contain the ciphered bytes
                    byte[] cipheredBytes = Convert.FromBase64String(cipherText);

                    // Write the ciphered byte array to the crypto stream
                    cryptoStream.Write(cipheredBytes, 0, cipheredBytes.Length);
                    cryptoStream.FlushFinalBlock();

                    // Get an array of the bytes
                    byte[] decryptedMessageBytes = memoryStream.ToArray();

                    // Return the decrypted data from memory stream
                    plainText = Encoding.UTF8.GetString(decryptedMessageBytes, 0, decryptedMessageBytes.Length);
                }
                finally
                {
                    // Close both of the streams
                    cryptoStream.Close();
                }

                return plainText;
            }
        }
    }
}
