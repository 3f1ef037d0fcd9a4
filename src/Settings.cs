/*
 * Exposes app settings as typed properties over the isolated-storage application settings
 * dictionary, through one lazily created shared instance from Current. Reads fall back to a
 * default when a key is missing.
 */
using System.IO.IsolatedStorage;

namespace VimeoViewer
{
    public class Settings
    {
        const string LatestUrlKey = "LatestUrl";
        const string PanoramaFilenameKey = "PanoramaFilename";

        private static Settings _Settings;

        public string PanoramaFilename
        {
            get
            {
                return RetrieveSetting(PanoramaFilenameKey, "");
            }
            set { IsolatedStorageSettings.ApplicationSettings[PanoramaFilenameKey] = value; }
        }

        public string LatestUrl
        {
            get
            {
                return RetrieveSetting(LatestUrlKey, "http://vimeo.com/");
            }
            set
            {
                IsolatedStorageSettings.ApplicationSettings[LatestUrlKey] = value;
                // Writes the whole settings dictionary to storage immediately after the change.
                IsolatedStorageSettings.ApplicationSettings.Save();
            }
        }

        static T RetrieveSetting<T>(string settingKey, T defaultValue)
        {
            object value;
            if (IsolatedStorageSettings.ApplicationSettings.TryGetValue(settingKey, out value))
            {
                // The stored object is cast directly, so a value saved with another type throws
                // InvalidCastException rather than returning the default.
                return (T)value;
            }

            return defaultValue;
        }

        public static Settings Current
        {
            get
            {
                // Created on first access; later calls return the same instance.
                return _Settings ?? (_Settings = new Settings());
            }
        }
    }
}
