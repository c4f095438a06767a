// Stand-in for the maker's messaging library's encryption services, which can't be had here:
// only the members that this project calls, on .NET's own cryptography.
using System;
using System.Security.Cryptography;
using System.Text;

namespace GaltaNorMessaging.InfrastructureServices.Security
{
    /// <summary>
    /// Registered by the project and resolved by nothing.
    /// </summary>
    public class EncryptDescryptService
    {
    }

    /// <summary>
    /// Password-based encryption: AES-GCM under a key derived from the password and a random salt.
    /// </summary>
    public class PasswordBasedEncryptDescryptService
    {
        const int SaltSize = 16;
        const int NonceSize = 12;
        const int TagSize = 16;
        const int Header = SaltSize + NonceSize + TagSize;

        /// <summary>
        /// Encrypts the text; the result holds salt, nonce, tag and ciphertext.
        /// </summary>
        public byte[] Encrypt(String plain, String password)
        {
            byte[] plainBytes = Encoding.UTF8.GetBytes(plain);
            byte[] result = new byte[Header + plainBytes.Length];
            RandomNumberGenerator.Fill(result.AsSpan(0, SaltSize + NonceSize));
            using (var aes = new AesGcm(Key(password, result), TagSize))
            {
                aes.Encrypt(result.AsSpan(SaltSize, NonceSize), plainBytes, result.AsSpan(Header), result.AsSpan(SaltSize + NonceSize, TagSize));
            }
            return result;
        }

        /// <summary>
        /// Decrypts what Encrypt wrote; throws when the password is another or the data was changed.
        /// </summary>
        public String Decrypt(byte[] cipher, String password)
        {
            byte[] plainBytes = new byte[cipher.Length - Header];
            using (var aes = new AesGcm(Key(password, cipher), TagSize))
            {
                aes.Decrypt(cipher.AsSpan(SaltSize, NonceSize), cipher.AsSpan(Header), cipher.AsSpan(SaltSize + NonceSize, TagSize), plainBytes);
            }
            return Encoding.UTF8.GetString(plainBytes);
        }

        static byte[] Key(String password, byte[] data)
        {
            return Rfc2898DeriveBytes.Pbkdf2(password, data.AsSpan(0, SaltSize), 100000, HashAlgorithmName.SHA256, 32);
        }
    }
}
