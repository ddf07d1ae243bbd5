using System;
using System.Text;
using System.Security.Cryptography;
using System.IO;

namespace BackgroundSwitcher
{
    // Encryption using Symmetric Cryptography
    public class EncryptionProvider
    {

        /// <summary>
        /// Only the DES, RC2 and Rijndael values are handled by CreateSymmetricAlgorithm; any other
        /// value makes it return null and the encrypt or decrypt call then fails.
        /// </summary>
        public enum SymmProvEnum : int { DES = 0, RC2 = 1, Rijndael = 2 };
        #region Private Field
        /// <summary>
        /// Used by the overloads that take no key or IV; changing this or _private_key makes
        /// strings encrypted earlier undecryptable.
        /// </summary>
        private static readonly byte[] _init_vector = { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15 };
        private static readonly byte[] _private_key = { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15, 16 };
        #endregion


        #region Constructors

        /// <summary>
        /// All members are static, so no instances are created.
        /// </summary>
        private EncryptionProvider()
        {
        }

        #endregion
        //Encrypt the string


        /// <summary>
        /// Encrypts a string to a Base64-encoded encrypted string
        /// </summary>
        /// <param name="source">String to encrypt</param>
        /// <returns>Base64-encoded encrypted string</returns>
        public static string EncryptString( string source )
        {
            // Must match DecryptString(string): same key, IV and RC2, or the text will not
            // round-trip.
            return EncryptString( source, _init_vector, _private_key, SymmProvEnum.RC2 );
        }

        /// <summary>
        /// Encrypts a string to a Base64-encoded encrypted string using a given encryption key
        /// </summary>
        /// <param name="source">String to encrypt</param>
        /// <param name="initVector">Initialization vector</param>
        /// <param name="privateKey">Private key</param>
        /// <returns>Base64-encoded encrypted string</returns>
        public static string EncryptString( string source, byte[] initVector, byte[] privateKey )
        {
            return EncryptString( source, initVector, privateKey, SymmProvEnum.RC2 );
        }

        /// <summary>
        /// Encrypts a string to a Base64-encoded encrypted string using a given encryption key and cryptography provider
        /// </summary>
        /// <param name="source">String to encrypt</param>
        /// <param name="initVector">Initialization vector</param>
        /// <param name="privateKey">Private key</param>
        /// <param name="encryptionProvider">Symmetric cryptography provider to use for encyption</param>
        /// <returns>Base64-encoded encrypted string</returns>
        public static string EncryptString( string source, byte[] initVector, byte[] privateKey, SymmProvEnum encryptionProvider )
        {
            UTF8Encoding utf8Encoder = new UTF8Encoding();
            byte[] inputBuffer = utf8Encoder.GetBytes( source );
            MemoryStream memStream = new MemoryStream();
            // The key and IV sizes must suit the chosen algorithm, or CreateEncryptor throws.
            using (CryptoStream cryptStream = new CryptoStream( memStream, CreateSymmetricAlgorithm( encryptionProvider ).CreateEncryptor( privateKey, initVector ), CryptoStreamMode.Write ))
            {
                cryptStream.Write( inputBuffer, 0, inputBuffer.Length );
                // Writes the final padded block. For RC2's 8-byte blocks, 5 UTF-8 bytes become 8
                // cipher bytes, or 12 Base64 characters. An empty string still yields one 8-byte
                // block.
                cryptStream.FlushFinalBlock();
            }

            // MemoryStream.ToArray still works after disposing the CryptoStream has closed
            // memStream.
            return Convert.ToBase64String( memStream.ToArray() );
        }

        #region Decryption



        /// <summary>
        /// Decrypts a Base64-encoded encrypted string into plain-text
        /// </summary>
        /// <param name="source">Base64-encoded encrypted string to decrypt</param>
        /// <returns>Decrypted plain-text string</returns>
        public static string DecryptString( string source )
        {
            return DecryptString( source, _init_vector, _private_key, SymmProvEnum.RC2 );
        }

