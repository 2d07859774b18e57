/*
 * Checks a store purchase receipt given as JSON. CheckABV parses the outer object and then its
 * originalJson field as a second object. It requires the seven outer fields and the five signed
 * fields to agree. It then verifies the signature field against the raw originalJson using RSA
 * over a SHA-1 hash. The public key comes from GetKey, which XOR-decodes the hex constant with k.
 * GetRsaParameters_2048_Bit_PKCS1_v1_5 then cuts the modulus and exponent out of those bytes at
 * fixed offsets. Missing fields or mismatches return false, but Base64 and RSA errors are not
 * caught and reach the caller.
 */
using UnityEngine;
using System.Security.Cryptography;
using System.Text;
using System;
using dr;

public static class ABV
{
	const string k = "L3-M<39q";

	const string hash = "ENCODED_STORE_PUBLIC_KEY_PLACEHOLDER";
	/// <summary>
	/// Reads the 256-byte modulus from offset 33 and the 3-byte exponent from offset 291 (33 + 256
	/// + 2), so publicKey must hold at least 294 bytes or the copy loops throw
	/// IndexOutOfRangeException.
	/// </summary>
	static RSAParameters GetRsaParameters_2048_Bit_PKCS1_v1_5(byte[] publicKey)
	{
		RSAParameters rsaParameters = new RSAParameters();
		// Modulus, exponent

		int modulusStartIndex = 33;
		int modulusSizeInBytes = 256;
		int exponentStartIndex = modulusStartIndex + modulusSizeInBytes + 2;
		int exponentSizeInBytes = 3;
		
		byte[] modulus = new byte[modulusSizeInBytes];
		for (int i = 0; i < modulusSizeInBytes; i++)
		{
			modulus[i] = publicKey[modulusStartIndex + i];
		}
		
		byte[] exponent = new byte[exponentSizeInBytes];
		for (int i = 0; i < exponentSizeInBytes; i++)
		{
			exponent[i] = publicKey[exponentStartIndex + i];
		}
		
		rsaParameters.Modulus = modulus;
		rsaParameters.Exponent = exponent;
		
		return rsaParameters;
	}
		
	/// <summary>
	/// Hashes data with SHA-1 and checks signature as a PKCS#1 v1.5 signature over that digest,
	/// returning false on mismatch.
	/// </summary>
	static bool VerifySignature_2048_Bit_PKCS1_v1_5(byte[] data, byte[] signature, byte[] publicKey)
	{
		SHA1 sha = SHA1.Create();
		byte[] hash = sha.ComputeHash(data);
		
		RSAParameters rsaParameters = GetRsaParameters_2048_Bit_PKCS1_v1_5(publicKey);
		RSACryptoServiceProvider rsaCryptoServiceProvider = new RSACryptoServiceProvider(2048);
		rsaCryptoServiceProvider.ImportParameters(rsaParameters);
		
		RSAPKCS1SignatureDeformatter signatureDeformatter = new RSAPKCS1SignatureDeformatter(rsaCryptoServiceProvider);
		signatureDeformatter.SetHashAlgorithm("SHA1");
		return signatureDeformatter.VerifySignature(hash, signature);
	}
	
	public static bool CheckABV(string sjson)
	{
		var json = JsonData.ParseJson(sjson);
		if(!json || !json.isObject) return false;
		
		string sku, packageName, originalJson, signature, developerPayload;
		long purchaseTime;
		string orderId;
		// Every one of the seven fields must be present with the right type (purchaseTime as a
		// long); any miss rejects the receipt.
		if(!json.GetString("sku", out sku) || !json.GetString("packageName", out packageName) || !json.GetString("originalJson", out originalJson) || !json.GetString("signature", out signature) || !json.GetString("developerPayload", out developerPayload) || !json.GetLong("purchaseTime", out purchaseTime) || !json.GetString("orderId", out orderId)) return false;
		
		json = JsonData.ParseJson(originalJson);
		if(!json || !json.isObject) return false;
		
		string productID, productPackageName, productDeveloperPayload;
		long productPurchaseTime;
		string productOrderId;
		if(!json.GetString("productId", out productID) || !json.GetString("packageName", out productPackageName) || !json.GetLong("purchaseTime", out productPurchaseTime) || !json.GetString("developerPayload", out productDeveloperPayload) || !json.GetString("orderId", out productOrderId)) return false;
		// Each unsigned outer value must equal its counterpart inside the signed originalJson, so
		// callers can rely on the outer fields only after this passes.
		if(sku != productID) return false;
		if(packageName != productPackageName) return false;
		if(developerPayload != productDeveloperPayload) return false;
		if(orderId != productOrderId) return false;
		if(purchaseTime != productPurchaseTime) return false;
		
		var actualHash = GetKey(hash, k);
		// The signature covers the exact UTF-8 bytes of originalJson as received, so the string
		// must not be re-serialized before this step.
		var data = Encoding.UTF8.GetBytes(originalJson);
		var sig = Convert.FromBase64String(signature);
		var pubKey = Convert.FromBase64String(actualHash);
		return VerifySignature_2048_Bit_PKCS1_v1_5(data, sig, pubKey);
	}
	
	/// <summary>
	/// Turns each two hex digits into one char and XORs it with a char of k; an odd-length input or
	/// a non-hex pair returns an empty string.
	/// </summary>
	static string GetKey(string storeKey, string k)
	{
		if ((storeKey.Length & 1) == 1)
		{
			return string.Empty;
		}
		try
		{
			string result = string.Empty;
			int index = 0;
			int keyIndex = 0;
			while (index < storeKey.Length)
			{
				string pair = storeKey.Substring(index, 2);
				char encoded = (char) int.Parse(pair, System.Globalization.NumberStyles.HexNumber);
				// keyIndex & 7 equals keyIndex % 8 for non-negative values, so only the first
				// eight chars of k are used; the tenth pair (keyIndex 9) uses k[1].
				char keyChar = k[keyIndex & 7];
				result = result + ((char) (encoded ^ keyChar));
				index += 2;
				keyIndex++;
			}
			return result;
		}
		catch (Exception)
		{
			return string.Empty;
		}
	}
}
