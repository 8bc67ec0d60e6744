// Small working replacement of the phone's IsolatedStorageSettings: a typed dictionary kept in a file of the app's
// isolated storage, written on each change, so values last from one start to the next.
using System.Collections.Generic;
using System.Globalization;

namespace System.IO.IsolatedStorage
{
    public sealed class IsolatedStorageSettings
    {
        private const string FileName = "__ApplicationSettings";
        private static IsolatedStorageSettings _applicationSettings;
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public static IsolatedStorageSettings ApplicationSettings => _applicationSettings ??= Load();

        public object this[string key]
        {
            get => _values[key];
            set
            {
                _values[key] = value;
                Save();
            }
        }

        public bool Contains(string key) => _values.ContainsKey(key);

        public void Save()
        {
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            using (var writer = new StreamWriter(store.OpenFile(FileName, FileMode.Create)))
                foreach (var pair in _values)
                    writer.WriteLine(pair.Key + "\t" + Type.GetTypeCode(pair.Value.GetType()) + "\t" + Convert.ToString(pair.Value, CultureInfo.InvariantCulture));
        }

        /// <summary>Read again from storage, as a new process of the app does.</summary>
        internal static void Reload() => _applicationSettings = null;

        private static IsolatedStorageSettings Load()
        {
            var settings = new IsolatedStorageSettings();
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (!store.FileExists(FileName))
                    return settings;
                using (var reader = new StreamReader(store.OpenFile(FileName, FileMode.Open)))
                {
                    for (var line = reader.ReadLine(); line != null; line = reader.ReadLine())
                    {
                        var parts = line.Split('\t');
                        settings._values[parts[0]] = Convert.ChangeType(parts[2], Enum.Parse<TypeCode>(parts[1]), CultureInfo.InvariantCulture);
                    }
                }
            }
            return settings;
        }
    }
}
