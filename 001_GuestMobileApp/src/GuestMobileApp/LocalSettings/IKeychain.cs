/*
 * Synchronous key-addressed store for secure byte arrays, supporting read, write and delete.
 */
namespace GuestMobileApp.LocalSettings
{
	public interface IKeychain
	{

		byte[] ReadSecureData (string key);

		void WriteSecureData (string key, byte[] data);


		void DeleteSecureData (string key);
	}
}
