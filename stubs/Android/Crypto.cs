// Stand-in for Mono.Android crypto: Java.Security (+Cert, Spec), Javax.Crypto (+Spec), Javax.Security.Auth.X500,
// Android.Security (+Keystore). The work is done by System.Security.Cryptography; the "AndroidKeyStore" keeps its
// keys in <Context.DataFolder>/keystore/AndroidKeyStore.json so a second run finds them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text.Json;
using Java.Security;
using Java.Security.Spec;
using Javax.Crypto;
using Javax.Crypto.Spec;

namespace Java.Security.Spec
{
    public interface IAlgorithmParameterSpec { }
}

namespace Java.Security
{
    public interface IKey
    {
        string Algorithm { get; }
        byte[] GetEncoded();
    }

    public interface IPublicKey : IKey { }
    public interface IPrivateKey : IKey { }

    public class GeneralSecurityException : Java.Lang.Exception { public GeneralSecurityException(string message) : base(message) { } }
    public class NoSuchAlgorithmException : GeneralSecurityException { public NoSuchAlgorithmException(string message) : base(message) { } }
    public class InvalidKeyException : GeneralSecurityException { public InvalidKeyException(string message) : base(message) { } }
    public class KeyStoreException : GeneralSecurityException { public KeyStoreException(string message) : base(message) { } }

    sealed class RsaPublicKey : Java.Lang.Object, IPublicKey
    {
        readonly byte[] spki;
        public RsaPublicKey(byte[] spki) { this.spki = spki; }
        public string Algorithm => "RSA";
        public byte[] GetEncoded() => (byte[])spki.Clone();
    }

    sealed class RsaPrivateKey : Java.Lang.Object, IPrivateKey
    {
        readonly byte[] pkcs8;
        public RsaPrivateKey(byte[] pkcs8) { this.pkcs8 = pkcs8; }
        public string Algorithm => "RSA";
        public byte[] GetEncoded() => (byte[])pkcs8.Clone();
        public RsaPublicKey PublicKey()
        {
            using var rsa = RSA.Create();
            rsa.ImportPkcs8PrivateKey(pkcs8, out _);
            return new RsaPublicKey(rsa.ExportSubjectPublicKeyInfo());
        }
    }

    public sealed class SecureRandom : Java.Lang.Object
    {
        public void NextBytes(byte[] bytes) => RandomNumberGenerator.Fill(bytes);
    }

    public sealed class KeyPair : Java.Lang.Object
    {
        public KeyPair(IPublicKey publicKey, IPrivateKey privateKey) { Public = publicKey; Private = privateKey; }
        public IPublicKey Public { get; }
        public IPrivateKey Private { get; }
    }

    // The key store file: alias -> { kind: "secret"|"rsa", key: base64 (raw AES key or PKCS#8), subject }.
    static class AndroidKeyStoreFile
    {
        /// <summary>
        /// The key store is a JSON file of base64 key bytes in the app's data folder, whereas
        /// Android keeps Keystore key material outside the app's files.
        /// </summary>
        static readonly object gate = new object();
        static string loadedFrom;
        static Dictionary<string, Dictionary<string, string>> entries;

        static string PathNow => System.IO.Path.Combine(Android.Content.Context.DataFolder, "keystore", "AndroidKeyStore.json");

        public static Dictionary<string, Dictionary<string, string>> Entries
        {
            get
            {
                var path = PathNow;
                if (loadedFrom != path)
                {
                    entries = File.Exists(path) ? JsonSerializer.Deserialize<Dictionary<string, Dictionary<string, string>>>(File.ReadAllText(path)) : new();
                    loadedFrom = path;
                }
                return entries;
            }
        }

        public static void Put(string alias, Dictionary<string, string> entry)
        {
            lock (gate) { Entries[alias] = entry; Save(); }
        }

        public static void Remove(string alias)
        {
            lock (gate) { Entries.Remove(alias); Save(); }
        }

