namespace GuestMobileApp.Droid.LocalSettings
{
    using Android.App;
    using Android.Content;
    using Android.OS;
    using Android.Preferences;
    using Android.Security.Keystore;
    using GuestMobileApp.LocalSettings;
    using System;
    using System.Collections.Generic;
    using IOFile = System.IO.File;
    using Java.Security;
    using Java.Security.Spec;
    using Javax.Crypto;
    using Javax.Crypto.Spec;


    /// <summary>
    /// Stores ciphertext under the key and the RSA-encrypted IV under key + "-IV", both Base64 in
    /// the default shared preferences. On M and later the key store holds an AES-GCM key. Below M a
    /// random 16-byte AES key is RSA-wrapped and kept under ENCRYPTED_AES_KEY.
    /// </summary>
    [Obsolete("LegacyKeychain is obsolete. Use Keychain instead.")]
    public class LegacyKeychain : IKeychain
    {
        KeyStore keyStore;
        /// <summary>
        /// These aliases differ from AndroidKeychain's, so both key sets can live in the same key
        /// store.
        /// </summary>
        string RSAAlias = "com.ixdelia.rsa-guest-mobile";
        string AESAlias = "com.ixdelia.aes-guest-mobile";
        string keystoreProvider = "AndroidKeyStore";
        string AES_CIPHER = "AES/GCM/NoPadding";
        object objectLock = new object();

        public LegacyKeychain()
        {
            // Any key store failure here makes the constructor throw KeychainUnhandledError.
            loadKeyStore();
        }

        /// <summary>
        /// this function throws a KeychainItemNotFound exception if the keychain item was not found
        /// </summary>
        /// <param name="key">key to be read from the keychain</param>
        /// <returns></returns>
        public byte[] ReadSecureData(string key)
        {
            lock (objectLock)
            {

                //grab our shared preference
                var sharedPreferences = PreferenceManager.GetDefaultSharedPreferences(Application.Context);

                //grab our IV key
                var IVkey = key + "-IV";

                //do checks if values exist, if they don't, it is like a 'key doesn't exist on keychain' ex.
                if (!sharedPreferences.Contains(key))
                {
                    // Both the data entry and its IV entry are required. Either missing is
                    // reported before any decryption.
                    throw new KeychainItemNotFound($"Secure data with {key} does not exist.");
                }
                if (!sharedPreferences.Contains(IVkey))
                {
                    throw new KeychainItemNotFound($"Secure data with {IVkey} does not exist.");
                }



                try
                {
                    //now populate values from our shared preferences
                    var cipherText = sharedPreferences.GetString(key, "");
                    var cipherTextArray = System.Convert.FromBase64String(cipherText);

                    //grab and decrypt the iv key
                    var encryptedIV = sharedPreferences.GetString(IVkey, "");
                    // The IV is decrypted with the RSA private key, so the RSA alias must still
                    // exist.
                    var iv = DecryptIV(encryptedIV);

                    //prep to get/calculate our secret key
                    ISecretKey secretKey;

                    //for our android version greater than 23 we get our aes secret key
                    if (Build.VERSION.SdkInt >= BuildVersionCodes.M)
                    {

                        //load up our secret key
                        var secretKeyEntry = (KeyStore.SecretKeyEntry)keyStore.GetEntry(AESAlias, null);
                        secretKey = secretKeyEntry.SecretKey;

                    }
                    else
                    {

                        //for our less than 23 save, we need to grab our encrypted aes key and decrypt it with
                        //our private RSA key
                        secretKey = GetSecretKey();

                    }


                    //now that we have our secret key (AES), setup our Cipher
                    var cipher = Cipher.GetInstance(AES_CIPHER);

                    //start by setting up our IV according to our level
                    //now Initialize the cipher
                    if (Build.VERSION.SdkInt >= BuildVersionCodes.M)
                    {
                        // The 128-bit tag is verified in DoFinal. Altered data or the wrong key
                        // fails there and is wrapped as KeychainUnhandledError.
                        cipher.Init(CipherMode.DecryptMode, secretKey, new GCMParameterSpec(128, iv));
                    }
                    else
                    {
                        cipher.Init(CipherMode.DecryptMode, secretKey, new IvParameterSpec(iv));
                    }


                    //now lets decrypt our data
                    var decodedData = cipher.DoFinal(cipherTextArray);


                    //return our data
                    return decodedData;


                }
                catch (Exception error)
                {
                    throw new KeychainUnhandledError($"Unhandled keychain error when reading key {key}", error);
                }
            }
        }

