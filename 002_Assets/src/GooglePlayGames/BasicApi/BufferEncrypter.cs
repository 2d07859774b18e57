/*
 * Declares a callback that transforms a byte buffer, encrypting or decrypting by flag.
 */
namespace GooglePlayGames.BasicApi
{
	public delegate byte[] BufferEncrypter(bool encrypt, byte[] data);
}
