/*
 * Encrypts and decrypts strings with Rijndael in CBC mode, producing and accepting Base64 text.
 * Each method derives a 32-byte key from the Key constant with PasswordDeriveBytes and no salt,
 * and uses the InitVector constant as the IV. A round trip succeeds only when both methods arrive
 * at the same key and IV bytes.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

public static class MD5
{
    const string InitVector = "IV_PLACEHOLDER16";
    const string Key = "KEY_PLACEHOLDER";
    /// <summary>
    /// This is the key size in bits; divided by 8, it gives the 32 key bytes requested from
    /// PasswordDeriveBytes.
    /// </summary>
    const int keysize = 256;


    public static string Encrypt(string Text)
    {
        // The IV must encode to the cipher's block size, which is 16 bytes for RijndaelManaged's
        // default 128-bit block, or CreateEncryptor throws.
        var initVectorBytes = Encoding.UTF8.GetBytes(InitVector);
        var plainTextBytes = Encoding.UTF8.GetBytes(Text);
        var password = new PasswordDeriveBytes(Key, null);
        var keyBytes = password.GetBytes(keysize / 8);
        var symmetricKey = new RijndaelManaged();
        symmetricKey.Mode = CipherMode.CBC;
        var encryptor = symmetricKey.CreateEncryptor(keyBytes, initVectorBytes);
        var memoryStream = new MemoryStream();
        var cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write);
        cryptoStream.Write(plainTextBytes, 0, plainTextBytes.Length);
        cryptoStream.FlushFinalBlock();
        var CipherTextBytes = memoryStream.ToArray();
        memoryStream.Close();
        cryptoStream.Close();
        return Convert.ToBase64String(CipherTextBytes);
    }
    public static string Decrypt(string EncryptedText)
    {
        var initVectorBytes = Encoding.ASCII.GetBytes(InitVector);
        var CipherTextBytes = Convert.FromBase64String(EncryptedText);
        var password = new PasswordDeriveBytes(Key, null);
        var keyBytes = password.GetBytes(keysize / 8);
        var symmetricKey = new RijndaelManaged();
        symmetricKey.Mode = CipherMode.CBC;
        var decryptor = symmetricKey.CreateDecryptor(keyBytes, initVectorBytes);
        var memoryStream = new MemoryStream(CipherTextBytes);
        var cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read);
        // With the default PKCS7 padding, the plaintext is never longer than the ciphertext, so
        // this buffer is large enough; only DecryptedCount bytes are turned back into text.
        var PlainTextBytes = new byte[CipherTextBytes.Length];
        var DecryptedCount = cryptoStream.Read(PlainTextBytes, 0, PlainTextBytes.Length);
        memoryStream.Close();
        cryptoStream.Close();
        return Encoding.UTF8.GetString(PlainTextBytes, 0, DecryptedCount);

    }
}
