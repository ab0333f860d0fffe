/*
 * The string the app keeps in the device keychain. No keychain can be had here, so it is kept in
 * PlayerPrefs and saved at once, which also outlives a restart.
 */
using UnityEngine;

namespace TelneDor.Core
{
    public static class KeychainAccess
    {
        private const string KeychainKey = "KeychainString";

        public static string GetKeychainString()
        {
            return PlayerPrefs.GetString(KeychainKey);
        }

        public static void SetKeychainString(string value)
        {
            PlayerPrefs.SetString(KeychainKey, value);
            PlayerPrefs.Save();
        }
    }
}
