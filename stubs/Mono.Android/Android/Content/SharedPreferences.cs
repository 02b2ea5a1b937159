// Stands in for Android's shared preferences (Android.Content.ISharedPreferences and its
// editor): string values by key, kept in a file shared_prefs/NAME.json in the app's data folder.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using Android.App;

namespace Android.Content
{
    public enum FileCreationMode
    {
        Private = 0
    }

    /// <summary>
    /// Only string values exist in this stub; Android's preferences also hold ints, booleans,
    /// longs, floats and string sets.
    /// </summary>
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

    /// <summary>One preferences file; every caller of the same name shares one instance.</summary>
    internal sealed class SharedPreferencesFile : Java.Lang.Object, ISharedPreferences
    {
        static readonly Dictionary<string, SharedPreferencesFile> open = new Dictionary<string, SharedPreferencesFile>();

        readonly string path;
        readonly Dictionary<string, string> values;

        SharedPreferencesFile(string path)
        {
            this.path = path;
            values = File.Exists(path)
                ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path))
                : new Dictionary<string, string>();
        }

        internal static SharedPreferencesFile Open(string name)
        {
            string path = Path.Combine(HostSettings.DataFolder, "shared_prefs", name + ".json");
            lock (open)
            {
                if (!open.TryGetValue(path, out SharedPreferencesFile file))
                {
                    file = new SharedPreferencesFile(path);
                    open[path] = file;
                }
                return file;
            }
        }

        public string GetString(string key, string defValue)
        {
            lock (values)
            {
                return values.TryGetValue(key, out string value) ? value : defValue;
            }
        }

        public ISharedPreferencesEditor Edit()
        {
            return new Editor(this);
        }

        /// <summary>Collects changes; Commit or Apply writes them all at once.</summary>
        sealed class Editor : Java.Lang.Object, ISharedPreferencesEditor
        {
            readonly SharedPreferencesFile file;
            readonly Dictionary<string, string> changes = new Dictionary<string, string>();

            public Editor(SharedPreferencesFile file)
            {
                this.file = file;
            }

            public ISharedPreferencesEditor PutString(string key, string value)
            {
                changes[key] = value;
                return this;
            }

            /// <summary>A null change stands for a removal.</summary>
            public ISharedPreferencesEditor Remove(string key)
            {
                changes[key] = null;
                return this;
            }

            public bool Commit()
            {
                lock (file.values)
                {
                    foreach (KeyValuePair<string, string> change in changes)
                    {
                        if (change.Value == null)
                        {
                            file.values.Remove(change.Key);
                        }
                        else
                        {
                            file.values[change.Key] = change.Value;
                        }
                    }
                    changes.Clear();
                    try
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(file.path));
                        File.WriteAllText(file.path, JsonSerializer.Serialize(file.values));
                        return true;
                    }
                    catch (IOException)
                    {
                        return false;
                    }
                }
            }

            public void Apply()
            {
                // Apply writes the file before it returns, as Commit does; on Android, Apply
                // updates memory at once and writes the file in the background.
                Commit();
            }
        }
    }
}
