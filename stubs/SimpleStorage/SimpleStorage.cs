// Stand-in for the SimpleStorage settings library (not served by any registry): a key-value store
// per group, written from SettingsService's calls. Each group is a JSON file in the app's data
// folder, rewritten on every change.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace TalriZa.Mobile
{
    public class SimpleStorage
    {
        private static readonly object Padlock = new object();
        private readonly string _filePath;

        private SimpleStorage(string group)
        {
            _filePath = Path.Combine(Path.GetFullPath(Environment.GetEnvironmentVariable("TALRIZA_DATA") ?? "data"), "SimpleStorage", group + ".json");
        }

        public static SimpleStorage EditGroup(string group)
        {
            return new SimpleStorage(group);
        }

        private Dictionary<string, JsonElement> Load()
        {
            return File.Exists(_filePath) ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(_filePath)) : new Dictionary<string, JsonElement>();
        }

        private void Save(Dictionary<string, JsonElement> values)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(_filePath));
            File.WriteAllText(_filePath, JsonSerializer.Serialize(values));
        }

        /// <summary>
        /// The stored value, or defaultValue when the key has none.
        /// </summary>
        public T Get<T>(string key, T defaultValue)
        {
            lock (Padlock)
                return Load().TryGetValue(key, out var value) ? value.Deserialize<T>() : defaultValue;
        }

        public bool HasKey(string key)
        {
            lock (Padlock)
                return Load().ContainsKey(key);
        }

        public void Put<T>(string key, T value)
        {
            lock (Padlock)
            {
                var values = Load();
                values[key] = JsonSerializer.SerializeToElement(value);
                Save(values);
            }
        }

        public void Delete(string key)
        {
            lock (Padlock)
            {
                var values = Load();
                if (values.Remove(key))
                    Save(values);
            }
        }
    }
}
