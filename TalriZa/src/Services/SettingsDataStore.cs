using System.Collections.Generic;
using System.Threading.Tasks;
using Google.Apis.Util.Store;
using Newtonsoft.Json;
using TalriZa.Mobile;

namespace TalriZa.Services
{
    /// <summary>
    /// Keeps the Google sign-in's tokens and flags in the app settings: every value as JSON under
    /// its key, all in one entry of the "GoogleDataStore" settings group.
    /// </summary>
    public class SettingsDataStore : IDataStore
    {
        private const string Group = "GoogleDataStore";
        private const string Entry = "Values";

        private static Dictionary<string, string> Load()
        {
            return SimpleStorage.EditGroup(Group).Get(Entry, new Dictionary<string, string>());
        }

        public Task StoreAsync<T>(string key, T value)
        {
            var values = Load();
            values[key] = JsonConvert.SerializeObject(value);
            SimpleStorage.EditGroup(Group).Put(Entry, values);
            return Task.CompletedTask;
        }

        public Task DeleteAsync<T>(string key)
        {
            var values = Load();
            if (values.Remove(key))
                SimpleStorage.EditGroup(Group).Put(Entry, values);
            return Task.CompletedTask;
        }

        /// <summary>
        /// The default of T when nothing is stored under the key.
        /// </summary>
        public Task<T> GetAsync<T>(string key)
        {
            return Task.FromResult(Load().TryGetValue(key, out var json) ? JsonConvert.DeserializeObject<T>(json) : default(T));
        }

        public Task ClearAsync()
        {
            SimpleStorage.EditGroup(Group).Delete(Entry);
            return Task.CompletedTask;
        }
    }
}