        public static Dictionary<string, string> Get(string alias)
        {
            lock (gate) return Entries.TryGetValue(alias, out var e) ? e : null;
        }

        static void Save()
        {
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(loadedFrom));
            File.WriteAllText(loadedFrom, JsonSerializer.Serialize(entries, new JsonSerializerOptions { WriteIndented = true, Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping }));
        }
    }

    public sealed class KeyStore : Java.Lang.Object
    {
        bool loaded;
        KeyStore() { }

        /// <summary>
        /// Only the type "AndroidKeyStore" is accepted here, while Java's KeyStore.getInstance also
        /// serves other types such as "PKCS12".
        /// </summary>
        public static KeyStore GetInstance(string type) =>
            type == "AndroidKeyStore" ? new KeyStore() : throw new KeyStoreException(type + " not found");

        /// <summary>
        /// The parameter is ignored; only the loaded flag is set, and Entry then refuses to read
        /// until this call has been made.
        /// </summary>
        public void Load(ILoadStoreParameter param) => loaded = true;

        Dictionary<string, string> Entry(string alias) => loaded ? AndroidKeyStoreFile.Get(alias) : throw new KeyStoreException("Uninitialized keystore");

        public bool ContainsAlias(string alias) => Entry(alias) != null;
        public void DeleteEntry(string alias) { if (Entry(alias) != null) AndroidKeyStoreFile.Remove(alias); }

        public IKey GetKey(string alias, char[] password)
        {
            var e = Entry(alias);
            if (e == null) return null;
            var key = Convert.FromBase64String(e["key"]);
            // The key returned here gives its bytes from GetEncoded, while keys held by Android's
            // Keystore return null from getEncoded because their material cannot be exported.
            return e["kind"] == "rsa" ? new RsaPrivateKey(key) : new SecretKeySpec(key, e["alg"]);
        }

        public Cert.Certificate GetCertificate(string alias)
        {
            var e = Entry(alias);
            return e?["kind"] == "rsa" ? new Cert.Certificate(((RsaPrivateKey)GetKey(alias, null)).PublicKey(), e["subject"]) : null;
        }

        public IEntry GetEntry(string alias, IProtectionParameter protParam) => GetKey(alias, null) switch
        {
            RsaPrivateKey k => new PrivateKeyEntry(k, GetCertificate(alias)),
            ISecretKey k => new SecretKeyEntry(k),
            _ => null
        };

        public interface IEntry { }
        public interface IProtectionParameter { }
        public interface ILoadStoreParameter { }

        public sealed class PrivateKeyEntry : Java.Lang.Object, IEntry
        {
            internal PrivateKeyEntry(IPrivateKey privateKey, Cert.Certificate certificate) { PrivateKey = privateKey; Certificate = certificate; }
            public IPrivateKey PrivateKey { get; }
            public Cert.Certificate Certificate { get; }
        }

        public sealed class SecretKeyEntry : Java.Lang.Object, IEntry
        {
            internal SecretKeyEntry(ISecretKey secretKey) { SecretKey = secretKey; }
            public ISecretKey SecretKey { get; }
        }
    }

    public sealed class KeyPairGenerator : Java.Lang.Object
    {
        readonly bool keyStore;
        string alias, subject;
        int keySize = 2048;

        KeyPairGenerator(bool keyStore) { this.keyStore = keyStore; }

        public static KeyPairGenerator GetInstance(string algorithm, string provider)
        {
            // Only RSA is generated here, while Java's KeyPairGenerator also offers other
            // algorithms such as EC.
            if (!algorithm.Equals("RSA", StringComparison.OrdinalIgnoreCase)) throw new NoSuchAlgorithmException(algorithm);
            return new KeyPairGenerator(provider == "AndroidKeyStore");
        }

        public void Initialize(IAlgorithmParameterSpec @params)
        {
            switch (@params)
            {
                case Android.Security.KeyPairGeneratorSpec s: alias = s.Alias; subject = s.Subject?.Name; keySize = s.KeySize > 0 ? s.KeySize : 2048; break;
                // Only the alias, subject and key size are read from either spec; purposes, block
                // modes, paddings, serial numbers and validity dates are kept in the spec but
                // never enforced, unlike Android's Keystore, which limits each key to the uses it
                // was generated for.
                case Android.Security.Keystore.KeyGenParameterSpec s: alias = s.KeystoreAlias; subject = s.CertificateSubject?.Name; keySize = s.KeySize > 0 ? s.KeySize : 2048; break;
                default: throw new ArgumentException("Unsupported spec " + @params);
            }
        }

        public KeyPair GenerateKeyPair()
        {
            using var rsa = RSA.Create(keySize);
            var pkcs8 = rsa.ExportPkcs8PrivateKey();
            if (keyStore && alias != null)
                AndroidKeyStoreFile.Put(alias, new() { ["kind"] = "rsa", ["alg"] = "RSA", ["key"] = Convert.ToBase64String(pkcs8), ["subject"] = subject ?? "CN=" + alias });
            return new KeyPair(new RsaPublicKey(rsa.ExportSubjectPublicKeyInfo()), new RsaPrivateKey(pkcs8));
        }
    }
}

