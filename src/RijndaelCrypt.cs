using UnityEngine;
using System;
using System.Security.Cryptography;
using System.IO;
using System.Text;

/// <summary>
/// Not a MonoBehaviour, so Awake only runs when something calls it directly.
/// </summary>
public class RijndaelCrypt 
{
	
	public static RijndaelCrypt instance;

	public void Awake(){
		instance = this;
	}

	public void SampleData(){

		string original = "HELLO WORLD!";

		using (RijndaelManaged myRijndael = new RijndaelManaged()) {
			UTF8Encoding encoding = new UTF8Encoding();

			// Encrypt the string to an array of bytes. 

			byte[] key = encoding.GetBytes("KEY_PLACEHOLDER");
			byte[] iv = encoding.GetBytes("IV_PLACEHOLDER");
			byte[] encrypted = EncryptStringToBytes(original, key, iv);
			// Decrypt the bytes to a string. 
			string roundtrip = DecryptStringFromBytes(encrypted, key, iv);
			//Display the original data and the decrypted data. 
			Debug.Log("Original: " + original);
			Debug.Log("Encrypted: " + System.Convert.ToBase64String(encrypted));
			Debug.Log("Roundtrip: " + roundtrip);

		}

	}

	public byte[] EncryptStringToBytes(string plainText, byte[] Key, byte[] IV)
	{
		// Empty plaintext is rejected with ArgumentNullException just like null.
		if (plainText == null || plainText.Length <= 0)
		{
			throw new ArgumentNullException("plainText");
		}
		if (Key == null || Key.Length <= 0)
		{
			throw new ArgumentNullException("Key");
		}
		if (IV == null || IV.Length <= 0)
		{
			throw new ArgumentNullException("IV");
		}
		byte[] encrypted;
		// Create an RijndaelManaged object
		// with the specified key and IV. 
		using (RijndaelManaged rijAlg = new RijndaelManaged())
		{
			rijAlg.Key = Key;
			// IV is assigned after BlockSize because changing the block size discards any IV
			// already set. At 256 bits, the IV must be 32 bytes.
			rijAlg.BlockSize = 256;
			rijAlg.Mode = CipherMode.CBC;
			// Zero padding rounds the output up to 32-byte blocks, so 12 bytes of text give 32
			// bytes. Decryption cannot tell padding from real trailing zeros.
			rijAlg.Padding = PaddingMode.Zeros;
			rijAlg.IV = IV;

			// Create an encryptor to perform the stream transform.
			ICryptoTransform encryptor = rijAlg.CreateEncryptor(rijAlg.Key, rijAlg.IV);

			// Create the streams used for encryption. 
			using (MemoryStream msEncrypt = new MemoryStream())
			{
				using(CryptoStream csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
				{
					using (StreamWriter swEncrypt = new StreamWriter(csEncrypt))
					{
						//Write all data to the stream.
						swEncrypt.Write(plainText);
					}
					// Read only after the writer is disposed. Disposing it closes the
					// CryptoStream, which writes the final block; MemoryStream.ToArray still works
					// after close.
					encrypted = msEncrypt.ToArray();
				}
			}
		}
		// Return the encrypted bytes from the memory stream. 
		return encrypted;
	}
	public string DecryptStringFromBytes(byte[] cipherText, byte[] Key, byte[] IV)
	{
		// Check arguments. 
		if (cipherText == null || cipherText.Length <= 0)
		{
			throw new ArgumentNullException("cipherText");
		}
		if (Key == null || Key.Length <= 0)
		{
			throw new ArgumentNullException("Key");
		}
		if (IV == null || IV.Length <= 0)
		{
			throw new ArgumentNullException("IV");
		}
		// Declare the string used to hold 
		// the decrypted text. 
		string plaintext = null;

		// Create an RijndaelManaged object 
		// with the specified key and IV. 
		using (RijndaelManaged rijAlg = new RijndaelManaged())
		{
			//Settings
			rijAlg.Key = Key;
			rijAlg.BlockSize = 256;
			rijAlg.Mode = CipherMode.CBC;
			rijAlg.Padding = PaddingMode.Zeros;
			rijAlg.IV = IV;

			// Create a decrytor to perform the stream transform.
			ICryptoTransform decryptor = rijAlg.CreateDecryptor(rijAlg.Key, rijAlg.IV);

			// Create the streams used for decryption. 
			using (MemoryStream msDecrypt = new MemoryStream(cipherText))
			{
				using (CryptoStream csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
				{
					using (StreamReader srDecrypt = new StreamReader(csDecrypt))
					{

						// Read the decrypted bytes from the decrypting stream
						// and place them in a string.
						plaintext = srDecrypt.ReadToEnd().TrimEnd('\0');
					}
				}
			}

		}
		return plaintext;
	}
}
