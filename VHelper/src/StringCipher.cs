/*
 * Encrypts and decrypts with Rijndael under the fixed key and IV fields. Encrypt turns text into
 * UTF-8, encrypts it and returns Base64, and Decrypt runs those steps backwards. Both byte methods
 * pass a new transform on each call to Transform.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

internal sealed class StringCipher
{
    private UTF8Encoding encoding;
    // Placeholder; supply the real 32-byte key.
    private byte[] key = new byte[32];
    // Placeholder; supply the real 16-byte IV.
    private byte[] iv = new byte[16];

    public StringCipher()
    {
        encoding = new UTF8Encoding();
    }

    public string Encrypt(string text)
    {
        return Convert.ToBase64String(EncryptBytes(encoding.GetBytes(text)));
    }

    /// <summary>
    /// Input that is not valid Base64 throws FormatException before any decryption runs.
    /// </summary>
    public string Decrypt(string text)
    {
        return encoding.GetString(DecryptBytes(Convert.FromBase64String(text)));
    }

    public byte[] EncryptBytes(byte[] data)
    {
        using (RijndaelManaged form = new RijndaelManaged())
        {
            return Transform(data, form.CreateEncryptor(key, iv));
        }
    }

    public byte[] DecryptBytes(byte[] data)
    {
        using (RijndaelManaged form = new RijndaelManaged())
        {
            return Transform(data, form.CreateDecryptor(key, iv));
        }
    }

    /// <summary>
    /// Disposing the CryptoStream before ToArray flushes the final padded block, and reading any
    /// earlier would drop it. MemoryStream.ToArray still works after the stream is closed.
    /// </summary>
    protected byte[] Transform(byte[] data, ICryptoTransform transform)
    {
        using (transform)
        {
            MemoryStream memoryStream = new MemoryStream();
            using (CryptoStream stream = new CryptoStream(memoryStream, transform, CryptoStreamMode.Write))
            {
                stream.Write(data, 0, data.Length);
            }
            return memoryStream.ToArray();
        }
    }
}
