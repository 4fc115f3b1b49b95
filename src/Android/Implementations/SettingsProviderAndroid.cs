/*
 * Persists typed settings in Android SharedPreferences, either the default preferences or a named
 * private file, and can encrypt them through an IEncryptionProvider using the key given at
 * construction. Writes go through AddOrUpdateValue into AddUpdateValue, which maps the value's
 * TypeCode to a SharedPreferences storage type; reads go into GetValueDefault, which maps the
 * stored value back and converts it. Encrypted values are always stored as strings. Every
 * operation runs under one lock, and because Monitor locks are reentrant the read path can call
 * Remove and AddOrUpdateValue while already holding it.
 */
using Android.Content;
using Android.Preferences;
using Android.Runtime;
using System;
using System.Globalization;
using SylaFen.Abstractions;

namespace SylaFen.Android.Implementations
{
    /// <summary>
    /// Keeps all members from being stripped by the Xamarin linker.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class SettingsProviderAndroid : ISettingsProvider
    {
        readonly Context _context;
        private readonly IEncryptionProvider _encryptionProvider;
        /// <summary>
        /// Passed on every encrypt and decrypt call, so values can only be read back with the same
        /// key they were written with.
        /// </summary>
        private readonly string _encryptionKey;


        /// <summary>
        /// A null or whitespace file name selects the default shared preferences; any other name
        /// opens a private file with that name.
        /// </summary>
        ISharedPreferences GetSharedPreference(string fileName)
        {
            return string.IsNullOrWhiteSpace(fileName)
                ? PreferenceManager.GetDefaultSharedPreferences(_context)
                : _context.GetSharedPreferences(fileName, FileCreationMode.Private);
        }

        /// <summary>
        /// Uses Default Encryption, with new key..but WILL NOT work with the older implementation that was released due to new encryption key
        /// </summary>
        /// <param name="applicationContext"></param>
        public SettingsProviderAndroid(Context applicationContext) : this(applicationContext, new Common.Mobile.Application.EncryptionProviderXor(), "ENCRYPTION_KEY_PLACEHOLDER")
        {
        }

        /// <summary>
        /// Guards every SharedPreferences access in this class; reentrant locking lets the
        /// migration code nest calls without deadlock.
        /// </summary>
        readonly object _locker = new object();

        /// <summary>
        /// A null provider is accepted here; AddOrUpdateValue throws NotSupportedException if
        /// encryption is then requested.
        /// </summary>
        public SettingsProviderAndroid(Context applicationContext, IEncryptionProvider encryptionProvider, string encryptionKey)
        {
            _context = applicationContext;
            _encryptionProvider = encryptionProvider;
            _encryptionKey = encryptionKey;
        }

        /// <summary>
        /// Gets the value or default.
        /// </summary>
        /// <returns>The value or default.</returns>
        /// <param name="key">Key.</param>
        /// <param name="encrypted">If set to <c>true</c> encrypted.</param>
        /// <typeparam name="T">The 1st type parameter.</typeparam>
        public T GetValueOrDefault<T>(string key, bool encrypted)
        {
            // Both shorter overloads forward to the full overload with a null file name, i.e. the
            // default preferences.
            return GetValueOrDefault<T>(key, default, null, encrypted);
        }

        public T GetValueOrDefault<T>(string key, T defaultValue, bool encrypted)
        {
            return GetValueOrDefault<T>(key, defaultValue, null, encrypted);
        }

        /// <summary>
        /// The preferences wrapper is disposed right after the read, while the lock is still held.
        /// </summary>
        public T GetValueOrDefault<T>(string key, T defaultValue = default, string fileName = null, bool encrypted = false)
        {
            lock (_locker)
            {
                using (var prefs = GetSharedPreference(fileName))
                {
                    return GetValueDefault(prefs, key, defaultValue, encrypted, fileName);
                }
            }
        }

        public bool AddOrUpdateValue<T>(string key, T value, bool encrypted)
        {
            return AddOrUpdateValue(key, value, null, encrypted);
        }

        /// <summary>
        /// Nullable&lt;T&gt; is unwrapped, so an int? is stored as Int32. Unencrypted values go
        /// straight to AddUpdateValue by TypeCode. Encrypted values are encrypted from
        /// value.ToString(), which uses the current culture, and stored as strings; a null value is
        /// stored unencrypted as an empty string, since Convert.ToString of null gives an empty
        /// string.
        /// </summary>
        public bool AddOrUpdateValue<T>(string key, T value, string fileName = null, bool encrypted = false)
        { 
            if (encrypted && _encryptionProvider == null)
                throw new NotSupportedException("Must set encryption provider to save setting"); 
            Type type = typeof(T); 
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Nullable<>)) 
                type = Nullable.GetUnderlyingType(type); 

