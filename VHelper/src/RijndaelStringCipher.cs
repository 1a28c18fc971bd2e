/*
 * Encrypts short texts that the settings keep (the last-used time in LU) with AES (Rijndael) and
 * gives them back as Base64. The key is derived from this machine and user, so the text only
 * reads back where it was written; a fresh IV leads each encrypted text.
 */
using System;
using System.Security.Cryptography;
using System.Text;

internal sealed class RijndaelStringCipher
{
	private readonly byte[] key = SHA256.HashData(Encoding.UTF8.GetBytes(Environment.MachineName + "\n" + Environment.UserName));

	internal string EncryptString(string text)
	{
		using (Aes aes = Aes.Create())
		{
			aes.Key = key;
			aes.GenerateIV();
			byte[] encrypted = aes.EncryptCbc(Encoding.UTF8.GetBytes(text), aes.IV);
			byte[] result = new byte[aes.IV.Length + encrypted.Length];
			aes.IV.CopyTo(result, 0);
			encrypted.CopyTo(result, aes.IV.Length);
			return Convert.ToBase64String(result);
		}
	}

	/// <summary>
	/// Throws FormatException or CryptographicException for text this machine did not write.
	/// </summary>
	internal string DecryptString(string text)
	{
		byte[] data = Convert.FromBase64String(text);
		using (Aes aes = Aes.Create())
		{
			aes.Key = key;
			byte[] iv = data.AsSpan(0, 16).ToArray();
			return Encoding.UTF8.GetString(aes.DecryptCbc(data.AsSpan(16), iv));
		}
	}
}
