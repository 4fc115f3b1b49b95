/*
 * Gives fingerprint authentication a cipher that works only after the user has authenticated. The
 * constructor opens the Android keystore. BuildCryptoObject sets up an AES/CBC/PKCS7 encryption
 * cipher with the key from GetKey, and GetKey generates that key under the given name the first
 * time no entry exists.
 */
using Android.Security.Keystore;
using AndroidX.Core.Hardware.Fingerprint;
using Java.Security;
using Javax.Crypto;

namespace SylaFen.Android.Classes
{
    /// <summary>
    /// Builds the crypto object for a fingerprint request: an AES cipher over the key named keyName
    /// in the Android keystore, created on first use.
    /// </summary>
    public class CryptoObjectHelper
    {
        const string KeystoreName = "AndroidKeyStore";
        /// <summary>
        /// The mode and padding here must match what the key is generated with, because the
        /// keystore refuses a cipher the key does not allow.
        /// </summary>
        const string Transformation = KeyProperties.KeyAlgorithmAes + "/" + KeyProperties.BlockModeCbc + "/" + KeyProperties.EncryptionPaddingPkcs7;

        readonly string _keyName;
        readonly KeyStore _keystore;

        public CryptoObjectHelper(string keyName)
        {
            _keyName = keyName;
            _keystore = KeyStore.GetInstance(KeystoreName);
            // The keystore must be loaded before any lookup, and it takes no stream or password.
            _keystore.Load(null);
        }

        public FingerprintManagerCompat.CryptoObject BuildCryptoObject()
        {
            var cipher = Cipher.GetInstance(Transformation);
            cipher.Init(CipherMode.EncryptMode, GetKey());
            return new FingerprintManagerCompat.CryptoObject(cipher);
        }

        private IKey GetKey()
        {
            if (!_keystore.IsKeyEntry(_keyName))
            {
                var keyGenerator = KeyGenerator.GetInstance(KeyProperties.KeyAlgorithmAes, KeystoreName);
                // A key generated through the keystore provider is stored under _keyName at once,
                // so the GetKey call below finds it on this and every later call.
                keyGenerator.Init(new KeyGenParameterSpec.Builder(_keyName, KeyStorePurpose.Encrypt | KeyStorePurpose.Decrypt)
                    .SetBlockModes(KeyProperties.BlockModeCbc)
                    .SetEncryptionPaddings(KeyProperties.EncryptionPaddingPkcs7)
                    .SetUserAuthenticationRequired(true)
                    .Build());
                keyGenerator.GenerateKey();
            }

            return _keystore.GetKey(_keyName, null);
        }
    }
}