            var typeCode = Type.GetTypeCode(type); 

            if(!encrypted)
                return AddUpdateValue(key, value, typeCode, fileName);

            if (value == null)
                return AddUpdateValue(key, null, TypeCode.String, fileName);
             
             var encryptedValue = _encryptionProvider.EncryptData(value.ToString(), _encryptionKey);
             return AddUpdateValue(key, encryptedValue, TypeCode.String, fileName);
        }

        /// <summary>
        /// Commit writes the removal synchronously, so a read that follows does not see the key.
        /// </summary>
        public void Remove(string key, string fileName = null)
        {
            lock (_locker)
            {
                using (var prefs = GetSharedPreference(fileName))
                {
                    using (var editor = prefs.Edit())
                    {
                        editor.Remove(key);
                        editor.Commit();
                    }
                }
            }
        }

        /// <summary>
        /// Empties the whole selected file, including keys not written through this class.
        /// </summary>
        public void Clear(string fileName = null)
        {
            lock (_locker)
            {
                using (var prefs = GetSharedPreference(fileName))
                {
                    using (var editor = prefs.Edit())
                    {
                        editor.Clear();
                        editor.Commit();
                    }
                }
            }
        }

        /// <summary>
        /// Reports only that the key is present; it does not check the stored type or whether the
        /// value is encrypted.
        /// </summary>
        public bool Contains(string key, string fileName = null)
        {
            lock (_locker)
            {
                using (var prefs = GetSharedPreference(fileName))
                {
                    return prefs.Contains(key);
                }
            }
        }

        #region Private Helpers

        /// <summary>
        /// Returns true on every path that completes. Unsupported types throw ArgumentException
        /// before Commit, so nothing is written for them.
        /// </summary>
        private bool AddUpdateValue(string key,
                                    object value,
                                    TypeCode typeCode,
                                    string fileName)
        {
            lock (_locker)
            {
                using (var prefs = GetSharedPreference(fileName))
                {
                    using (var editor = prefs.Edit())
                    {
                        switch (typeCode)
                        {
                            // SharedPreferences has no decimal type, so decimals are stored as
                            // invariant-culture strings; e.g. 1.5m is stored as "1.5" whatever the
                            // device culture.
                            case TypeCode.Decimal:
                                editor.PutString(key, Convert.ToString(value, CultureInfo.InvariantCulture));
                                break;
                            case TypeCode.Boolean:
                                editor.PutBoolean(key, Convert.ToBoolean(value));
                                break;
                            case TypeCode.Int64:
                                editor.PutLong(key, Convert.ToInt64(value, CultureInfo.InvariantCulture));
                                break;
                            case TypeCode.String:
                                editor.PutString(key, Convert.ToString(value));
                                break;
                            case TypeCode.Double:
                                // Doubles are stored as invariant strings as well, which keeps
                                // precision a float would lose; very small or large values come
                                // out in E-notation, e.g. 1E-07.
                                var doubleString = Convert.ToString(value, CultureInfo.InvariantCulture);
                                editor.PutString(key, doubleString);
                                break;
                            case TypeCode.Int32:
                                editor.PutInt(key, Convert.ToInt32(value, CultureInfo.InvariantCulture));
                                break;
                            case TypeCode.Single:
                                editor.PutFloat(key, Convert.ToSingle(value, CultureInfo.InvariantCulture));
                                break;
                            case TypeCode.DateTime:
                                // Converted to UTC and stored as negated ticks; the negative sign
                                // tells the reader to rebuild a UTC value. An Unspecified value is
                                // treated as local by ToUniversalTime, and a value of zero ticks
                                // stays zero.
                                editor.PutLong(key, -Convert.ToDateTime(value).ToUniversalTime().Ticks);
                                break;
                            default:
                                // Guid has TypeCode.Object, so it lands here and is stored in its
                                // default hyphenated text form.
                                if (value is Guid)
                                    editor.PutString(key, ((Guid)value).ToString());
                                else
                                    throw new ArgumentException($"Value of type {typeCode} is not supported.");
                                break;
                        }

                        editor.Commit();
                    }
                }

                return true;
            }
        }

        /// <summary>
        /// Reverses AddUpdateValue's TypeCode mapping; the caller supplies the open preferences and
        /// already holds the lock.
        /// </summary>
        private T GetValueDefault<T>(ISharedPreferences sharedPreferences,
                                     string key,
                                     T defaultValue,
                                     bool encrypted,
                                     string fileName)
        {
            Type type = typeof(T);
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Nullable<>))
                type = Nullable.GetUnderlyingType(type);

            object value;
            TypeCode typeCode = Type.GetTypeCode(type);
            // Set when an entry stored as a long is found and removed, so the value is rewritten
            // in the string format before returning.
            bool didUpgrade = false;

            // A key that was never written gives defaultValue, whatever the type.
            if (!sharedPreferences.Contains(key))
                return defaultValue;

            if (encrypted)
            {
                // The stored string is decrypted first; the Convert calls below use the current
                // culture, as does value.ToString() on the write side.
                var decryptedString = _encryptionProvider.DecryptData(sharedPreferences.GetString(key, ""), _encryptionKey);

                switch (typeCode)
                {
                    case TypeCode.Decimal:
                        value = Convert.ToDecimal(decryptedString);
                        break;
                    case TypeCode.Boolean:
                        value = Convert.ToBoolean(decryptedString);
                        break;
                    case TypeCode.Int64:
                        value = Convert.ToInt64(decryptedString);
                        break;
                    case TypeCode.String:
                        value = decryptedString;
                        break;
                    case TypeCode.Double:
                        value = Convert.ToDouble(decryptedString);
                        break;
                    case TypeCode.Int32:
                        value = Convert.ToInt32(decryptedString);
                        break;
                    case TypeCode.Single:
                        value = Convert.ToSingle(decryptedString);
                        break;
                    case TypeCode.DateTime:
                        value = Convert.ToDateTime(decryptedString);
                        break;
                    default:
                        // Text that does not parse gives Guid.Empty.
                        if (type == typeof(Guid))
                        {
                            Guid.TryParse(decryptedString, out Guid guid);
                            value = guid;
                        }
                        else
                            throw new ArgumentException($"Value of type {typeCode} is not supported.");
                        break;
                }
            }
            else
            {
                switch (typeCode)
                {
                    case TypeCode.Decimal:
                        var savedDecimalString = string.Empty;

                        try
                        {
                            // GetString throws ClassCastException when the key holds a long, which
                            // is how a decimal stored as a number is detected.
                            savedDecimalString = sharedPreferences.GetString(key, string.Empty);
                        }
                        catch (Java.Lang.ClassCastException)
                        {
                            Console.WriteLine($"Settings 1.5 change, have to remove key.");
                            try
                            {
                                Console.WriteLine($"Attempting to get old value.");
                                // The default is truncated to a long only to satisfy GetLong; e.g.
                                // a stored long 42 becomes the text "42" and then 42m below.
                                var oldValue = sharedPreferences.GetLong(key, (long)Convert.ToDecimal(defaultValue, CultureInfo.InvariantCulture));
                                savedDecimalString = oldValue.ToString();
                                Console.WriteLine($"Old value has been parsed and will be updated and saved.");
                            }
                            catch (Java.Lang.ClassCastException)
                            {
                                Console.WriteLine($"Could not parse old value, will be lost.");
                            }

                            // The mis-typed entry is removed whether or not its value could be
                            // recovered; Remove re-enters the lock this read already holds.
                            Remove(key, fileName);
                            didUpgrade = true;
                        }

                        // An empty string, from a lost value or a stored empty string, gives
                        // defaultValue as a decimal; a null default becomes 0m, since
                        // Convert.ToDecimal of null is zero.
                        if (string.IsNullOrWhiteSpace(savedDecimalString))
                        {
                            value = Convert.ToDecimal(defaultValue, CultureInfo.InvariantCulture);
                        }
                        else
                        {
                            value = Convert.ToDecimal(savedDecimalString, CultureInfo.InvariantCulture);
                        }

                        if (didUpgrade)
                        {
                            // Rewrites the recovered or default value as an invariant string, so
                            // later reads no longer take the catch path.
                            AddOrUpdateValue(key, (decimal)value, fileName, encrypted: false);
                        }

                        break;
                    case TypeCode.Boolean:
                        // Boolean, Int64, Int32 and Single are stored natively and read directly;
                        // since the key exists the default is not returned, and a value stored as
                        // another type throws ClassCastException.
                        value = sharedPreferences.GetBoolean(key, Convert.ToBoolean(defaultValue));
                        break;
                    case TypeCode.Int64:
                        value = sharedPreferences.GetLong(key, Convert.ToInt64(defaultValue, CultureInfo.InvariantCulture));
                        break;
                    case TypeCode.String:
                        value = sharedPreferences.GetString(key, Convert.ToString(defaultValue));
                        break;
                    case TypeCode.Double:
                        var savedDoubleString = string.Empty;

                        try
                        {
                            savedDoubleString = sharedPreferences.GetString(key, string.Empty);
                        }
                        catch (Java.Lang.ClassCastException)
                        {
                            Console.WriteLine($"Settings 1.5  change, have to remove key.");
                            try
                            {
                                Console.WriteLine($"Attempting to get old value.");
                                // Same recovery as for decimals: a long-typed entry is read,
                                // turned into text, removed, and rewritten as a string below.
                                var oldValue = sharedPreferences.GetLong(key, (long)Convert.ToDouble(defaultValue, CultureInfo.InvariantCulture));
                                savedDoubleString = oldValue.ToString();
                                Console.WriteLine($"Old value has been parsed and will be updated and saved.");
                            }
                            catch (Java.Lang.ClassCastException)
                            {
                                Console.WriteLine($"Could not parse old value, will be lost.");
                            }

                            Remove(key, fileName);
                            didUpgrade = true;
                        }

                        // An empty saved string returns defaultValue unchanged, which can be null
                        // when T is double?.
                        if (string.IsNullOrWhiteSpace(savedDoubleString))
                        {
                            value = defaultValue;
                        }
                        else
                        {
                            var parsed = 0.0;
                            // NumberStyles.Float accepts the E-notation that the writer uses for
                            // small and large values. A string that fails to parse becomes
                            // double.MinValue.
                            if (!Double.TryParse(savedDoubleString, System.Globalization.NumberStyles.Float | System.Globalization.NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out parsed))
                            {
                                parsed = double.MinValue;
                            }
                            value = parsed;
                        }

                        if (didUpgrade)
                        {
                            // The cast to double? allows a null value to be passed;
                            // AddOrUpdateValue unwraps it to Double.
                            AddOrUpdateValue(key, (double?)value, fileName, encrypted: false);
                        }
                        break;
                    case TypeCode.Int32:
                        value = sharedPreferences.GetInt(key, Convert.ToInt32(defaultValue, CultureInfo.InvariantCulture));
                        break;
                    case TypeCode.Single:
                        value = sharedPreferences.GetFloat(key, Convert.ToSingle(defaultValue, CultureInfo.InvariantCulture));
                        break;
                    case TypeCode.DateTime:
                        // Non-negative ticks come back with unspecified kind, and negative ticks
                        // come back as UTC.
                        var ticks = sharedPreferences.GetLong(key, 0);
                        // E.g. a stored -5 rebuilds 5 ticks as a UTC DateTime, while a stored 5
                        // gives 5 ticks with unspecified kind.
                        value = ticks >= 0 ? new DateTime(ticks) : new DateTime(-ticks, DateTimeKind.Utc);
                        break;
                    default:
                        if (type == typeof(Guid))
                        {
                            // Text that does not parse gives Guid.Empty.
                            Guid.TryParse(sharedPreferences.GetString(key, Guid.Empty.ToString()), out Guid guid);
                            value = guid;
                        }
                        else
                            throw new ArgumentException($"Value of type {typeCode} is not supported.");
                        break;
                }
            }

            // A null value, such as a null defaultValue passed through on the double path, falls
            // back to defaultValue; otherwise the boxed result is unboxed to T, which also works
            // when T is Nullable<T>.
            if (value == null)
            {
                return defaultValue;
            }
            else
            {
                return (T)value;
            }
        }
        #endregion
    }
}