namespace Java.Security.Cert
{
    public class Certificate : Java.Lang.Object
    {
        internal Certificate(IPublicKey publicKey, string subject) { PublicKey = publicKey; Subject = subject; }
        public IPublicKey PublicKey { get; }
        public string Subject { get; }
    }
}

namespace Javax.Security.Auth.X500
{
    public sealed class X500Principal : Java.Lang.Object
    {
        public X500Principal(string name) { Name = name; }
        public string Name { get; }
    }
}

namespace Javax.Crypto
{
    public interface ISecretKey : IKey { }

    public class BadPaddingException : GeneralSecurityException { public BadPaddingException(string message) : base(message) { } }

    public enum CipherMode { EncryptMode = 1, DecryptMode = 2 }

    public sealed class KeyGenerator : Java.Lang.Object
    {
        readonly bool keyStore;
        string alias;
        int keySize = 128;

        KeyGenerator(bool keyStore) { this.keyStore = keyStore; }

        public static KeyGenerator GetInstance(string algorithm) => GetInstance(algorithm, null);

        public static KeyGenerator GetInstance(string algorithm, string provider)
        {
            // Only AES is accepted here, while Java's KeyGenerator also offers algorithms such as
            // HmacSHA256.
            if (!algorithm.Equals("AES", StringComparison.OrdinalIgnoreCase)) throw new NoSuchAlgorithmException(algorithm);
            return new KeyGenerator(provider == "AndroidKeyStore");
        }

        public void Init(IAlgorithmParameterSpec @params)
        {
            // A spec of another type fails here with an InvalidCastException, where Java's
            // KeyGenerator.init throws InvalidAlgorithmParameterException.
            var spec = (Android.Security.Keystore.KeyGenParameterSpec)@params;
            alias = spec.KeystoreAlias;
            if (spec.KeySize > 0) keySize = spec.KeySize;
        }

        public ISecretKey GenerateKey()
        {
            var key = RandomNumberGenerator.GetBytes(keySize / 8);
            if (keyStore && alias != null)
                AndroidKeyStoreFile.Put(alias, new() { ["kind"] = "secret", ["alg"] = "AES", ["key"] = Convert.ToBase64String(key) });
            return new SecretKeySpec(key, "AES");
        }
    }

    // Transformations: RSA/ECB/PKCS1Padding, AES/CBC|ECB/PKCS5Padding|PKCS7Padding|NoPadding, AES/GCM/NoPadding.
    public sealed class Cipher : Java.Lang.Object
    {
        readonly string algorithm, mode, padding;
        CipherMode opmode;
        IKey key;
        byte[] iv;
        int tagBits = 128;

