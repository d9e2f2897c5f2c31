/*
 * Encrypts byte data with an AES key and stores it in the app's default shared preferences as the
 * base64 IV and the base64 ciphertext joined by ']'. On API levels above Lollipop MR1 the AES key
 * is generated inside the Android KeyStore. On KitKat through Lollipop MR1, a software AES key is
 * generated instead, wrapped with an RSA key pair held in the KeyStore, and saved in preferences
 * under the AES alias. The constructor loads the KeyStore and creates any missing keys, so reads
 * and writes can rely on the keys being present. Read, write and delete take the same lock, so on
 * one instance these calls run one at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Android.Content;
using Android.Preferences;
using Android.Security;
using Android.Security.Keystore;
using Android.Util;
using GuestMobileApp.LocalSettings;
using Java.Math;
using Java.Security;
using Java.Security.Spec;
using Java.Util;
using Javax.Crypto;
using Javax.Crypto.Spec;
using Javax.Security.Auth.X500;
using KeyStore = Java.Security.KeyStore;
using static Android.OS.Build;
using Android.OS;

namespace GuestMobileApp.Droid.LocalSettings
{
    public class AndroidKeychain : IKeychain
    {
        /// <summary>
        /// Loaded in the constructor; it holds the RSA pair on legacy devices and the AES key on
        /// newer ones.
        /// </summary>
        private readonly KeyStore mAndroidKeyStore;
        private readonly string mKeyStoreProvider = "AndroidKeyStore";
        private readonly string mRSAAlias = "com.ixdelia.rsa-guest-mobile-v2";
        private readonly string mAESAlias = "com.ixdelia.aes-guest-mobile-v2";
        private readonly string mRSACipherFormat = "RSA/ECB/PKCS1Padding";
        private readonly string mAESCipherFormat = "AES/CBC/PKCS7Padding";
        private readonly int mRSAKeySize = 2048;
        /// <summary>
        /// ']' is not in the base64 alphabet, so a well-formed stored value splits into exactly two
        /// parts.
        /// </summary>
        private static readonly char mIVSeparator = ']';

        /// <summary>
        /// Shared by read, write and delete so their preference edits on this instance do not
        /// interleave.
        /// </summary>
        private readonly object objectLock = new Object();

        public AndroidKeychain()
        {
            mAndroidKeyStore = KeyStore.GetInstance(mKeyStoreProvider);
            // Load(null) initialises the KeyStore without an input stream; ContainsAlias, GetKey
            // and DeleteEntry need this done first.
            mAndroidKeyStore.Load(null);
            LoadKeyStore();
        }

        /// <summary>
        /// Chooses key setup by SDK level and creates keys only when they are missing, so repeated
        /// calls keep existing keys and data written earlier stays decryptable.
        /// </summary>
        public void LoadKeyStore()
        {
            if (Build.VERSION.SdkInt < BuildVersionCodes.Kitkat)
            {
                throw new ArgumentException("The app should not be installed on this version of the OS.");
            }
            else if (Build.VERSION.SdkInt >= BuildVersionCodes.Kitkat && Build.VERSION.SdkInt <= BuildVersionCodes.LollipopMr1)
            {
                // The RSA pair must exist before the AES key is built, because BuildLegacyAESKey
                // wraps the AES key with the RSA public key.
                BuildLegacyRSAKey();
                BuildLegacyAESKey();
            }
            else
            {
                // An existing key is kept; generating a new one would leave previously stored
                // values undecryptable.
                if (mAndroidKeyStore.ContainsAlias(mAESAlias)) return;
                var secretKeyGenerator = KeyGenerator.GetInstance(KeyProperties.KeyAlgorithmAes, mKeyStoreProvider);
                var secretKeySpec = new KeyGenParameterSpec.Builder(
                        mAESAlias,
                        KeyStorePurpose.Decrypt | KeyStorePurpose.Encrypt)
                    .SetKeySize(256)
                    .SetBlockModes(KeyProperties.BlockModeCbc)
                    .SetEncryptionPaddings(KeyProperties.EncryptionPaddingPkcs7)
                    .SetRandomizedEncryptionRequired(true)
                    .Build();
                secretKeyGenerator.Init(secretKeySpec);
                secretKeyGenerator.GenerateKey();
            }
        }

        public void BuildLegacyRSAKey()
        {
            if (mAndroidKeyStore.ContainsAlias(mRSAAlias)) return;
            var keyGenerator = KeyPairGenerator.GetInstance(KeyProperties.KeyAlgorithmRsa, mKeyStoreProvider);
            var start = Calendar.GetInstance(Locale.Default);
            var end = Calendar.GetInstance(Locale.Default);
            // The certificate is valid from now until 100 years from now.
            end.Add(CalendarField.Year, 100);

            // Describes a KeyStore-held RSA pair with a self-signed certificate, serial number 1
            // and a subject built from the alias.
            var certBuilder = new KeyPairGeneratorSpec
                .Builder(Android.App.Application.Context)
                .SetAlias(mRSAAlias)
                .SetSerialNumber(BigInteger.One)
                .SetSubject(new X500Principal("CN=" + mRSAAlias + " CA Certificate"))
                .SetStartDate(start.Time)
                .SetEndDate(end.Time)
                .SetKeySize(mRSAKeySize);
            keyGenerator.Initialize(certBuilder.Build());
            keyGenerator.GenerateKeyPair();
        }

        public void BuildLegacyAESKey()
        {
            var preferences = PreferenceManager.GetDefaultSharedPreferences(Android.App.Application.Context);
            var encryptedAESKey = preferences.GetString(mAESAlias, null);
            // A wrapped key already in preferences means the key was generated before, so it is
            // created only once for as long as that preference survives.
            if (encryptedAESKey != null) return;
            // The default provider generates this key in software; only its RSA-wrapped form is
            // persisted.
            var gen = KeyGenerator.GetInstance("AES");
            var key = gen.GenerateKey();
            var encrypted = WrapLegacyAESKey(key.GetEncoded());
            var editor = preferences.Edit();
            editor.PutString(mAESAlias, encrypted);
            // Commit writes synchronously, so the wrapped key is stored before the method returns.
            editor.Commit();
        }

        /// <summary>
        /// RSA with PKCS#1 padding under the 2048-bit key yields 256 bytes of ciphertext, which
        /// becomes 344 base64 characters.
        /// </summary>
        public string WrapLegacyAESKey(byte[] key)
        {
            var publicKey = GetLegacyPublicKey();
            var cipher = Cipher.GetInstance(mRSACipherFormat);
            cipher.Init(CipherMode.EncryptMode, publicKey);
            var cipherText = cipher.DoFinal(key);
            return Convert.ToBase64String(cipherText);
        }

        /// <summary>
        /// Reverses WrapLegacyAESKey by base64-decoding the value and decrypting it with the
        /// KeyStore private key.
        /// </summary>
        public byte[] UnwrapLegacyAESKey(string encryptedKey)
        {
            byte[] keyArray = Convert.FromBase64String(encryptedKey);
            var privateKey = GetLegacyPrivateKey();
            var cipher = Cipher.GetInstance(mRSACipherFormat);
            cipher.Init(CipherMode.DecryptMode, privateKey);
            return cipher.DoFinal(keyArray);
        }

        public IKey GetLegacyPublicKey()
        {
            if (!mAndroidKeyStore.ContainsAlias(mRSAAlias)) return null;
            // The public key comes from the pair's certificate, while GetKey on the alias returns
            // the private key.
            return mAndroidKeyStore.GetCertificate(mRSAAlias)?.PublicKey;
        }

        public IKey GetLegacyPrivateKey()
        {
            if (!mAndroidKeyStore.ContainsAlias(mRSAAlias)) return null;
            return mAndroidKeyStore.GetKey(mRSAAlias, null);
        }

        /// <summary>
        /// Returns false and changes nothing when the alias is absent, and returns true after
        /// deleting the entry.
        /// </summary>
        public bool DeleteKey(string keyName)
        {
            if (!mAndroidKeyStore.ContainsAlias(keyName)) return false;
            mAndroidKeyStore.DeleteEntry(keyName);
            return true;
        }

        /// <summary>
        /// Unwraps the key on every call from the string that BuildLegacyAESKey stored.
        /// </summary>
        public IKey GetLegacyAESKey()
        {
            var preferences = PreferenceManager.GetDefaultSharedPreferences(Android.App.Application.Context);
            var encryptedAESKey = preferences.GetString(mAESAlias, null);
            var aesKeyBytes = UnwrapLegacyAESKey(encryptedAESKey);
            return new SecretKeySpec(aesKeyBytes, "AES");
        }

        /// <summary>
        /// Reverses WriteSecureData: it splits the stored string at the separator, base64-decodes
        /// both parts, and decrypts with the IV and the same SDK-dependent key.
        /// </summary>
        public byte[] ReadSecureData(string key)
        {
            lock (objectLock)
            {
                var preferences = PreferenceManager.GetDefaultSharedPreferences(Android.App.Application.Context);

                // A missing entry raises KeychainItemNotFound, unlike decryption failures, which
                // surface as KeychainUnhandledError.
                if (!preferences.Contains(key))
                {
                    throw new KeychainItemNotFound("Secure data with " + key + " does not exist.");
                }

                var ivAndData = preferences.GetString(key, "");
                var split = ivAndData.Split(mIVSeparator);

                // For example, "abc]def" yields two parts; a value with no separator yields one
                // part and a value with extra separators yields more, and both are rejected.
                if (split.Count() != 2)
                {
                    throw new KeychainItemNotFound("Secure data for key " + key + "is not stored in the correct format.");
                }

                var iv = split[0];
                var data = split[1];

                var ivBytes = Convert.FromBase64String(iv);
                var dataBytes = Convert.FromBase64String(data);

                try
                {
                    var ivParam = new IvParameterSpec(ivBytes);
                    var cipher = Cipher.GetInstance(mAESCipherFormat);
                    IKey AESKey;

                    // This must pick the same key as WriteSecureData, or stored data cannot be
                    // decrypted.
                    if (Build.VERSION.SdkInt >= BuildVersionCodes.Kitkat && Build.VERSION.SdkInt <= BuildVersionCodes.LollipopMr1)
                    {
                        AESKey = GetLegacyAESKey();
                    }
                    else
                    {
                        AESKey = mAndroidKeyStore.GetKey(mAESAlias, null);
                    }

                    cipher.Init(CipherMode.DecryptMode, AESKey, ivParam);
                    var decodedData = cipher.DoFinal(dataBytes);

                    return decodedData;
                }
                catch (Exception e)
                {
                    throw new KeychainUnhandledError("Unhandled keychain error when reading key " + key, e); ;
                }
            }
        }

        /// <summary>
        /// Encrypts data with the SDK-appropriate AES key and stores the IV and ciphertext under
        /// key, replacing any earlier value.
        /// </summary>
        public void WriteSecureData(string key, byte[] data)
        {
            lock (objectLock)
            {
                try
                {
                    IKey AESKey; // Assigned in either if or else below.

                    if (Build.VERSION.SdkInt >= BuildVersionCodes.Kitkat && Build.VERSION.SdkInt <= BuildVersionCodes.LollipopMr1)
                    {
                        AESKey = GetLegacyAESKey();
                    }
                    else
                    {
                        AESKey = mAndroidKeyStore.GetKey(mAESAlias, null);
                    }

                    var cipher = Cipher.GetInstance(mAESCipherFormat);
                    // No IV is passed, so the cipher generates a random one, which is read back
                    // after encryption.
                    cipher.Init(CipherMode.EncryptMode, AESKey);

                    // Data will need to be read as bytes when returning to caller.
                    var encryptedData = cipher.DoFinal(data);
                    var encryptedDataBase64 = Convert.ToBase64String(encryptedData);

                    var ivParams = cipher.GetIV();
                    var ivParamsBase64 = Convert.ToBase64String(ivParams);
                    // For example, 5 bytes of data pad to 16 bytes of ciphertext, which is 24
                    // base64 characters, and the 16-byte IV is also 24 characters, so the stored
                    // string is 49 characters.
                    var ivAndData = ivParamsBase64 + mIVSeparator.ToString() + encryptedDataBase64;

                    var preferences = PreferenceManager.GetDefaultSharedPreferences(Android.App.Application.Context);
                    var editor = preferences.Edit();

                    editor.PutString(key, ivAndData);
                    // Apply updates the in-memory preferences at once and writes them to disk in
                    // the background.
                    editor.Apply();
                }
                catch (Exception e)
                {
                    throw new KeychainUnhandledError("Unhandled keychain error when writing key " + key, e);
                }
            }
        }

        public void DeleteSecureData(string key)
        {
            lock(objectLock)
            {
                var preferences = PreferenceManager.GetDefaultSharedPreferences(Android.App.Application.Context);
                if (preferences.Contains(key))
                {
                    var editor = preferences.Edit();
                    editor.Remove(key);
                    editor.Apply();

                    // Apply has already updated the in-memory preferences, so Contains reflects
                    // the removal without waiting for the disk write.
                    if (preferences.Contains(key))
                    {
                        throw new KeychainUnhandledError("Failed to delete " + key);
                    }

                    return;
                }
                else
                {
                    // A missing key is not treated as an error; it is only logged.
                    System.Console.WriteLine(key + " does not exist.");
                }
            }
        }
    }
}
