/*
 * Custom preferences kept in the save file: Load takes what the save holds and Save gives it back.
 */
namespace TelneDor.Core
{
    public static class CustomPrefs
    {
        private static SaveValue _prefs = new SaveObject();

        public static void Load(SaveValue prefs)
        {
            _prefs = prefs;
        }

        public static SaveValue Save()
        {
            return _prefs;
        }
    }
}
