/*
 * Produces random bytes, or a random string, of a requested length.
 */
namespace GuestMobileApp.Util
{
    public interface IEncryptionUtil
    {
        byte[] SecureRandom(int length);
        string SecureRandomString(int length);
    }
}