        Cipher(string algorithm, string mode, string padding) { this.algorithm = algorithm; this.mode = mode; this.padding = padding; }

        public static Cipher GetInstance(string transformation)
        {
            var parts = transformation.ToUpperInvariant().Split('/');
            var algorithm = parts[0];
            var mode = parts.Length > 1 ? parts[1] : "ECB";
            var padding = parts.Length > 2 ? parts[2] : algorithm == "RSA" ? "PKCS1PADDING" : "PKCS5PADDING";
            // Far fewer transformations pass than on Android: RSA only with PKCS1 padding, so a
            // transformation such as RSA/ECB/OAEPPadding throws NoSuchAlgorithmException here.
            var ok = algorithm == "RSA" ? (mode == "ECB" || mode == "NONE") && padding == "PKCS1PADDING"
                : algorithm == "AES" && (mode == "GCM" ? padding == "NOPADDING" : (mode == "CBC" || mode == "ECB") && (padding == "PKCS5PADDING" || padding == "PKCS7PADDING" || padding == "NOPADDING"));
            return ok ? new Cipher(algorithm, mode, padding) : throw new NoSuchAlgorithmException("Cannot find any provider supporting " + transformation);
        }

        public void Init(CipherMode opmode, IKey key) => Init(opmode, key, null);

        public void Init(CipherMode opmode, IKey key, IAlgorithmParameterSpec @params)
        {
            if (key == null || !key.Algorithm.Equals(algorithm, StringComparison.OrdinalIgnoreCase)) throw new InvalidKeyException("Key does not suit " + algorithm);
            this.opmode = opmode;
            this.key = key;
            // A caller-supplied IV is taken for encryption even when the key's spec requires
            // randomized encryption, which Android's Keystore refuses for keys that require it.
            iv = @params switch { IvParameterSpec p => p.GetIV(), GCMParameterSpec g => g.GetIV(), _ => null };
            if (@params is GCMParameterSpec gcm) tagBits = gcm.TLen;
            if (algorithm == "AES" && mode != "ECB" && iv == null)
            {
                if (opmode == CipherMode.DecryptMode) throw new InvalidKeyException("IV required when decrypting");
                iv = RandomNumberGenerator.GetBytes(mode == "GCM" ? 12 : 16);
            }
        }

        public byte[] GetIV() => (byte[])iv?.Clone();

        /// <summary>
        /// State is not reset after DoFinal, so a second encryption reuses the same IV, including
        /// under GCM, where Java's Cipher throws rather than reuse an IV for encryption.
        /// </summary>
        public byte[] DoFinal(byte[] input)
        {
            if (key == null) throw new InvalidOperationException("Cipher not initialized");
            try
            {
                return algorithm == "RSA" ? Rsa(input) : Aes(input);
            }
            catch (CryptographicException e)
            {
                throw new BadPaddingException(e.Message);
            }
        }

        byte[] Rsa(byte[] input)
        {
            using var rsa = RSA.Create();
            if (opmode == CipherMode.EncryptMode && key is IPublicKey pub)
            {
                rsa.ImportSubjectPublicKeyInfo(pub.GetEncoded(), out _);
                return rsa.Encrypt(input, RSAEncryptionPadding.Pkcs1);
            }
            if (opmode == CipherMode.DecryptMode && key is IPrivateKey priv)
            {
                rsa.ImportPkcs8PrivateKey(priv.GetEncoded(), out _);
                return rsa.Decrypt(input, RSAEncryptionPadding.Pkcs1);
            }
            // A key of the wrong kind fails only when DoFinal runs, not in Init, and Java's Cipher
            // also accepts a private key for RSA encryption, which this stub refuses.
            throw new InvalidKeyException("RSA encrypts with a public key and decrypts with a private key here");
        }

