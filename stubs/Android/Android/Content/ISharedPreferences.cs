// Stand-in for Android's shared preferences: key-value files that persist, kept as Android keeps them,
// in shared_prefs/<name>.xml of the data folder, in Android's format:
// <map><string name="KEY">value</string><int name="KEY" value="21" /></map>.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Android.Content
{
    public interface ISharedPreferences
    {
        string GetString(string key, string defValue);

        int GetInt(string key, int defValue);

        ISharedPreferencesEditor Edit();
    }

    public interface ISharedPreferencesEditor
    {
        ISharedPreferencesEditor PutString(string key, string value);

        ISharedPreferencesEditor PutInt(string key, int value);

        ISharedPreferencesEditor Remove(string key);

        bool Commit();

        void Apply();
    }

    internal sealed class SharedPreferences : ISharedPreferences
    {
        private static readonly object _lock = new object();
        private readonly string _path;

        public SharedPreferences(string name)
        {
            _path = Path.Combine(StandIn.DataPath("shared_prefs"), name + ".xml");
        }

        /// <summary>
        /// A key that holds the other type gives the default here; Android throws
        /// ClassCastException.
        /// </summary>
        public string GetString(string key, string defValue) => Read().TryGetValue(key, out var value) && value is string s ? s : defValue;

        public int GetInt(string key, int defValue) => Read().TryGetValue(key, out var value) && value is int i ? i : defValue;

        public ISharedPreferencesEditor Edit() => new Editor(this);

        private Dictionary<string, object> Read()
        {
            lock (_lock)
            {
                var values = new Dictionary<string, object>();
                if (File.Exists(_path))
                {
                    foreach (var element in XDocument.Load(_path).Root.Elements())
                    {
                        var key = (string)element.Attribute("name");
                        switch (element.Name.LocalName)
                        {
                            case "string":
                                values[key] = element.Value;
                                break;
                            case "int":
                                values[key] = (int)element.Attribute("value");
                                break;
                        }
                    }
                }
                return values;
            }
        }

        private void Write(Dictionary<string, object> values)
        {
            lock (_lock)
            {
                var map = new XElement("map", values.Select(pair => pair.Value is int i
                    ? new XElement("int", new XAttribute("name", pair.Key), new XAttribute("value", i))
                    : new XElement("string", new XAttribute("name", pair.Key), pair.Value)));
                new XDocument(new XDeclaration("1.0", "utf-8", "yes"), map).Save(_path);
            }
        }

        private sealed class Editor : ISharedPreferencesEditor
        {
            private readonly SharedPreferences _owner;
            private readonly List<Action<Dictionary<string, object>>> _changes = new List<Action<Dictionary<string, object>>>();

            public Editor(SharedPreferences owner)
            {
                _owner = owner;
            }

            public ISharedPreferencesEditor PutString(string key, string value)
            {
                // A null value is stored, and after Write it reads back as an empty string;
                // Android treats PutString with null as Remove.
                _changes.Add(values => values[key] = value);
                return this;
            }

            public ISharedPreferencesEditor PutInt(string key, int value)
            {
                _changes.Add(values => values[key] = value);
                return this;
            }

            public ISharedPreferencesEditor Remove(string key)
            {
                _changes.Add(values => values.Remove(key));
                return this;
            }

            public bool Commit()
            {
                lock (_lock)
                {
                    var values = _owner.Read();
                    _changes.ForEach(change => change(values));
                    _owner.Write(values);
                }
                return true;
            }

            /// <summary>
            /// The file is written before this returns, as with Commit; Android's Apply updates
            /// memory at once and writes to disk in the background.
            /// </summary>
            public void Apply() => Commit();
        }
    }
}
