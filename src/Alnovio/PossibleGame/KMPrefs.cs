/*
 * Wraps Unity PlayerPrefs so that both key and value are stored as Base64 DES ciphertext, with
 * plain pass-through methods for entries that must stay readable. Every typed getter and setter
 * encrypts the caller's key the same way, so a value written by SetInt or SetBool is found later
 * only through the matching encrypting getter. Ints and bools are stored as text and parsed back
 * after decryption, and each setter calls PlayerPrefs.Save.
 */
using UnityEngine;
using System.Security.Cryptography;
using System;
using System.Text;
using System.IO;

namespace Alnovio.PossibleGame{

	public class KMPrefs{

		/// <summary>
		/// DES takes only an 8-byte key, so this text must encode to exactly 8 ASCII bytes;
		/// changing it makes every stored entry unreachable, since entries are looked up by their
		/// ciphertext.
		/// </summary>
		private static string PRIVATE_KEY = "CHANGEME";
		static UTF8Encoding utf8;
		byte[] m_Key;
		byte[] m_Vector;

		public void Start(){
			utf8 = new UTF8Encoding();
			m_Key = utf8.GetBytes("KEY_PLACEHOLDER");
			m_Vector = utf8.GetBytes("IV_PLACEHOLDER");
		}

		public static void DeleteKey(string key) {
			PlayerPrefs.DeleteKey(EncryptDES (key));
		}

		public static string GetString(string key) {
			// Returns empty when nothing is stored under the encrypted key, so a missing entry
			// never reaches DecryptDES.
			if(PlayerPrefs.GetString(EncryptDES(key), string.Empty).Equals(string.Empty))
				return string.Empty;
			else
				return DecryptDES(PlayerPrefs.GetString(EncryptDES(key), string.Empty));
		}

		public static string GetStringWithoutDecryption(string key) {
			if(PlayerPrefs.GetString(key, string.Empty).Equals(string.Empty))
				return string.Empty;
			else
				return PlayerPrefs.GetString(key, string.Empty);
		}

		public static void SetString(string key, string val) {
			PlayerPrefs.SetString(EncryptDES (key), EncryptDES (val));
			PlayerPrefs.Save ();
		}

		public static void SetStringWithoutEncryption(string key, string val) {
			PlayerPrefs.SetString(key, val);
			PlayerPrefs.Save ();
		}

		public static int GetInt(string key) {
			// A missing entry gives 0; a stored value that does not decrypt to an integer makes
			// int.Parse throw.
			if (PlayerPrefs.GetString(EncryptDES(key)) != null && PlayerPrefs.GetString(EncryptDES(key)) != string.Empty)
				return int.Parse(DecryptDES(PlayerPrefs.GetString(EncryptDES(key))));
			else
				return 0;
		}

		public static int GetInt(string key, int num) {
			if (PlayerPrefs.GetString(EncryptDES(key)) != null && PlayerPrefs.GetString(EncryptDES(key)) != string.Empty)
				return int.Parse(DecryptDES(PlayerPrefs.GetString(EncryptDES(key))));
			else
				return num;
		}

		public static void SetInt(string key, int val) {
			// Stores the int as its decimal text, e.g. 42 becomes "42" before encryption.
			PlayerPrefs.SetString(EncryptDES (key), EncryptDES (val + string.Empty));
			PlayerPrefs.Save ();
		}

		public static bool GetBool(string key) {
			if (PlayerPrefs.GetString(EncryptDES(key)) == string.Empty)
				return false;
			// SetBool stores "True" or "False", which bool.Parse reads back.
			return bool.Parse(DecryptDES(PlayerPrefs.GetString(EncryptDES(key))));
		}

		public static void SetBool(string key, bool val) {
			PlayerPrefs.SetString(EncryptDES (key), EncryptDES (val + string.Empty));
			PlayerPrefs.Save ();
		}

		public static bool HasKey(string key){
			string encryptedKey = EncryptDES(key);
			if (PlayerPrefs.HasKey (encryptedKey)) {
				return true;

			} else{
				return false;
			}

		}

		private static string DecryptDES(string encryptedString) {
			using (DESCryptoServiceProvider des = new DESCryptoServiceProvider()) {
			des.Mode = CipherMode.ECB;
			des.Padding = PaddingMode.PKCS7;
			des.Key = System.Text.Encoding.ASCII.GetBytes(PRIVATE_KEY);

			using (MemoryStream ms = new MemoryStream(Convert.FromBase64String(encryptedString))) {
				using (CryptoStream decStream = new CryptoStream(ms, des.CreateDecryptor(), CryptoStreamMode.Read)) {
					using (StreamReader sr = new StreamReader(decStream, Encoding.Default))
						return sr.ReadToEnd();
				}
			}
			}
		}

		/// <summary>
		/// ECB with no IV makes the output depend only on the input, so the same key always yields
		/// the same ciphertext, which every lookup relies on. With 8-byte blocks and PKCS7 padding,
		/// "42" pads to 8 bytes and Base64 gives 12 characters.
		/// </summary>
		private static string EncryptDES(string plainText) {
			using (DESCryptoServiceProvider des = new DESCryptoServiceProvider()) {
			des.Mode = CipherMode.ECB;
			des.Padding = PaddingMode.PKCS7;
			des.Key = System.Text.Encoding.ASCII.GetBytes(PRIVATE_KEY);
			using (MemoryStream ms = new MemoryStream()) {
				using (CryptoStream encStream = new CryptoStream(ms, des.CreateEncryptor(), CryptoStreamMode.Write)) {
					byte[] bytes = Encoding.Default.GetBytes(plainText);

					encStream.Write(bytes, 0, bytes.Length);
					encStream.FlushFinalBlock();
					return Convert.ToBase64String(ms.ToArray());
				}
			}
			}
		}
	}
}
