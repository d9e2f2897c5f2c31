/*
 * Key-value storage split into plain objects, secure objects with both synchronous and Task-based
 * variants, booleans, integers and strings. Every setter takes the value first and the key second,
 * the reverse of IKeychain and IDiskCache, so swapped arguments to the string setter still
 * compile.
 */
using System.Threading.Tasks;

namespace GuestMobileApp.LocalSettings
{
	public interface IStorageManager
	{
		//GENERIC OBJECTS
		void SetObject(object obj, string key);
		T ObjectForKey<T>(string key);
		void RemoveObject(string key);
		//SECURE OBJECTS
		void SetSecureObject(object obj, string key);
		Task SetSecureObjectAsync(object obj, string key);
		T SecureObject<T>(string key);
		Task<T> SecureObjectAsync<T>(string key);
		void RemoveSecureObject(string key);
		Task RemoveSecureObjectAsync(string key);
		//BOOLEANS
		void SetBool(bool value, string key);
		bool BoolForKey(string key);

		//INTEGERS
		void SetInt(int value, string key);
		int IntForKey(string key);

		//STRINGS
		void SetValue(string value, string key);
		string StringForKey(string key);
	}
}
