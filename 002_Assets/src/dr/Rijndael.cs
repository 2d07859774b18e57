/*
 * Encrypts and decrypts byte arrays with AES in CBC mode. The key is derived per call from the
 * password and the stored salt, and the IV is fixed when the object is constructed. A wrong
 * password or corrupt input shows as a false return and no exception.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace dr
{
	//------------------------------------------------------------------------------------------------------------------
	// AES (Rijndael, 128-bit block) in CBC mode; the key is derived from a password and the salt, the IV is given.
	//------------------------------------------------------------------------------------------------------------------
	public class Rijndael
	{
		byte[] m_salt;
		byte[] m_iv;

		public Rijndael(string salt, string iv)
		{
			m_salt = Encoding.UTF8.GetBytes(salt);
			m_iv = new byte[16];
			// At most 16 bytes are copied, and a shorter IV string leaves the remaining bytes
			// zero.
			Array.Copy(Encoding.UTF8.GetBytes(iv), m_iv, Math.Min(16, iv.Length));
		}

		public bool Encrypt(byte[] data, string password, out byte[] result)
		{
			return Transform(data, password, true, out result);
		}

		public bool Decrypt(byte[] data, string password, out byte[] result)
		{
			return Transform(data, password, false, out result);
		}

		bool Transform(byte[] data, string password, bool encrypt, out byte[] result)
		{
			result = null;
			try {
				using (Aes aes = Aes.Create()) {
					// PBKDF2 gives a 32-byte key, so AES runs with a 256-bit key.
					aes.Key = Rfc2898DeriveBytes.Pbkdf2(password, m_salt, 1000, HashAlgorithmName.SHA1, 32);
					result = encrypt ? aes.EncryptCbc(data, m_iv) : aes.DecryptCbc(data, m_iv);
				}
				return true;
			} catch (CryptographicException) {
				return false;
			}
		}
	}
}
