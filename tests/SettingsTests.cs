/*
 * Exercises the settings provider resolved from the app container against Android shared
 * preferences, checking each value by reading it back through the provider and, in places,
 * straight from the preferences file. A null file name selects the default preferences that Prefs
 * also reads, while a name selects a separate file, so the tests can show writes, removals and
 * clears staying in one file. Other tests pin down the stored form: encrypted strings as Base64 of
 * XORed UTF-8 bytes, dates as negated UTC ticks, and raw longs rewritten as strings on first read.
 */
using System;
using System.Linq;
using System.Text;
using Android.App;
using Android.Content;
using Android.Preferences;
using SylaFen.Abstractions;
using SylaFen.Android.Implementations;
using Xunit;

namespace Tests
{
    public class SettingsTests
    {
        /// <summary>
        /// Both properties call the container or preference manager on every access, which is why
        /// tests copy S into a local when they use it many times.
        /// </summary>
        static ISettingsProvider S => App.Resolve<ISettingsProvider>();
        static ISharedPreferences Prefs => PreferenceManager.GetDefaultSharedPreferences(Application.Context);

        [Fact]
        public void AppStoresAndReadsASetting()
        {
            S.AddOrUpdateValue("job", "hello");
            Assert.Equal("hello", S.GetValueOrDefault<string>("job"));
        }

        [Fact]
        public void EveryTypeRoundTripsPerFileAndMissingKeysGiveTheDefault()
        {
            var s = S;
            var g = Guid.NewGuid();
            // Null selects the default preferences file, so each type is checked once there and
            // once in the file called "named".
            foreach (var f in new[] { null, "named" })
            {
                // The named pass first sees the keys missing, though the default file holds them.
                void Check<T>(string k, T v, T d)
                {
                    // Each check reads before it writes, so a key already present in that file
                    // would fail this first assert.
                    Assert.Equal(d, s.GetValueOrDefault(k, d, f));
                    s.AddOrUpdateValue(k, v, f);
                    Assert.Equal(v, s.GetValueOrDefault(k, d, f));
                }
                Check("str", "a", "z"); Check("bool", true, false); Check("int", 5, 1); Check("long", 1L << 40, 2L);
                Check("float", 1.5f, 0f); Check("dbl", 2.25, 1.0); Check("dec", 12.5m, 3m); Check("guid", g, Guid.Empty);
                // The nullable double case uses a null default, so a missing key must read back as
                // null rather than zero.
                Check("dt", DateTime.UtcNow, new DateTime(2000, 1, 1)); Check<int?>("nint", 9, 3); Check<double?>("ndbl", 1.5, null);
            }
        }

        [Fact]
        public void EncryptedValuesAreStoredXoredAndNeedAProvider()
        {
            S.AddOrUpdateValue("enc", "secret", true);
            S.AddOrUpdateValue("encd", 12.5m, true);
            // Reading through Prefs bypasses the provider, so raw is the stored text of the
            // encrypted write to the default file.
            var raw = Prefs.GetString("enc", null);
            var key = "ENCRYPTION_KEY_PLACEHOLDER";
            Assert.NotEqual("secret", raw);
            // Decoding reverses the stored form: Base64 to bytes, then each byte XORed with the
            // key character at its index modulo the key length, then UTF-8; byte 7, for example,
            // pairs with key[7 % key.Length].
            Assert.Equal("secret", Encoding.UTF8.GetString(Convert.FromBase64String(raw).Select((b, i) => (byte)(b ^ key[i % key.Length])).ToArray()));
            Assert.Equal("secret", S.GetValueOrDefault<string>("enc", true));
            Assert.Equal(12.5m, S.GetValueOrDefault<decimal>("encd", true));
            // A provider built directly with null as its second argument refuses encrypted writes
            // with NotSupportedException and leaves no key behind.
            var bare = new SettingsProviderAndroid(Application.Context, null, "k");
            Assert.Throws<NotSupportedException>(() => bare.AddOrUpdateValue("bare", "v", true));
            Assert.False(bare.Contains("bare"));
        }