        byte[] Aes(byte[] input)
        {
            var k = key.GetEncoded();
            if (mode == "GCM")
            {
                var tag = tagBits / 8;
                using var gcm = new AesGcm(k, tag);
                if (opmode == CipherMode.EncryptMode)
                {
                    var output = new byte[input.Length + tag];
                    gcm.Encrypt(iv, input, output.AsSpan(0, input.Length), output.AsSpan(input.Length));
                    return output;
                }
                if (input.Length < tag) throw new BadPaddingException("Input too short for the GCM tag");
                var plain = new byte[input.Length - tag];
                gcm.Decrypt(iv, input.AsSpan(0, plain.Length), input.AsSpan(plain.Length), plain);
                return plain;
            }
            using var aes = System.Security.Cryptography.Aes.Create();
            aes.Key = k;
            var pad = padding == "NOPADDING" ? PaddingMode.None : PaddingMode.PKCS7;
            return (mode, opmode) switch
            {
                ("CBC", CipherMode.EncryptMode) => aes.EncryptCbc(input, iv, pad),
                ("CBC", _) => aes.DecryptCbc(input, iv, pad),
                (_, CipherMode.EncryptMode) => aes.EncryptEcb(input, pad),
                _ => aes.DecryptEcb(input, pad)
            };
        }
    }

    // Cipher streams over .NET streams: the whole input goes through DoFinal.
    public sealed class CipherOutputStream : Java.IO.OutputStream
    {
        readonly Stream os;
        readonly Cipher cipher;
        readonly MemoryStream pending = new MemoryStream();
        bool closed;

        public CipherOutputStream(Stream os, Cipher c) { this.os = os; cipher = c; }

        public override void Write(byte[] b, int off, int len) => pending.Write(b, off, len);

        /// <summary>
        /// All written bytes are encrypted together only here, and the underlying stream is flushed
        /// but left open, while Java's CipherOutputStream.close also closes the stream it wraps.
        /// </summary>
        public override void Close()
        {
            if (closed) return;
            closed = true;
            var output = cipher.DoFinal(pending.ToArray());
            os.Write(output, 0, output.Length);
            os.Flush();
        }
    }

    public sealed class CipherInputStream : Java.Lang.Object
    {
        readonly Stream input;
        readonly Cipher cipher;
        byte[] output;
        int position;

        public CipherInputStream(Stream @is, Cipher c) { input = @is; cipher = c; }

        /// <summary>
        /// The whole input is read and deciphered on the first call, while Java's CipherInputStream
        /// processes it in chunks as it is read.
        /// </summary>
        public int Read()
        {
            if (output == null)
            {
                var all = new MemoryStream();
                input.CopyTo(all);
                output = cipher.DoFinal(all.ToArray());
            }
            return position < output.Length ? output[position++] : -1;
        }
    }
}

namespace Javax.Crypto.Spec
{
    public class IvParameterSpec : Java.Lang.Object, IAlgorithmParameterSpec
    {
        readonly byte[] iv;
        public IvParameterSpec(byte[] iv) { this.iv = (byte[])iv.Clone(); }
        public byte[] GetIV() => (byte[])iv.Clone();
    }

    public class GCMParameterSpec : Java.Lang.Object, IAlgorithmParameterSpec
    {
        readonly byte[] iv;
        public GCMParameterSpec(int tLen, byte[] src) { TLen = tLen; iv = (byte[])src.Clone(); }
        public int TLen { get; }
        public byte[] GetIV() => (byte[])iv.Clone();
    }

    public class SecretKeySpec : Java.Lang.Object, ISecretKey
    {
        readonly byte[] key;
        public SecretKeySpec(byte[] key, string algorithm) { this.key = (byte[])key.Clone(); Algorithm = algorithm; }
        public string Algorithm { get; }
        public byte[] GetEncoded() => (byte[])key.Clone();
    }
}

namespace Android.Security
{
    using Java.Math;
    using Java.Util;
    using Javax.Security.Auth.X500;

