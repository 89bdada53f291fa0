// Stand-in for Xamarin.Essentials: the served 1.8.1 is a reference build whose Preferences and
// VersionTracking throw off a device. Preferences persist in a file under the user's local
// application data folder, so they survive a restart as on a phone; the version is read from the
// Android head's AndroidManifest.xml, as Android reports it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using Newtonsoft.Json;

namespace Xamarin.Essentials
{
    public static class Preferences
    {
        static readonly object gate = new object();

        static string FilePath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create),
            VersionTracking.Manifest.Attribute("package").Value, "preferences.json");

        public static string Get(string key, string defaultValue)
        {
            lock (gate)
            {
                return Read().TryGetValue(key, out string value) ? value : defaultValue;
            }
        }

        /// <summary>A null value removes the key, as on a phone.</summary>
        public static void Set(string key, string value)
        {
            lock (gate)
            {
                Dictionary<string, string> values = Read();
                if (value == null)
                    values.Remove(key);
                else
                    values[key] = value;
                Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                File.WriteAllText(FilePath, JsonConvert.SerializeObject(values, Formatting.Indented));
            }
        }

        static Dictionary<string, string> Read()
        {
            return File.Exists(FilePath)
                ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(FilePath))
                : new Dictionary<string, string>();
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
