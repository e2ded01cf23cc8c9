// A stand-in for the Windows Phone platform: ProtectedData, data protection for the app, with
// AES-GCM under a random key kept in the app's isolated store.

using System;
using Microsoft.Phone;

namespace System.Security.Cryptography
{
	/// <summary>
	/// Encrypts data so that only this app (holder of the key in its isolated store) can read it.
	/// The key is made on first use; the optional entropy must be given again to unprotect.
	/// Protected data: nonce, then authentication tag, then cipher text.
	/// </summary>
	public static class ProtectedData
	{
		private const string KEY_FILE = "__ProtectedDataKey";
		private const int KEY_SIZE = 32;
		private const int NONCE_SIZE = 12;
		private const int TAG_SIZE = 16;

		public static byte[] Protect(byte[] userData, byte[] optionalEntropy)
		{
			if (userData == null)
			{
				throw new ArgumentNullException("userData");
			}
			byte[] key = GetKey();
			byte[] result = new byte[NONCE_SIZE + TAG_SIZE + userData.Length];
			Span<byte> nonce = result.AsSpan(0, NONCE_SIZE);
			RandomNumberGenerator.Fill(nonce);
			using (AesGcm aes = new AesGcm(key, TAG_SIZE))
			{
				aes.Encrypt(nonce, userData, result.AsSpan(NONCE_SIZE + TAG_SIZE), result.AsSpan(NONCE_SIZE, TAG_SIZE), optionalEntropy);
			}
			return result;
		}

		/// <summary>
		/// Gives back the data Protect was given; throws CryptographicException when the data was
		/// changed, protected under another key or with other entropy.
		/// </summary>
		public static byte[] Unprotect(byte[] encryptedData, byte[] optionalEntropy)
		{
			if (encryptedData == null)
			{
				throw new ArgumentNullException("encryptedData");
			}
			if (encryptedData.Length < NONCE_SIZE + TAG_SIZE)
			{
				throw new CryptographicException("The data is not protected data.");
			}
			byte[] key = GetKey();
			byte[] result = new byte[encryptedData.Length - NONCE_SIZE - TAG_SIZE];
			using (AesGcm aes = new AesGcm(key, TAG_SIZE))
			{
				aes.Decrypt(encryptedData.AsSpan(0, NONCE_SIZE), encryptedData.AsSpan(NONCE_SIZE + TAG_SIZE), encryptedData.AsSpan(NONCE_SIZE, TAG_SIZE), result, optionalEntropy);
			}
			return result;
		}

		/// <summary>
		/// The app's key, read from the store each time (the store may have been cleared, or the
		/// other process may have made it); made and stored when absent.
		/// </summary>
		private static byte[] GetKey()
		{
			return PhoneStore.Locked(() =>
			{
				byte[] key = PhoneStore.ReadBytes(KEY_FILE);
				if (key == null || key.Length != KEY_SIZE)
				{
					key = RandomNumberGenerator.GetBytes(KEY_SIZE);
					PhoneStore.WriteBytes(KEY_FILE, key);
				}
				return key;
			});
		}
	}
}
