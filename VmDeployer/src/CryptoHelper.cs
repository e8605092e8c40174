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
		SHA256Managed sHA256Managed = new SHA256Managed();
		byte[] array = sHA256Managed.ComputeHash(Encoding.Unicode.GetBytes(password));
		byte[] array2 = new byte[16];
		byte[] array3 = new byte[16];
		Buffer.BlockCopy(array, 0, array2, 0, 16);
		if (decrypt)
		{
			return new RijndaelManaged().CreateDecryptor(array2, array3);
		}
		return new RijndaelManaged().CreateEncryptor(array2, array3);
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
		byte[] array = Convert.FromBase64String(text);
		string result;
		using (ICryptoTransform cryptoTransform = CreateTransform(password, true))
		{
			byte[] bytes = cryptoTransform.TransformFinalBlock(array, 0, array.Length);
			result = Encoding.Unicode.GetString(bytes);
		}
		return result;
	}
}
