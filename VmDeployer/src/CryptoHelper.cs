/*
 * Encrypts and decrypts strings with a password. Both directions derive the same Rijndael
 * transform from the password; plain text travels as UTF-16 bytes and ciphertext as Base64.
 */
using System;
using System.Security.Cryptography;
using System.Text;

public sealed class CryptoHelper
{
	public CryptoHelper()
	{
	}

	private static ICryptoTransform CreateTransform(string password, bool decrypt)
	{
		SHA256Managed sha256 = new SHA256Managed();
		byte[] hash = sha256.ComputeHash(Encoding.Unicode.GetBytes(password));
		byte[] key = new byte[16];
		byte[] iv = new byte[16];
		// Only the first 16 of the 32 SHA-256 bytes become the key, so the cipher runs with a
		// 128-bit key.
		Buffer.BlockCopy(hash, 0, key, 0, 16);
		if (decrypt)
		{
			return new RijndaelManaged().CreateDecryptor(key, iv);
		}
		return new RijndaelManaged().CreateEncryptor(key, iv);
	}

	public static string Encrypt(string text, string password)
	{
		byte[] bytes = Encoding.Unicode.GetBytes(text);
		string result;
		using (ICryptoTransform cryptoTransform = CreateTransform(password, false))
		{
			byte[] inArray = cryptoTransform.TransformFinalBlock(bytes, 0, bytes.Length);
			result = Convert.ToBase64String(inArray);
		}
		return result;
	}

	public static string Decrypt(string text, string password)
	{
		// Decrypt expects Base64 text from Encrypt made with the same password, and
		// FromBase64String throws FormatException on text that is not Base64.
		byte[] encrypted = Convert.FromBase64String(text);
		string result;
		using (ICryptoTransform cryptoTransform = CreateTransform(password, true))
		{
			byte[] bytes = cryptoTransform.TransformFinalBlock(encrypted, 0, encrypted.Length);
			result = Encoding.Unicode.GetString(bytes);
		}
		return result;
	}
}
