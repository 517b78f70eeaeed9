/*
 * Stores string settings in the app's default Android shared preferences. Every call takes the
 * instance lock and opens the preferences. Writes also open an editor and commit it before the
 * editor and preferences are disposed.
 */
using Android.App;
using Android.Content;
using Talnerex.SEM.Platform;

namespace Talnerex.TradeCensus.Mobile.Droid.Platform
{
    public class AndroidConfigurationService : IConfigurationService
    {
        /// <summary>
        /// Serializes reads, writes and clears within one instance. Separate instances each hold
        /// their own lock.
        /// </summary>
        readonly object _locker = new object();

        public void Clear()
        {
            lock (_locker)
            {
                using (var preferences = Android.Preferences.PreferenceManager.GetDefaultSharedPreferences(Application.Context))
                using (var editor = preferences.Edit())
                {
                    editor.Clear();
                    // Commit writes synchronously, so a read that follows under the same lock sees
                    // the cleared state.
                    editor.Commit();
                }
            }
        }

        public object GetConfiguration(string key)
        {
            lock (_locker)
            {
                using (var preferences = Android.Preferences.PreferenceManager.GetDefaultSharedPreferences(Application.Context))
                {
                    // A missing key returns an empty string rather than null. Use HasConfiguration
                    // to tell a missing key from a stored empty value.
                    return preferences.GetString(key, string.Empty);
                }
            }
        }

        public bool HasConfiguration(string key)
        {
            lock (_locker)
            {
                using (var preferences = Android.Preferences.PreferenceManager.GetDefaultSharedPreferences(Application.Context))
                {
                    return preferences.Contains(key);
                }
            }
        }

        public void SetConfiguration(string key, string value)
        {
            lock (_locker)
            {
                using (var preferences = Android.Preferences.PreferenceManager.GetDefaultSharedPreferences(Application.Context))
                using (var editor = preferences.Edit())
                {
                    // Only string values are stored. GetConfiguration reads them back with
                    // GetString.
                    editor.PutString(key, value);
                    editor.Commit();
                }
            }
        }
    }
}
