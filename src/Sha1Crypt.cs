/*
 * Hashes a string with SHA-1 and returns the 20-byte digest as 40 lowercase hex digits, two per
 * byte, e.g. 0x0a becomes "0a"; ASCII encoding turns any non-ASCII character into '?' before
 * hashing.
 */
using UnityEngine;
using System.IO;
using System.Text;
using System.Security.Cryptography;
using Alnovio.PossibleGame;

public class Sha1Crypt
{
	public Sha1Crypt ()
	{

	}

	public static string sha1Encrypt(string s)
	{
		byte[] strByte = System.Text.Encoding.ASCII.GetBytes(s);

		SHA1 sha1 = SHA1.Create();
		byte[] hashBytes = sha1.ComputeHash(strByte);

		L.debug ("SHA2 VALUE", HexStringFromBytes(hashBytes));

		return HexStringFromBytes(hashBytes);
	}

	private static string HexStringFromBytes(byte[] bytes)
	{
		var sb = new StringBuilder();
		foreach (byte b in bytes)
		{
			var hex = b.ToString("x2");
			sb.Append(hex);
		}
		return sb.ToString();
	}


}