        public void WriteSecureData(string key, byte[] data)
        {
            lock (objectLock)
            {

                try
                {


                    //load our entry
                    ISecretKey secretKey;
                    if (Build.VERSION.SdkInt >= BuildVersionCodes.M)
                    {

                        var secretKeyEntry = (KeyStore.SecretKeyEntry)keyStore.GetEntry(AESAlias, null);

                        //now load the key from our keystore, no need to save it
                        secretKey = secretKeyEntry.SecretKey;

                    }
                    else
                    {

                        //for our older devices, we need to generate a secret key stored in our store with our private PRSA key
                        secretKey = GetSecretKey();


                    }


                    //prepare our encypher with AES
                    var cipher = Cipher.GetInstance(AES_CIPHER);

                    //Init our cipher in encoding mode and set an IV, we'll store this, so we can decode it later
                    cipher.Init(CipherMode.EncryptMode, secretKey);



                    //no encrypt our data
                    var encryptedData = cipher.DoFinal(data);

                    //now grab our IV so we can store it our shared preference
                    var encryptedIV = EncryptIV(cipher.GetIV());


                    //And string encode our data, grab our default preference manager
                    var base64Data = System.Convert.ToBase64String(encryptedData);
                    var defaultSharedPreferences = PreferenceManager.GetDefaultSharedPreferences(Application.Context);


                    //Now grab an editor and store our encoded string as well as our IV
                    var editor = defaultSharedPreferences.Edit();
                    // Both entries go through one editor, so a single Apply stores them together.
                    editor.PutString(key, base64Data);
                    editor.PutString(key + "-IV", encryptedIV);
                    editor.Apply();
                }
                catch (Exception error)
                {
                    throw new KeychainUnhandledError($"Unhandled keychain error when writing key {key}", error);
                }
            }
        }

        public void DeleteSecureData(string key)
        {
            lock (objectLock)
            {

                //now lets remove it from our shared preferences
                var wasKeyFound = false;
                var defaultSharedPreferences = PreferenceManager.GetDefaultSharedPreferences(Application.Context);
                if (defaultSharedPreferences.Contains(key))
                {
                    wasKeyFound = true;
                    var editor = defaultSharedPreferences.Edit();
                    editor.Remove(key);
                    editor.Apply();

                    //now double check
                    if (defaultSharedPreferences.Contains(key))
                    {
                        throw new KeychainUnhandledError($"Failed to delete {key}");
                    }
                }

                if (!wasKeyFound)
                {
                    Console.WriteLine($"{key} does not exist.");
                }
            }
        }

        // ===
        // Android Keystore
        // ===

