// Stand-in for the host application's settings: a dictionary of the host's settings (the
// example's --setting KEY=VALUE) and its data folder. Settings do not change while this host runs,
// so a subscription is never called.
using System.ComponentModel;

namespace Finkit.ManicTime.Shared.AppSettings
{
    public interface IGlobalAppSettingsSnapshot
    {
        /// <summary>The setting converted to T, or default when it is not set.</summary>
        T? Get<T>(string key);

        /// <summary>The host's data folder.</summary>
        string DataDir();
    }

    public class GlobalAppSettings(string dataDir, IReadOnlyDictionary<string, string> settings)
    {
        public IGlobalAppSettingsSnapshot GetSnapshot(object? owner = null, bool reload = false) => new Snapshot(dataDir, settings);

        public IDisposable SafeSubscribe(Action<IGlobalAppSettingsSnapshot> onChanged) => new Subscription();

        private sealed class Subscription : IDisposable
        {
            public void Dispose()
            {
            }
        }

        private sealed class Snapshot(string dataDir, IReadOnlyDictionary<string, string> settings) : IGlobalAppSettingsSnapshot
        {
            public T? Get<T>(string key) =>
                settings.TryGetValue(key, out var value) ? (T?)TypeDescriptor.GetConverter(typeof(T)).ConvertFromInvariantString(value) : default;

            public string DataDir() => dataDir;
        }
    }
}