        /// <summary>
        /// Decrypts a Base64-encoded encrypted string into plain-text using a given encryption key
        /// </summary>
        /// <param name="source">Base64-encoded encrypted string to decrypt</param>
        /// <param name="initVector">Initialization vector</param>
        /// <param name="privateKey">Private key</param>
        /// <returns>Decrypted plain-text string</returns>
        public static string DecryptString( string source, byte[] initVector, byte[] privateKey )
        {
            return DecryptString( source, initVector, privateKey, SymmProvEnum.RC2 );
        }

        /// <summary>
        /// Decrypts a Base64-encoded encrypted string into plain-text using a given encryption key and cryptography
        /// provider
        /// </summary>
        /// <param name="source">Base64-encoded encrypted string to decrypt</param>
        /// <param name="initVector">Initialization vector</param>
        /// <param name="privateKey">Private key</param>
        /// <param name="encryptionProvider">Symmetric cryptography provider used for decryption</param>
        /// <returns>Decrypted plain-text string</returns>
        public static string DecryptString( string source, byte[] initVector, byte[] privateKey, SymmProvEnum encryptionProvider )
        {
            // Throws FormatException when source is not valid Base64.
            byte[] inputBuffer = Convert.FromBase64String( source );
            MemoryStream memStream = new MemoryStream( inputBuffer );

            using (CryptoStream cryptStream = new CryptoStream( memStream, CreateSymmetricAlgorithm( encryptionProvider ).CreateDecryptor( privateKey, initVector ), CryptoStreamMode.Read ))
            {
                // The plaintext is never longer than the ciphertext, so a buffer of the
                // ciphertext's length is enough. Any unused tail stays zero.
                byte[] temp = new byte[inputBuffer.Length];

                // Padding is removed by the decryptor. A wrong key, IV or provider usually throws
                // CryptographicException here.
                cryptStream.Read( temp, 0, temp.Length );
                String srcString = Encoding.GetEncoding( Encoding.UTF8.CodePage ).GetString( temp );
                // Trims the '\0' characters that the unused zero bytes decode to. A plaintext that
                // itself ends in '\0' also loses those characters.
                for (; srcString.Length > 0 && srcString [srcString.Length - 1] == 0; srcString = srcString.Substring( 0, srcString.Length - 1 )) ;

                return srcString;
            }
        }

        #endregion

        /// <summary>
        /// Computes the MD5 hash of a string
        /// </summary>
        /// <param name="source">String to hash</param>
        /// <returns>Hash string</returns>
        public static string HashCode( string source )
        {
            byte[] buffer = null;
            byte[] hash = null;

            // ASCII turns every non-ASCII character into '?', so strings differing only in those
            // characters hash the same.
            buffer = new ASCIIEncoding().GetBytes( source );
            using (MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider())
            {
                hash = md5.ComputeHash( buffer );
            }

            // MD5 gives 16 bytes, so the result is always 24 Base64 characters.
            return Convert.ToBase64String( hash );
        }

        /// <summary>
        /// Instantiates a new instance of SymmetricAlgorithm based on a specified provider
        /// </summary>
        /// <param name="requiredProvider">Required Cryptography Provider</param>
        /// <returns>Instance of SymmetricAlgorithm</returns>
        static private SymmetricAlgorithm CreateSymmetricAlgorithm( SymmProvEnum requiredProvider )
        {
            // Stays null for enum values outside the three cases.
            SymmetricAlgorithm ret = null;

            switch (requiredProvider)
            {
                case SymmProvEnum.DES:
                    ret = new DESCryptoServiceProvider();
                    break;
                case SymmProvEnum.RC2:
                    ret = new RC2CryptoServiceProvider();
                    break;
                case SymmProvEnum.Rijndael:
                    ret = new RijndaelManaged();
                    break;
            }

            return ret;
        }
    }
}