        private void loadKeyStore()
        {
            try
            {

                //Lets start by grabbing our keystore, nothing special here, just the sec provider and loading our store
                keyStore = KeyStore.GetInstance(keystoreProvider);
                // The key store must be loaded before ContainsAlias or GetEntry.
                keyStore.Load(null);

                //store our start date as we only need today, and store our end date for 100 years, essentially this certificate
                //will be valid forever
                var startDate = Java.Util.Calendar.GetInstance(Java.Util.Locale.Default);
                var endDate = Java.Util.Calendar.GetInstance(Java.Util.Locale.Default);
                endDate.Add(Java.Util.CalendarField.Year, 100);


                //IMPORTANT: Our PRESA key is used for verification of AES, without it, the AES key cannot be read, so essentially
                //our unique key across devices is our RSA key, and from there we write and read our AES for our secure data

                //check if our RSA key exists
                if (!keyStore.ContainsAlias(RSAAlias))
                {

                    //get out our key gen parameter spec
                    KeyPairGenerator keyGen = KeyPairGenerator.GetInstance("RSA", keystoreProvider);


                    // KeyGenParameterSpec with purposes is only available from M. Earlier versions
                    // need KeyPairGeneratorSpec.
                    if (Build.VERSION.SdkInt >= BuildVersionCodes.M)
                    {

                        KeyGenParameterSpec spec = new KeyGenParameterSpec.Builder(RSAAlias, KeyStorePurpose.Encrypt | KeyStorePurpose.Decrypt)
                            .SetCertificateSubject(new Javax.Security.Auth.X500.X500Principal("CN = Secured IV Store"))
                            .SetCertificateSerialNumber(Java.Math.BigInteger.One)
                            .SetKeyValidityStart(startDate.Time)
                            .SetKeyValidityEnd(endDate.Time)
                            .SetEncryptionPaddings("PKCS1Padding")
                            .Build();

                        //Init the spec on the key gen
                        keyGen.Initialize(spec);

                        //generate the key
                        keyGen.GenerateKeyPair();

                    }
                    else
                    {

                        //since we're at less than 23, we have to use a different spec to save the RSA key
                        //NOTE: We don't include purpose on 23- as it doesn't exist

                        var generatorSpec = new Android.Security.KeyPairGeneratorSpec.Builder(Application.Context)
                        .SetAlias(RSAAlias)
                            .SetSubject(new Javax.Security.Auth.X500.X500Principal($"CN={RSAAlias}"))
                            .SetSerialNumber(Java.Math.BigInteger.Ten)
                            .SetStartDate(startDate.Time)
                            .SetEndDate(endDate.Time)
                            .Build();


                        //set the spec and generate the key pair
                        keyGen.Initialize(generatorSpec);
                        keyGen.GenerateKeyPair();




                    }



                }


                //Always do a check for our AES key
                //In 23 we generate this using our Android KeyStore
                if (Build.VERSION.SdkInt >= BuildVersionCodes.M)
                {


                    //start by setting our key gen
                    if (!keyStore.ContainsAlias(AESAlias))
                    {
                        var generator = Javax.Crypto.KeyGenerator.GetInstance("AES", keystoreProvider);


                        //create our parameter spec
                        var spec = new KeyGenParameterSpec.Builder(AESAlias, KeyStorePurpose.Encrypt | KeyStorePurpose.Decrypt)
                            .SetCertificateSubject(new Javax.Security.Auth.X500.X500Principal("CN = Secured Preference Store, O = Sample Works"))
                            .SetCertificateSerialNumber(Java.Math.BigInteger.One)
                            .SetKeySize(256)
                            .SetKeyValidityEnd(endDate.Time)
                            .SetKeyValidityStart(startDate.Time)
                            .SetBlockModes("GCM")
                            .SetEncryptionPaddings("NoPadding")
                            .SetRandomizedEncryptionRequired(true)
                            .Build();

                        //init our generator and generate our key
                        generator.Init(spec);
                        generator.GenerateKey();

                    }
                }
                else
                {

                    //for lower than android 23, we need to generate a random aes key
                    var defaultPreferences = PreferenceManager.GetDefaultSharedPreferences(Application.Context);
                    var encodedKey = defaultPreferences.GetString(ENCRYPTED_AES_KEY, null);


                    //if we couldn't find an encoded key, let's generate one
                    if (encodedKey == null)
                    {

                        //generate a key
                        var randomAESKey = new byte[16];
                        var secureRandom = new Java.Security.SecureRandom();
                        secureRandom.NextBytes(randomAESKey);

                        //encrypt it
                        var encryptedKeyData = RsaEncrypt(randomAESKey);

                        //save it as base 64
                        encodedKey = System.Convert.ToBase64String(encryptedKeyData);
                        var editor = defaultPreferences.Edit();
                        editor.PutString(ENCRYPTED_AES_KEY, encodedKey);
                        // Commit writes synchronously, so the key is saved before the first value
                        // is encrypted.
                        editor.Commit();

                    }
                    else
                    {
                        // Unwraps the existing key once at load and discards the result, so an
                        // unreadable wrapped key fails here rather than on the first read.
                        GetSecretKey();
                    }



                }

            }
            catch (Exception ex)
            {
                throw new KeychainUnhandledError("Unhandled keychain error when loading keystore", ex);
            }
        }

