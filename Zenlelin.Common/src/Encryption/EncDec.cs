/*
 * Turns strings into Base64 ciphertext and back with symmetric ciphers keyed from a
 * caller-supplied string. Encrypt and Decrypt pair AES with a SHA-256-derived key, while
 * EncryptNotFIPS and DecryptNotFIPS pair TripleDES with an MD5-derived key. Both pairs UTF-8
 * encode the plaintext, use ECB mode with PKCS7 padding and no IV, and Base64 the output. Decrypt
 * tries AES first and, when that transform throws a CryptographicException, retries the same input
 * through DecryptNotFIPS with the same key and hashing flag.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Zenlelin.Common.Encryption
{
    public class EncDec
    {
        //AES(Advanced Encryption Standard)
        public static string Encrypt(string toEncrypt, bool useHashing, string securityKey)
        {
            byte[] keyArray;
            byte[] toEncryptArray = Encoding.UTF8.GetBytes(toEncrypt);
            string key = securityKey;

            // With hashing on, SHA-256 always yields 32 bytes, which gives an AES-256 key whatever
            // the secret's length. Without hashing, the raw UTF-8 bytes must already be 16, 24 or
            // 32 bytes long, or setting Key throws.
            if (useHashing)
            {
                SHA256CryptoServiceProvider shaCrypto = new SHA256CryptoServiceProvider();
                keyArray = shaCrypto.ComputeHash(Encoding.UTF8.GetBytes(key));
                shaCrypto.Clear();
            }
            else
            {
                keyArray = Encoding.UTF8.GetBytes(key);
            }

            AesCryptoServiceProvider aesCsp = new AesCryptoServiceProvider()
            {
                Key = keyArray,
                Mode = CipherMode.ECB,
                Padding = PaddingMode.PKCS7
            };

            // TransformFinalBlock processes the whole message in one call. PKCS7 always adds 1 to
            // 16 bytes, so a 5-byte input becomes one 16-byte block, which encodes to 24 Base64
            // characters.
            byte[] result = aesCsp.CreateEncryptor().TransformFinalBlock(toEncryptArray, 0, toEncryptArray.Length);

            aesCsp.Clear();
            return Convert.ToBase64String(result, 0, result.Length);
        }

        // MD5CryptoServiceProvider is not supported when "FIPS 140-2 Compliance" is enabled.
        public static string EncryptNotFIPS(string toEncrypt, bool useHashing, string securityKey)
        {
            byte[] keyArray;
            byte[] toEncryptArray = Encoding.UTF8.GetBytes(toEncrypt);
            string key = securityKey;

            // MD5 yields 16 bytes, which TripleDES accepts as a 128-bit key. An unhashed key must
            // already be 16 or 24 bytes long.
            if (useHashing)
            {
                MD5CryptoServiceProvider md5Crypto = new MD5CryptoServiceProvider();
                keyArray = md5Crypto.ComputeHash(Encoding.UTF8.GetBytes(key));
                md5Crypto.Clear();
            }
            else
            {
                keyArray = Encoding.UTF8.GetBytes(key);
            }

            TripleDESCryptoServiceProvider tdes = new TripleDESCryptoServiceProvider
            {
                Key = keyArray,
                Mode = CipherMode.ECB,
                Padding = PaddingMode.PKCS7
            };

            // TripleDES works in 8-byte blocks, so a 5-byte input pads to 8 bytes and encodes to
            // 12 Base64 characters.
            byte[] result = tdes.CreateEncryptor().TransformFinalBlock(toEncryptArray, 0, toEncryptArray.Length);

            tdes.Clear();
            return Convert.ToBase64String(result, 0, result.Length);
        }

        public static string DecryptNotFIPS(string cipherString, bool useHashing, string SecurityKey)
        {
            byte[] keyArray;
            // Base64 decoding runs before any key work, so malformed input throws FormatException
            // here whatever the key.
            byte[] toEncryptArray = Convert.FromBase64String(cipherString);
            string key = SecurityKey;

            if (useHashing)
            {
                MD5CryptoServiceProvider md5Crypto = new MD5CryptoServiceProvider();
                keyArray = md5Crypto.ComputeHash(Encoding.UTF8.GetBytes(key));
                md5Crypto.Clear();
            }
            else
            {
                keyArray = Encoding.UTF8.GetBytes(key);
            }

            TripleDESCryptoServiceProvider tdes = new TripleDESCryptoServiceProvider
            {
                Key = keyArray,
                Mode = CipherMode.ECB,
                Padding = PaddingMode.PKCS7
            };

            byte[] result = tdes.CreateDecryptor().TransformFinalBlock(toEncryptArray, 0, toEncryptArray.Length);

            tdes.Clear();
            // The decrypted bytes are read back as UTF-8, matching how EncryptNotFIPS encoded the
            // plaintext.
            return Encoding.UTF8.GetString(result);
        }

        public static string Decrypt(string cipherString, bool useHashing, string SecurityKey)
        {
            byte[] keyArray;
            byte[] toEncryptArray = Convert.FromBase64String(cipherString);
            string key = SecurityKey;

            if (useHashing)
            {
                SHA256CryptoServiceProvider shaCrypto = new SHA256CryptoServiceProvider();
                keyArray = shaCrypto.ComputeHash(Encoding.UTF8.GetBytes(key));
                shaCrypto.Clear();
            }
            else
            {
                keyArray = Encoding.UTF8.GetBytes(key);
            }

            // This uses the same key derivation, mode and padding as Encrypt, which is what lets
            // it reverse that method's output.
            AesCryptoServiceProvider tdes = new AesCryptoServiceProvider();
            tdes.Key = keyArray;
            tdes.Mode = CipherMode.ECB;
            tdes.Padding = PaddingMode.PKCS7;

            ICryptoTransform cTransform = tdes.CreateDecryptor();

            byte[] result;

            // A wrong key usually fails the PKCS7 padding check here, and a ciphertext that is not
            // a whole number of 16-byte blocks also throws; an 8-byte TripleDES ciphertext is one
            // such case. Either failure reruns the input through DecryptNotFIPS, and any exception
            // from that call reaches the caller.
            try
            {
                result = cTransform.TransformFinalBlock(toEncryptArray, 0, toEncryptArray.Length);
            }
            catch (CryptographicException)
            {
                return DecryptNotFIPS(cipherString, useHashing, SecurityKey);
            }

            tdes.Clear();
            return Encoding.UTF8.GetString(result);
        }
    }
}