        [Fact]
        public void ExponentDoublesNullableGuidsAndNeverWrittenKeysReadBack()
        {
            var s = S;
            var g = Guid.NewGuid();
            s.AddOrUpdateValue("tiny", 0.00001);
            s.AddOrUpdateValue("big", 1e20);
            s.AddOrUpdateValue("device", g);
            s.AddOrUpdateValue("encDevice", g, true);
            // Very small and very large doubles must read back exactly.
            Assert.Equal((1e-5, 1e20), (s.GetValueOrDefault("tiny", 0.0), s.GetValueOrDefault("big", 0.0)));
            // The same Guid must come back as Guid? from both the plain and the encrypted write.
            Assert.Equal((g, g), (s.GetValueOrDefault<Guid?>("device", null), s.GetValueOrDefault<Guid?>("encDevice", null, true)));
            // Encrypted reads of keys never written return the given default rather than failing.
            Assert.Equal(("fallback", 5), (s.GetValueOrDefault("noSecret", "fallback", true), s.GetValueOrDefault("noCount", 5, true)));
            // Missing keys read as nullable int or decimal give null, and a missing Guid gives the
            // supplied g.
            Assert.Equal(((int?)null, (decimal?)null, g), (s.GetValueOrDefault<int?>("noPin", null), s.GetValueOrDefault<decimal?>("noPin", null), s.GetValueOrDefault("noId", g)));
        }

        [Fact]
        public void RemoveClearAndContainsActOnTheFileNamed()
        {
            var s = S;
            foreach (var f in new[] { null, "file" })
            {
                s.AddOrUpdateValue("rm", 1, f);
                s.AddOrUpdateValue("cl", 1, f);
            }
            // Removing from "file" leaves the same key in the default file untouched.
            s.Remove("rm", "file");
            Assert.True(s.Contains("rm"));
            Assert.False(s.Contains("rm", "file"));
            Assert.True(s.Contains("cl", "file"));
            // Clear empties only the named file; the default file still holds "cl".
            s.Clear("file");
            Assert.False(s.Contains("cl", "file"));
            Assert.True(s.Contains("cl"));
            s.Remove("rm");
            Assert.False(s.Contains("rm"));
        }

        [Fact]
        public void DatesComeBackUtcUnsupportedTypesThrowAndOldLongsAreMigrated()
        {
            var s = S;
            var local = new DateTime(2020, 5, 6, 7, 8, 9, DateTimeKind.Local);
            s.AddOrUpdateValue("dtl", local);
            // A local time is stored as the negated tick count of its UTC equivalent, read here
            // straight from the default preferences.
            Assert.Equal(-local.ToUniversalTime().Ticks, Prefs.GetLong("dtl", 0));
            var back = s.GetValueOrDefault<DateTime>("dtl");
            // The value comes back as UTC even though a Local time was written.
            Assert.Equal(DateTimeKind.Utc, back.Kind);
            Assert.Equal(local.ToUniversalTime(), back);
            // TimeSpan is refused both for writing and for reading; the string stored under "ts"
            // makes the read throw with the key present.
            Assert.Throws<ArgumentException>(() => s.AddOrUpdateValue("ts", TimeSpan.Zero));
            s.AddOrUpdateValue("ts", "0");
            Assert.Throws<ArgumentException>(() => s.GetValueOrDefault("ts", TimeSpan.Zero));
            foreach (var f in new[] { null, "old" })
            {
                var p = f == null ? Prefs : Application.Context.GetSharedPreferences(f, FileCreationMode.Private);
                // PutLong writes keys whose stored type is a long, not the form the provider
                // writes for decimal or double.
                p.Edit().PutLong("oldm", 12).PutLong("oldd", 7).Commit();
                // In the first pass the read finds the long and rewrites it as the string "12" or
                // "7"; the second pass must give the same values from those strings.
                for (int i = 0; i < 2; i++)
                {
                    Assert.Equal(12m, s.GetValueOrDefault("oldm", 0m, f));
                    Assert.Equal(7.0, s.GetValueOrDefault("oldd", 0.0, f));
                    Assert.Equal("12", p.GetString("oldm", null));
                    Assert.Equal("7", p.GetString("oldd", null));
                }
            }
        }
    }
}