        /// <summary>
        /// Only the public key from the certificate is needed to encrypt.
        /// </summary>
        string EncryptIV(byte[] IV)
        {
            try
            {

                //grab our key
                var privateKeyEntry = (KeyStore.PrivateKeyEntry)keyStore.GetEntry(RSAAlias, null);


                //grab our public key, and instantiate with RSA/ECB/PKCS1Padding
                var publicKey = privateKeyEntry.Certificate.PublicKey;
                var cipher = Cipher.GetInstance("RSA/ECB/PKCS1Padding");
                cipher.Init(CipherMode.EncryptMode, publicKey);


                //now encrypt
                var encryptedIV = cipher.DoFinal(IV);


                return System.Convert.ToBase64String(encryptedIV);

            }
            catch (Exception error)
            {
                throw new KeychainUnhandledError("Unhandled keychain error when Encrypting IV", error);
            }
        }

        /// <summary>
        /// Exceptions are not wrapped here. ReadSecureData's catch wraps them.
        /// </summary>
        byte[] DecryptIV(string base64EncodedIV)
        {

            var encryptedIV = System.Convert.FromBase64String(base64EncodedIV);


            //grab our private entry
            var privateKeyEntry = (KeyStore.PrivateKeyEntry)keyStore.GetEntry(RSAAlias, null);



            //grab our private key, and instantiate with RSA/ECB/PKCS1Padding
            var privateKey = privateKeyEntry.PrivateKey;
            var cipher = Cipher.GetInstance("RSA/ECB/PKCS1Padding");
            cipher.Init(CipherMode.DecryptMode, privateKey);


            //now decrypt
            var decryptedIV = cipher.DoFinal(encryptedIV);


            return decryptedIV;
        }

        byte[] RsaEncrypt(byte[] secret)
        {

            //grab our key
            var privateKeyEntry = (KeyStore.PrivateKeyEntry)keyStore.GetEntry(RSAAlias, null);


            //grab our public key, and instantiate with RSA/ECB/PKCS1Padding
            var publicKey = privateKeyEntry.Certificate.PublicKey;
            var cipher = Cipher.GetInstance("RSA/ECB/PKCS1Padding");
            cipher.Init(CipherMode.EncryptMode, publicKey);


            //now encrypt
            cipher.DoFinal(secret);



            //now grab our cipher streams
            var outputStream = new System.IO.MemoryStream();
            // Close finishes the cipher and flushes the result into outputStream, so ToArray must
            // come after it.
            var cipherStream = new CipherOutputStream(outputStream, cipher);
            cipherStream.Write(secret);
            cipherStream.Close();
            var encryptedData = outputStream.ToArray();

            return encryptedData;
        }

        byte[] RsaDecrypt(byte[] encrypted)
        {
            var privateKeyEntry = (KeyStore.PrivateKeyEntry)keyStore.GetEntry(RSAAlias, null);

            //grab our private key, and instantiate with RSA/ECB/PKCS1Padding
            var privateKey = privateKeyEntry.PrivateKey;
            var cipher = Cipher.GetInstance("RSA/ECB/PKCS1Padding");
            cipher.Init(CipherMode.DecryptMode, privateKey);



            //now grab our cipher streams
            var cipherInputStream = new CipherInputStream(new System.IO.MemoryStream(encrypted), cipher);



            //read operation which returns all the bytes read
            List<byte> values = new List<byte>();
            int nextByte;
            // Reads one decrypted byte at a time until the stream reports -1.
            while ((nextByte = cipherInputStream.Read()) != -1)
            {
                values.Add((byte)nextByte);
            }


            //populate our byte array
            byte[] bytes = new byte[values.Count];
            for (var i = 0; i < bytes.Length; i++)
            {
                bytes[i] = values[i];
            }

            return bytes;
        }

        /// <summary>
        /// Loads our secret key for versions below 23
        /// </summary> 
        string ENCRYPTED_AES_KEY = "encryptedAesKey";
        /// <summary>
        /// Used only below M. A missing ENCRYPTED_AES_KEY makes FromBase64String throw on the null
        /// string.
        /// </summary>
        ISecretKey GetSecretKey()
        {
            var preferences = PreferenceManager.GetDefaultSharedPreferences(Application.Context);
            var encodedKey = preferences.GetString(ENCRYPTED_AES_KEY, null);
            var encryptedKeyData = Convert.FromBase64String(encodedKey);
            var decryptedKeyData = RsaDecrypt(encryptedKeyData);


            //load the key
            var secretKey = new SecretKeySpec(decryptedKeyData, "AES");

            return secretKey;
        }
    }
}
