/*
 * Encrypts and decrypts strings with AES. Both directions derive the same 32-byte key and 16-byte
 * IV from the fixed passphrase and salt through Rfc2898DeriveBytes, which is what lets Decrypt
 * reverse Encrypt. Plain text travels as UTF-16 bytes (Encoding.Unicode) and cipher text as
 * Base64.
 */
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Utils;

public static class Encryption
{
    static string passPhrase = "PASSPHRASE_PLACEHOLDER";
    static byte[] salt = Encoding.ASCII.GetBytes("SALT_PLACEHOLDER");
    
    public static string Decrypt(string cipherText)
    {
        // Turns spaces back into '+', so Base64 text whose plus signs became spaces, as happens in
        // query-string decoding, still parses.
        cipherText = cipherText.Replace(" ", "+");
        var cipherBytes = System.Convert.FromBase64String(cipherText);
        using (var encryptor = Aes.Create())
        {
            // The key must be read before the IV: both come from one derived byte stream, and
            // Encrypt reads them in the same order.
            var pdb = new Rfc2898DeriveBytes(passPhrase, salt);
            encryptor.Key = pdb.GetBytes(32);
            encryptor.IV = pdb.GetBytes(16);
            using MemoryStream ms = new MemoryStream();
            using (CryptoStream cs = new CryptoStream(ms, encryptor.CreateDecryptor(), CryptoStreamMode.Write))
            {
                cs.Write(cipherBytes, 0, cipherBytes.Length);
                // Closing the stream flushes the final padded block into ms before ToArray reads
                // it.
                cs.Close();
            }
            cipherText = Encoding.Unicode.GetString(ms.ToArray());
        }

        return cipherText;
    }
    
    public static string Encrypt(string clearText)
    {
        var clearBytes = Encoding.Unicode.GetBytes(clearText);
        using (var encryptor = Aes.Create())
        {
            var pdb = new Rfc2898DeriveBytes(passPhrase, salt);
            encryptor.Key = pdb.GetBytes(32);
            encryptor.IV = pdb.GetBytes(16);
            using MemoryStream ms = new MemoryStream();
            using (CryptoStream cs = new CryptoStream(ms, encryptor.CreateEncryptor(), CryptoStreamMode.Write))
            {
                cs.Write(clearBytes, 0, clearBytes.Length);
                cs.Close();
            }
            clearText = System.Convert.ToBase64String(ms.ToArray());
        }

        return clearText;
    }
}
