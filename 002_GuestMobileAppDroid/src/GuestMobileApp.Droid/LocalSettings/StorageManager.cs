/*
 * Implements app settings storage on Android. Plain values and JSON-serialized objects go into the
 * default shared preferences. Secure objects are serialized to JSON, turned into UTF-8 bytes and
 * handed to the injected keychain. The async variants just run the synchronous calls on the thread
 * pool, so the keychain sees the same calls either way.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Preferences;
using GuestMobileApp.LocalSettings;
using GuestMobileApp.Util;
using Newtonsoft.Json;
using System;
using System.Threading.Tasks;


namespace GuestMobileApp.Droid.LocalSettings
{
    /// <summary>
    /// This is the class used to save information to our shared preferences on android device
    /// </summary>
    public class StorageManager : IStorageManager
    {
        /// <summary>
        /// Used only by the secure-object methods.
        /// </summary>
        private readonly IKeychain keychain;
        public StorageManager(IKeychain keychain)
        {
            this.keychain = keychain;
        }
        /// <summary>
        /// A missing key reads as false, indistinguishable from a stored false.
        /// </summary>
        public bool BoolForKey(string key)
        {
            var prefs = PreferenceManager.GetDefaultSharedPreferences(Application.Context);
            return prefs.GetBoolean(key, false);
        }

        /// <summary>
        /// A missing key reads as 0.
        /// </summary>
        public int IntForKey(string key)
        {
            var prefs = PreferenceManager.GetDefaultSharedPreferences(Application.Context);
            return prefs.GetInt(key, 0);
        }

        /// <summary>
        /// A missing key gives default(T); a stored value is parsed as JSON, so it must have been
        /// written by SetObject or otherwise be valid JSON for T.
        /// </summary>
        public T ObjectForKey<T>(string key)
        {
            var preferences = PreferenceManager.GetDefaultSharedPreferences(Application.Context);
            string json = preferences.GetString(key, null);
            if (json != null)
            {
                return JsonConvert.DeserializeObject<T>(json);
            }
            return default(T);

        }

        public void RemoveObject(string key)
        {
            var prefs = PreferenceManager.GetDefaultSharedPreferences(Application.Context);
            var editor = prefs.Edit();
            editor.Remove(key);

            // Apply updates the in-memory preferences at once and writes to disk in the
            // background.
            editor.Apply();
        }

        public void RemoveSecureObject(string key)
        {
            keychain.DeleteSecureData(key);
        }

        public async Task RemoveSecureObjectAsync(string key)
        {
            await Task.Run(() => RemoveSecureObject(key));
        }

        /// <summary>
        /// Only a missing keychain item is caught and turned into default(T); other keychain errors
        /// and JSON failures propagate to the caller.
        /// </summary>
        public T SecureObject<T>(string key)
        {
            try
            {
                var data = keychain.ReadSecureData(key);
                var dataString = System.Text.Encoding.UTF8.GetString(data);
                return JsonConvert.DeserializeObject<T>(dataString);
            }
            catch (KeychainItemNotFound ex)
            {
                EventLogger.LogError($"Error getting secure {key}", ex);
                return default(T);
            }

        }

        /// <summary>
        /// Runs the synchronous read on the thread pool, so exceptions other than a missing item
        /// surface when the task is awaited.
        /// </summary>
        public async Task<T> SecureObjectAsync<T>(string key)
        {
            return await Task.Run(() => SecureObject<T>(key));
        }

        public void SetBool(bool value, string key)
        {
            var prefs = PreferenceManager.GetDefaultSharedPreferences(Application.Context);
            var editor = prefs.Edit();
            editor.PutBoolean(key, value);
            editor.Apply();
        }

        public void SetInt(int value, string key)
        {
            var prefs = PreferenceManager.GetDefaultSharedPreferences(Application.Context);
            var editor = prefs.Edit();
            editor.PutInt(key, value);
            editor.Apply();
        }
        public void SetObject(object obj, string key)
        {
            var jsonString = JsonConvert.SerializeObject(obj);
            var preferences = PreferenceManager.GetDefaultSharedPreferences(Application.Context);
            var editor = preferences.Edit();
            editor.PutString(key, jsonString);
            editor.Apply();

        }
        /// <summary>
        /// Counterpart of SecureObject: the JSON text is encoded as UTF-8, matching the decoding
        /// used when reading back.
        /// </summary>
        public void SetSecureObject(object obj, string key)
        {
            var json = JsonConvert.SerializeObject(obj);
            keychain.WriteSecureData(key, System.Text.Encoding.UTF8.GetBytes(json));

        }

        public async Task SetSecureObjectAsync(object obj, string key)
        {
            await Task.Run(() => SetSecureObject(obj, key));
        }

        /// <summary>
        /// Stored as a plain string, not JSON, so read it with StringForKey; ObjectForKey would try
        /// to parse it as JSON.
        /// </summary>
        public void SetValue(string value, string key)
        {
            var preferences = PreferenceManager.GetDefaultSharedPreferences(Application.Context);
            var editor = preferences.Edit();
            editor.PutString(key, value);
            editor.Apply();
        }

        /// <summary>
        /// Returns null when the key is absent.
        /// </summary>
        public string StringForKey(string key)
        {
            var preferences = PreferenceManager.GetDefaultSharedPreferences(Application.Context);
            return preferences.GetString(key, null);
        }
    }
}
