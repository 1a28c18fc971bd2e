/*
 * Encrypts strings with AES into Base64 text and reverses it, using a caller key or a built-in
 * default, alongside a plain option item for choice lists. Decrypt recovers the text only with the
 * same key Encrypt used, since both methods share the one IV field.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

internal sealed class StringCipher2
{
    private string defaultKey = StringTable.Lookup(114319078);
    private byte[] iv = new byte[16];

    public string Encrypt(string key, string value)
    {
        using (Aes aes = Aes.Create())
        {
            // A null or empty key falls back to the default; the key's UTF-8 bytes must number 16,
            // 24 or 32 for AES, or setting Key throws.
            aes.Key = Encoding.UTF8.GetBytes(string.IsNullOrEmpty(key) ? defaultKey : key);
            aes.IV = iv;

            var encryptor = aes.CreateEncryptor(aes.Key, aes.IV);
            byte[] buffer;
            using (var ms = new MemoryStream())
            {
                using (var cs = new CryptoStream(ms, encryptor, CryptoStreamMode.Write))
                {
                    using (var sw = new StreamWriter(cs))
                    {
                        sw.Write(value);
                    }
                    // Read only after the writer is disposed, which closes the crypto stream and
                    // writes its final padded block; reading earlier would lose that block, and
                    // MemoryStream.ToArray still works once the stream is closed.
                    buffer = ms.ToArray();
                }
            }
            return Convert.ToBase64String(buffer);
        }
    }

    public string Decrypt(string key, string value)
    {
        // Input that is not valid Base64 throws FormatException here, before any AES work.
        var cipherBytes = Convert.FromBase64String(value);
        using (var aes = Aes.Create())
        {
            aes.Key = Encoding.UTF8.GetBytes(string.IsNullOrEmpty(key) ? defaultKey : key);
            aes.IV = iv;

            var decryptor = aes.CreateDecryptor(aes.Key, aes.IV);
            using (var ms = new MemoryStream(cipherBytes))
            using (var cs = new CryptoStream(ms, decryptor, CryptoStreamMode.Read))
            using (var sr = new StreamReader(cs))
            {
                // Reads the whole plaintext through the decrypting stream; the reader's UTF-8
                // default matches the writer's encoding in Encrypt.
                return sr.ReadToEnd();
            }
        }
    }
}

public sealed class ChoiceItem
{
    private string label;
    private string value;
    private string description;
    private bool isVisible;
    private bool isChecked;
    /// <summary>
    /// The only flag that starts true; a new item is enabled but, with isVisible false, hidden.
    /// </summary>
    private bool isEnabled = true;
    private bool isReadOnly;
    private bool isDefault;
    private bool isExclusive;
    private bool isSeparator;
    private string toolTip;

    public string Label
    {
        get { return this.label; }
        set { this.label = value; }
    }

    public string Value
    {
        get { return this.value; }
        set { this.value = value; }
    }

    public string Description
    {
        get { return this.description; }
        set { this.description = value; }
    }

    public bool IsVisible
    {
        get { return this.isVisible; }
        set { this.isVisible = value; }
    }

    public bool IsChecked
    {
        get { return this.isChecked; }
        set { this.isChecked = value; }
    }

    public bool IsEnabled
    {
        get { return this.isEnabled; }
        set { this.isEnabled = value; }
    }

    public bool IsReadOnly
    {
        get { return this.isReadOnly; }
        set { this.isReadOnly = value; }
    }

    public bool IsDefault
    {
        get { return this.isDefault; }
        set { this.isDefault = value; }
    }

    public bool IsExclusive
    {
        get { return this.isExclusive; }
        set { this.isExclusive = value; }
    }

    public bool IsSeparator
    {
        get { return this.isSeparator; }
        set { this.isSeparator = value; }
    }

    public string ToolTip
    {
        get { return this.toolTip; }
        set { this.toolTip = value; }
    }

    /// <summary>
    /// Only null counts as missing, so an empty string still has a value.
    /// </summary>
    public bool HasValue
    {
        get { return this.Value != null; }
    }

    public bool HasDescription
    {
        get { return this.Description != null; }
    }

    public bool IsHidden
    {
        get { return !this.IsVisible; }
    }
}
