/*
 * Stores and reads string values in the app's private shared preferences file named by NAME. Saves
 * are applied asynchronously, and a missing key reads back as null.
 */
using Android.App;
using Android.Content;

namespace GalviRen.Droid.Helpers.OS
{
    public static class Preferences
    {
        const string NAME = "GalviRen";

        public static void SaveStringForKey(string key, string value)
        {
            Application.Context.GetSharedPreferences(NAME, FileCreationMode.Private).Edit().PutString(key, value).Apply();
        }

        public static string GetStringForKey(string key)
        {
            return Application.Context.GetSharedPreferences(NAME, FileCreationMode.Private).GetString(key, null);
        }
    }
}
