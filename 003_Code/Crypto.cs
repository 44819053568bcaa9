/*
 * Wraps TripleDES from the .NET cryptography library for byte arrays, ASCII strings and
 * binary-serialized objects, using base64 as the text form of the ciphertext. Encrypt and Decrypt
 * do the actual work; every other public method converts to or from them. EncryptObject and
 * DecryptObject add BinaryFormatter serialization on top. Keys and IVs travel as base64 strings
 * and are either supplied by the caller or, in the NotSecure pair, generated on each call and
 * placed inside the output string. Because of that, the NotSecure pair gives a different string
 * for the same input each time.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;
using System.Text;

namespace Landetor.SPF.LicenseManager
{
    internal class Crypto
    {
        /// <summary>
        /// Creates a fresh random key and IV. With the default 24-byte key and 8-byte IV, the
        /// returned strings are 32 and 12 base64 characters long, and DecryptStringNotSecure
        /// depends on exactly these lengths.
        /// </summary>
        public static string GenerateKey(out string rstrIV)
        {
            var objCrypto = (TripleDESCryptoServiceProvider) TripleDES.Create();
            rstrIV = Convert.ToBase64String(objCrypto.IV);
            return Convert.ToBase64String(objCrypto.Key);
        }

        /// <summary>
        /// Reads the whole input into one buffer and writes it through an encryptor with the
        /// provider's default CBC mode and PKCS7 padding. The output is the input length rounded up
        /// to the next multiple of 8, plus a full extra block when it is already a multiple: 5
        /// bytes give 8, and 8 bytes give 16.
        /// </summary>
        public static byte[] Encrypt(byte[] vabytInput, string vstrKey, string vstrIV)
        {
            using (var msInput = new MemoryStream(vabytInput))
            using (var msOutput = new MemoryStream())
            {
                var crypto = new TripleDESCryptoServiceProvider();

                crypto.Key = Convert.FromBase64String(vstrKey);
                crypto.IV = Convert.FromBase64String(vstrIV);

                var transform = crypto.CreateEncryptor();

                using (var csEncrypt = new CryptoStream(msOutput, transform, CryptoStreamMode.Write))
                {
                    var bytData = new byte[msInput.Length];
                    msInput.Read(bytData, 0, bytData.Length);
                    csEncrypt.Write(bytData, 0, bytData.Length);
                    // Closing the CryptoStream writes the final padded block, so reading msOutput
                    // before this would lose it. ToArray still works on a closed MemoryStream.
                    csEncrypt.Close();
                    msInput.Close();
                    return msOutput.ToArray();
                }
            }
        }

        /// <summary>
        /// Streams the ciphertext through the decryptor into a new buffer. The key and IV must be
        /// the same pair Encrypt used.
        /// </summary>
        public static byte[] Decrypt(byte[] vabytEncrypted, string vstrKey, string vstrIV)
        {
            var crypto = new TripleDESCryptoServiceProvider();

            crypto.Key = Convert.FromBase64String(vstrKey);
            crypto.IV = Convert.FromBase64String(vstrIV);

            using (var msInput = new MemoryStream(vabytEncrypted))
            {
                var transform = crypto.CreateDecryptor();

                using (var csDecrypt = new CryptoStream(msInput, transform, CryptoStreamMode.Read))
                {
                    using (var msOutput = new MemoryStream())
                    {
                        csDecrypt.CopyTo(msOutput);

                        return msOutput.ToArray();
                    }
                }
            }
        }

        /// <summary>
        /// Characters outside ASCII are encoded as '?' and come back as '?' from DecryptString.
        /// </summary>
        public static string EncryptString(string vstrInputString, string vstrKey, string vstrIV)
        {
            var ASCIIEncoding = Encoding.ASCII;
            var bytIn = ASCIIEncoding.GetBytes(vstrInputString);
            return Convert.ToBase64String(Encrypt(bytIn, vstrKey, vstrIV));
        }

        public static string DecryptString(string vstrEncryptedString, string vstrKey, string vstrIV)
        {
            // Line breaks and surrounding whitespace are removed first, so base64 text that was
            // wrapped or padded with spaces still decodes.
            vstrEncryptedString = vstrEncryptedString.Replace(Environment.NewLine, string.Empty).Trim();
            var bytEncrypted = Convert.FromBase64String(vstrEncryptedString);
            return Encoding.ASCII.GetString(Decrypt(bytEncrypted, vstrKey, vstrIV));
        }


        public static string EncryptAsString(byte[] vabytInput, string vstrKey, string vstrIV)
        {
            return Convert.ToBase64String(Encrypt(vabytInput, vstrKey, vstrIV));
        }

        /// <summary>
        /// Decodes the base64 text and returns the decrypted bytes, not a string.
        /// </summary>
        public static byte[] DecryptAsString(string vstrEncryptedString, string vstrKey, string vstrIV)
        {
            var bytEncrypted = Convert.FromBase64String(vstrEncryptedString);
            return Decrypt(bytEncrypted, vstrKey, vstrIV);
        }

        public static string EncryptObject(object objObject, string vstrKey, string vstrIV)
        {
            using (var stream = SerializeBinary(objObject))
            {
                return EncryptAsString(stream.ToArray(), vstrKey, vstrIV);
            }
        }

        /// <summary>
        /// Reverses EncryptObject: base64 is decoded, then decrypted, then deserialized. The caller
        /// casts the returned object to the expected type.
        /// </summary>
        public static object DecryptObject(string vstrEncryptedObject, string vstrKey, string vstrIV)
        {
            using (
                var stream =
                    new MemoryStream(DecryptAsString(vstrEncryptedObject, vstrKey, vstrIV)))
            {
                return DeSerializeBinary(stream);
            }
        }

        /// <summary>
        /// The output is key + ciphertext + IV, each in base64. For example, a 5-character input
        /// encrypts to one 8-byte block, which is 12 base64 characters, so the result is 32 + 12 +
        /// 12 = 56 characters.
        /// </summary>
        public static string EncryptStringNotSecure(string vstrInputString)
        {
            string strIV;

            var strKey = GenerateKey(out strIV);
            // The key and IV strings are pinned so their characters stay at one address and can be
            // overwritten with zeros after use. Length*2 counts UTF-16 bytes, for example 64 bytes
            // for the 32-character key.
            var pinnedKey = GCHandle.Alloc(strKey, GCHandleType.Pinned);
            var pinnedIV = GCHandle.Alloc(strIV, GCHandleType.Pinned);

            var ASCIIEncoding = Encoding.ASCII;
            var bytIn = ASCIIEncoding.GetBytes(vstrInputString);

            var sb = strKey + Convert.ToBase64String(Encrypt(bytIn, strKey, strIV)) + strIV;

            NativeMethods.ZeroMemory(pinnedKey.AddrOfPinnedObject(), strKey.Length*2);
            NativeMethods.ZeroMemory(pinnedIV.AddrOfPinnedObject(), strIV.Length*2);
            pinnedKey.Free();
            pinnedIV.Free();

            return sb;
        }

        public static string DecryptStringNotSecure(string vstrEncryptedString)
        {
            // Splits the input by the fixed sizes from GenerateKey: the last 12 characters are the
            // IV, the first 32 are the key, and the ciphertext lies between them. For a
            // 56-character input that is Substring(32, 12). An input shorter than 44 characters
            // makes Substring throw.
            var strIV = vstrEncryptedString.Substring(vstrEncryptedString.Length - 12);
            var strKey = vstrEncryptedString.Substring(0, 32);
            var pinnedKey = GCHandle.Alloc(strKey, GCHandleType.Pinned);
            var pinnedIV = GCHandle.Alloc(strIV, GCHandleType.Pinned);

            var encryptedString = vstrEncryptedString.Substring(32, vstrEncryptedString.Length - 44);
            var bytEncrypted = Convert.FromBase64String(encryptedString);

            var unencryptedString = Encoding.ASCII.GetString(Decrypt(bytEncrypted, strKey, strIV));

            NativeMethods.ZeroMemory(pinnedKey.AddrOfPinnedObject(), strKey.Length*2);
            NativeMethods.ZeroMemory(pinnedIV.AddrOfPinnedObject(), strIV.Length*2);
            pinnedKey.Free();
            pinnedIV.Free();

            return unencryptedString;
        }

        /// <summary>
        /// Leaves the stream positioned at its end. EncryptObject only calls ToArray, which ignores
        /// the position.
        /// </summary>
        private static MemoryStream SerializeBinary(object objObject)
        {
            var formatter = new BinaryFormatter();
            var memStream = new MemoryStream();
            formatter.Serialize(memStream, objObject);
            return memStream;
        }

        private static object DeSerializeBinary(MemoryStream memStream)
        {
            // Rewinds before reading so that a stream handed over after being written is not read
            // from its end. The stream passed in is closed here.
            memStream.Position = 0;
            var formatter = new BinaryFormatter();
            var objObject = formatter.Deserialize(memStream);
            memStream.Close();
            return objObject;
        }
    }
}
