// Stand-in for Android.Content (context, intents, clipboard, shared preferences), .PM and .Res, working on this machine.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using Android.App;
using Android.Content.PM;
using Android.Content.Res;
using Android.Net.Wifi;
using Android.OS;

namespace Android.Content
{
    /// <summary>The app's context: system services, package facts, assets, preferences and starting activities.</summary>
    public class Context
    {
        public const string WifiService = "wifi";
        public const string ClipboardService = "clipboard";
        public const string VibratorService = "vibrator";

        static readonly ClipboardManager clipboard = new ClipboardManager();
        static readonly Dictionary<string, SharedPreferences> preferences = new Dictionary<string, SharedPreferences>();

        /// <summary>
        /// A fixed package name, unlike Android, where this is the running app's own package name.
        /// </summary>
        public string PackageName => "com.example.quarelin2";
        public ApplicationInfo ApplicationInfo { get; } = new ApplicationInfo { Uid = 10000 };
        public ContentResolver ContentResolver { get; } = new ContentResolver();
        public PackageManager PackageManager { get; } = new PackageManager();
        public AssetManager Assets { get; } = new AssetManager();

        public object GetSystemService(string name) => name switch
        {
            ClipboardService => clipboard,
            VibratorService => new Vibrator(),
            WifiService => new WifiManager(),
            _ => null,
        };

        /// <summary>One JSON file per name under APP_DATA_DIR, else the app's data folder.</summary>
        public ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode)
        {
            // The mode argument is ignored and each name maps to a JSON file, whereas Android
            // keeps shared preferences as XML files in the app's private data directory.
            var dir = Environment.GetEnvironmentVariable("APP_DATA_DIR") ?? Path.Combine(AppContext.BaseDirectory, "data");
            var file = Path.Combine(dir, name + ".json");
            lock (preferences)
            {
                if (!preferences.TryGetValue(file, out var prefs))
                    preferences[file] = prefs = new SharedPreferences(file);
                return prefs;
            }
        }

        /// <summary>
        /// An intent naming an activity type starts that activity; any other is printed as opened,
        /// by another app that comes in front of the current activity.
        /// </summary>
        public void StartActivity(Intent intent)
        {
            // No activity is resolved from the action and data here, so ActivityNotFoundException
            // is never thrown, unlike Android, which throws it when no installed app can handle
            // the intent.
            if (intent.Component == null)
            {
                Console.WriteLine($"open: {intent.Action} {intent.Data}".TrimEnd());
                Application.RunOnUiThread(() =>
                {
                    if (Activity.Current is { InBackground: false } current)
                        current.Leave();
                });
                return;
            }
            Application.RunOnUiThread(() =>
            {
                var activity = (Activity)Activator.CreateInstance(intent.Component);
                activity.Intent = intent;
                activity.Start();
            });
        }
    }

    public class ContentResolver { }

    public class ActivityNotFoundException : Exception { }

    /// <summary>An action with its data, or an activity type to start; categories and extras go nowhere here.</summary>
    public class Intent
    {
        public const string ActionView = "android.intent.action.VIEW";
        public const string CategoryDefault = "android.intent.category.DEFAULT";

        public Intent() { }
        public Intent(string action) { Action = action; }
        public Intent(string action, Android.Net.Uri uri) { Action = action; Data = uri; }
        public Intent(Context packageContext, Type type) { Component = type; }

        public string Action { get; private set; }
        public Android.Net.Uri Data { get; private set; }
        /// <summary>The activity type this intent starts, if it names one.</summary>
        public Type Component { get; }

        public Intent SetAction(string action) { Action = action; return this; }
        public Intent SetData(Android.Net.Uri data) { Data = data; return this; }
        public Intent AddCategory(string category) => this;
        public Intent PutExtra(string name, string value) => this;
        public Intent PutExtra(string name, int value) => this;
    }

    /// <summary>Holds the clipboard's text in memory.</summary>
    public class ClipboardManager : Android.Text.ClipboardManager
    {
        public ClipData PrimaryClip
        {
            get => ClipData.NewPlainText(string.Empty, Text);
            set => Text = value.text;
        }
    }

    public class ClipData
    {
        internal string text;

        public static ClipData NewPlainText(string label, string text) => new ClipData { text = text };
    }

    public enum FileCreationMode
    {
        Private = 0,
    }

    public interface ISharedPreferences
    {
        string GetString(string key, string defValue);
        ISharedPreferencesEditor Edit();
    }

    public interface ISharedPreferencesEditor
    {
        ISharedPreferencesEditor PutString(string key, string value);
        ISharedPreferencesEditor Remove(string key);
        bool Commit();
        void Apply();
    }

    /// <summary>Preferences kept in memory and written whole to their file on each commit.</summary>
    class SharedPreferences : ISharedPreferences
    {
        readonly string file;
        readonly Dictionary<string, string> values;

        public SharedPreferences(string file)
        {
            this.file = file;
            values = File.Exists(file) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(file)) : new Dictionary<string, string>();
        }

        public string GetString(string key, string defValue)
        {
            lock (values)
                return values.TryGetValue(key, out var value) ? value : defValue;
        }

        public ISharedPreferencesEditor Edit() => new Editor(this);

        /// <summary>Collects changes; a null value removes the key. Commit applies them and writes the file.</summary>
        class Editor : ISharedPreferencesEditor
        {
            readonly SharedPreferences prefs;
            readonly Dictionary<string, string> changes = new Dictionary<string, string>();

            public Editor(SharedPreferences prefs) { this.prefs = prefs; }

            public ISharedPreferencesEditor PutString(string key, string value) { changes[key] = value; return this; }
            public ISharedPreferencesEditor Remove(string key) { changes[key] = null; return this; }

            public bool Commit()
            {
                lock (prefs.values)
                {
                    foreach (var change in changes)
                    {
                        if (change.Value == null)
                            prefs.values.Remove(change.Key);
                        else
                            prefs.values[change.Key] = change.Value;
                    }
                    Directory.CreateDirectory(Path.GetDirectoryName(prefs.file));
                    File.WriteAllText(prefs.file, JsonSerializer.Serialize(prefs.values));
                }
                // A failed write throws from File.WriteAllText above rather than giving false,
                // unlike Android, whose Commit returns false when the write to storage fails.
                return true;
            }

            /// <summary>
            /// Apply writes the file at once on the calling thread in this stub, unlike Android,
            /// which updates memory at once and writes to disk in the background.
            /// </summary>
            public void Apply() => Commit();
        }
    }
}

namespace Android.Content.PM
{
    public class ApplicationInfo
    {
        public int Uid { get; set; }
    }

    public class PackageManager
    {
        /// <summary>Null: the app was not installed from a store.</summary>
        public string GetInstallerPackageName(string packageName) => null;
    }

    public enum ScreenOrientation
    {
        SensorLandscape = 6,
    }

    public enum LaunchMode
    {
        SingleTask = 2,
    }
}

namespace Android.Content.Res
{
    /// <summary>Opens files under the app's assets folder.</summary>
    public class AssetManager
    {
        public System.IO.Stream Open(string fileName) => System.IO.File.OpenRead(System.IO.Path.Combine(AppContext.BaseDirectory, "assets", fileName));
    }
}
