// Stand-in for Xamarin.Essentials: the served 1.8.1 is a reference build whose Preferences,
// SecureStorage and VersionTracking throw off a device. Preferences persist in a file under the
// user's local application data folder, so they survive a restart as on a phone; SecureStorage
// keeps its values encrypted in a file beside them; the version is read from the Android head's
// AndroidManifest.xml, as Android reports it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;
using Newtonsoft.Json;

namespace Xamarin.Essentials
{
    public static class Preferences
    {
        static readonly object gate = new object();

        internal static string Folder => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create),
            VersionTracking.Manifest.Attribute("package").Value);

        static string FilePath => Path.Combine(Folder, "preferences.json");

        public static string Get(string key, string defaultValue)
        {
            lock (gate)
            {
                return Read(FilePath).TryGetValue(key, out string value) ? value : defaultValue;
            }
        }

        /// <summary>A null value removes the key, as on a phone.</summary>
        public static void Set(string key, string value)
        {
            lock (gate)
            {
                Dictionary<string, string> values = Read(FilePath);
                if (value == null)
                    values.Remove(key);
                else
                    values[key] = value;
                Write(FilePath, values);
            }
        }

        internal static Dictionary<string, string> Read(string path)
        {
            return File.Exists(path)
                ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(path))
                : new Dictionary<string, string>();
        }

        internal static void Write(string path, Dictionary<string, string> values)
        {
            Directory.CreateDirectory(Folder);
            File.WriteAllText(path, JsonConvert.SerializeObject(values, Formatting.Indented));
        }
    }

    /// <summary>
    /// A phone encrypts these values with a key that its keystore holds; here the key is made once
    /// for this user and kept in a file of its own, and each value is stored as its IV followed by
    /// its AES ciphertext, so no value lies anywhere as plain text.
    /// </summary>
    public static class SecureStorage
    {
        static readonly object gate = new object();

        static string FilePath => Path.Combine(Preferences.Folder, "securestorage.json");

        static string KeyPath => Path.Combine(Preferences.Folder, "securestorage.key");

        /// <summary>The value, or null when none is stored under the key.</summary>
        public static Task<string> GetAsync(string key)
        {
            lock (gate)
            {
                if (!Preferences.Read(FilePath).TryGetValue(key, out string stored))
                    return Task.FromResult<string>(null);
                byte[] data = Convert.FromBase64String(stored);
                using (Aes aes = KeyedAes())
                {
                    aes.IV = data.Take(aes.BlockSize / 8).ToArray();
                    using (ICryptoTransform decryptor = aes.CreateDecryptor())
                        return Task.FromResult(Encoding.UTF8.GetString(decryptor.TransformFinalBlock(data, aes.IV.Length, data.Length - aes.IV.Length)));
                }
            }
        }

        public static Task SetAsync(string key, string value)
        {
            lock (gate)
            {
                Dictionary<string, string> values = Preferences.Read(FilePath);
                byte[] plain = Encoding.UTF8.GetBytes(value);
                using (Aes aes = KeyedAes())
                using (ICryptoTransform encryptor = aes.CreateEncryptor())
                    values[key] = Convert.ToBase64String(aes.IV.Concat(encryptor.TransformFinalBlock(plain, 0, plain.Length)).ToArray());
                Preferences.Write(FilePath, values);
            }
            return Task.CompletedTask;
        }

        public static bool Remove(string key)
        {
            lock (gate)
            {
                Dictionary<string, string> values = Preferences.Read(FilePath);
                bool removed = values.Remove(key);
                Preferences.Write(FilePath, values);
                return removed;
            }
        }

        /// <summary>An AES with this user's key (made on first use) and a new random IV.</summary>
        static Aes KeyedAes()
        {
            Aes aes = Aes.Create();
            if (File.Exists(KeyPath))
            {
                aes.Key = File.ReadAllBytes(KeyPath);
            }
            else
            {
                Directory.CreateDirectory(Preferences.Folder);
                File.WriteAllBytes(KeyPath, aes.Key);
            }
            return aes;
        }
    }

    public static class VersionTracking
    {
        static readonly XNamespace android = "http://schemas.android.com/apk/res/android";
        static XElement manifest;

        internal static XElement Manifest => manifest ??= XElement.Load(Path.Combine(AppContext.BaseDirectory, "AndroidManifest.xml"));

        public static void Track()
        {
            _ = Manifest;
        }

        /// <summary>The manifest's android:versionName.</summary>
        public static string CurrentVersion => Manifest.Attribute(android + "versionName").Value;

        /// <summary>The manifest's android:versionCode.</summary>
        public static string CurrentBuild => Manifest.Attribute(android + "versionCode").Value;
    }
}