    public sealed class KeyPairGeneratorSpec : Java.Lang.Object, IAlgorithmParameterSpec
    {
        public string Alias { get; private set; }
        public X500Principal Subject { get; private set; }
        public BigInteger SerialNumber { get; private set; }
        public Date StartDate { get; private set; }
        public Date EndDate { get; private set; }
        public int KeySize { get; private set; } = -1;

        public sealed class Builder : Java.Lang.Object
        {
            readonly KeyPairGeneratorSpec spec = new KeyPairGeneratorSpec();
            public Builder(Android.Content.Context context) { }
            public Builder SetAlias(string alias) { spec.Alias = alias; return this; }
            public Builder SetSubject(X500Principal subject) { spec.Subject = subject; return this; }
            public Builder SetSerialNumber(BigInteger serialNumber) { spec.SerialNumber = serialNumber; return this; }
            public Builder SetStartDate(Date startDate) { spec.StartDate = startDate; return this; }
            public Builder SetEndDate(Date endDate) { spec.EndDate = endDate; return this; }
            public Builder SetKeySize(int keySize) { spec.KeySize = keySize; return this; }
            /// <summary>
            /// Build returns the builder's one spec without checking it, so later setter calls
            /// still change it, while Android's builder makes a new spec and throws
            /// IllegalArgumentException if the alias, subject, serial number or dates are missing.
            /// </summary>
            public KeyPairGeneratorSpec Build() => spec;
        }
    }
}

namespace Android.Security.Keystore
{
    using Java.Math;
    using Java.Util;
    using Javax.Security.Auth.X500;

    [Flags]
    public enum KeyStorePurpose { Encrypt = 1, Decrypt = 2, Sign = 4, Verify = 8 }

    public static class KeyProperties
    {
        public const string KeyAlgorithmAes = "AES";
        public const string KeyAlgorithmRsa = "RSA";
        public const string BlockModeCbc = "CBC";
        public const string EncryptionPaddingPkcs7 = "PKCS7Padding";
    }

    public sealed class KeyGenParameterSpec : Java.Lang.Object, IAlgorithmParameterSpec
    {
        KeyGenParameterSpec(string alias, KeyStorePurpose purposes) { KeystoreAlias = alias; Purposes = purposes; }

        public string KeystoreAlias { get; }
        public KeyStorePurpose Purposes { get; }
        public int KeySize { get; private set; } = -1;
        public string[] BlockModes { get; private set; } = Array.Empty<string>();
        public string[] EncryptionPaddings { get; private set; } = Array.Empty<string>();
        public bool IsRandomizedEncryptionRequired { get; private set; } = true;
        public X500Principal CertificateSubject { get; private set; }
        public BigInteger CertificateSerialNumber { get; private set; }
        public Date KeyValidityStart { get; private set; }
        public Date KeyValidityEnd { get; private set; }

        public sealed class Builder : Java.Lang.Object
        {
            readonly KeyGenParameterSpec spec;
            public Builder(string keystoreAlias, KeyStorePurpose purposes) { spec = new KeyGenParameterSpec(keystoreAlias, purposes); }
            public Builder SetKeySize(int keySize) { spec.KeySize = keySize; return this; }
            public Builder SetBlockModes(params string[] blockModes) { spec.BlockModes = blockModes; return this; }
            public Builder SetEncryptionPaddings(params string[] paddings) { spec.EncryptionPaddings = paddings; return this; }
            public Builder SetRandomizedEncryptionRequired(bool required) { spec.IsRandomizedEncryptionRequired = required; return this; }
            public Builder SetCertificateSubject(X500Principal subject) { spec.CertificateSubject = subject; return this; }
            public Builder SetCertificateSerialNumber(BigInteger serialNumber) { spec.CertificateSerialNumber = serialNumber; return this; }
            public Builder SetKeyValidityStart(Date startDate) { spec.KeyValidityStart = startDate; return this; }
            public Builder SetKeyValidityEnd(Date endDate) { spec.KeyValidityEnd = endDate; return this; }
            public KeyGenParameterSpec Build() => spec;
        }
    }
}
