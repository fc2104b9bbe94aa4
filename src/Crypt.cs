using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

/// <summary>
/// Reversible text encryption of the save files: AES over UTF-8, written as Base64 text.
/// Decrypting text that this class did not write throws.
/// </summary>
public static class Crypt
{
	private static readonly byte[] Key = SHA256.HashData( Encoding.UTF8.GetBytes( "JigsawSaveData.Key" ) );
	private static readonly byte[] IV  = MD5.HashData( Encoding.UTF8.GetBytes( "JigsawSaveData.IV" ) );

	public static string Encrypt( string text )
	{
		using( Aes aes = Aes.Create() )
		{
			aes.Key = Key;
			byte[] data = Encoding.UTF8.GetBytes( text );
			return Convert.ToBase64String( aes.EncryptCbc( data, IV ) );
		}
	}

	public static string Decrypt( string text )
	{
		using( Aes aes = Aes.Create() )
		{
			aes.Key = Key;
			byte[] data = aes.DecryptCbc( Convert.FromBase64String( text ), IV );
			return Encoding.UTF8.GetString( data );
		}
	}
}
