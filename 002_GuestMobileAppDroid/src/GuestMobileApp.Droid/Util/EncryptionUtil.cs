/*
 * Produces cryptographically random bytes from a new RNGCryptoServiceProvider on each call,
 * returned either raw or Base64-encoded.
 */
using GuestMobileApp.Util;
using System;
using System.Security.Cryptography;
using System.Text;

namespace GuestMobileApp.Droid.Util
{
    public class EncryptionUtil : IEncryptionUtil
    {
        public byte[] SecureRandom(int length)
        {
            using (RandomNumberGenerator rng = new RNGCryptoServiceProvider())
            {
                byte[] randomNumber = new byte[length];
                rng.GetBytes(randomNumber);
                return randomNumber;
            }
        }

        public string SecureRandomString(int length)
        {
            using (RandomNumberGenerator rng = new RNGCryptoServiceProvider())
            {
                byte[] randomNumber = new byte[length];
                rng.GetBytes(randomNumber);
                // The Base64 text is longer than length: 16 bytes give 24 characters, because
                // every 3 bytes become 4 characters and padding rounds up.
                return Convert.ToBase64String(randomNumber);
            }
        }
    }
}
