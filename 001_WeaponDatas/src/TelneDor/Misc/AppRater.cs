/*
 * Decides whether to prompt the player for a rating, shows the rating popup and sends the chosen
 * star count either to the store page or to a prefilled feedback email. Settings come from remote
 * config with local defaults, and flags saved in PlayerPrefs stop the prompt from repeating.
 * AskForRating starts a coroutine on the singleton that waits for the popup to close and then
 * raises OnPupupDismissed, while GoRating handles the star count.
 */
using UnityEngine;
using System.Linq;
using TelneDor.Core;
using TelneDor.Menu;
using System.Collections;
using TelneDor.Services;

namespace TelneDor.Misc
{
    public class AppRater : AutoCreateSingleton<AppRater>
    {
        /// <summary>
        /// Local defaults, used whenever remote config has no AppRate entry.
        /// </summary>
        private class Config
        {
            public static readonly AppRater.Config Default = new Config();
            public bool Enabled = true;
            public string Title = string.Empty;
            public string ButtonRateUs = string.Empty;
            public string ButtonSendFeedback = string.Empty;
            public int MinimumLevelNumber = 5;
            public int NumberOfStarToAcceptReview = 4;
            public string Email = "feedback@example.com";
            public string Subject = "Sniper 3D Assassin Ops";
            public string Body = string.Empty;

            public string GetOSUrl()
            {
                return "market://details?id=com.example.sniper";
            }
        }

        /// <summary>
        /// PlayerPrefs keys holding ints, where nonzero means true.
        /// </summary>
        private class SaveTag
        {
            public static readonly string AskedForRating = "AppRaterAskedForRating";
            public static readonly string HasRated = "AppRaterHasRated";
            public static readonly string AskedForSpecOpsRating = "AppRaterAskedForSpecOpsRaing";
        }

        public static event System.Action OnPupupDismissed;

        public static int NumberOfStarToAcceptReview { get { return GetConfig().NumberOfStarToAcceptReview; } }

        public static bool AskedForRating { get { return PlayerPrefs.GetInt(SaveTag.AskedForRating, 0) != 0; } }

        public static bool HasRated { get { return PlayerPrefs.GetInt(SaveTag.HasRated, 0) != 0; } }

        public static bool AskedForSpecOpsRating { get { return PlayerPrefs.GetInt(SaveTag.AskedForSpecOpsRating, 0) != 0; } }

        /// <summary>
        /// Returns true only when the popup was started. The asked flag is saved right away, so
        /// closing the popup without rating still blocks any later prompt.
        /// </summary>
        public static bool AskForRating(int levelNumber)
        {
            if (AskedForRating || HasRated) return false;
            if (Application.internetReachability == NetworkReachability.NotReachable) return false;

            var config = GetConfig();
            if (!config.Enabled) return false;
            if (levelNumber < config.MinimumLevelNumber) return false;

            Instance.ShowRatingPopup(config);
            PlayerPrefs.SetInt(SaveTag.AskedForRating, 1);
            PlayerPrefs.Save();
            return true;
        }

        private void ShowRatingPopup(Config config)
        {
            StartCoroutine(RatingProcess());
        }

        IEnumerator RatingProcess()
        {
            WindowManager windowManager = FindObjectOfType<WindowManager>();
            // If no registered popup implements IRatingPopup, the coroutine ends without raising
            // the event.
            PopupWindow pw = windowManager.PopupWindows.FirstOrDefault(p => p is IRatingPopup);
            if (pw != null)
            {
                pw.Show();
                // Polls once per frame until the popup deactivates itself.
                while (pw.isActiveAndEnabled)
                    yield return null;

                if (OnPupupDismissed != null)
                    OnPupupDismissed();

            }
        }

        private static Config GetConfig()
        {
            // A missing or null remote entry falls back to the shared default instance.
            return RemoteConfig.Get("AppRate", (AppRater.Config)null) ?? Config.Default;
        }

        public static void GoRating(int starNum)
        {
            // With the default threshold of 4, stars 4 and 5 open the store page, and 1 to 3 open
            // the feedback email.
            if (starNum >= GetConfig().NumberOfStarToAcceptReview)
                ContinueToRateURL();
            else
                SendMail();

            // Set on both paths, so any star choice counts as rated.
            PlayerPrefs.SetInt(SaveTag.HasRated, 1);
        }

        private static void SendMail()
        {
            var uri = "mailto:" + MyEscape(GetConfig().Email)
                        + "?subject=" + MyEscape(GetConfig().Subject)
                        + "&body=" + MyEscape(GetConfig().Body);
            Application.OpenURL(uri);
        }

        private static string MyEscape(string url)
        {
            // EscapeURL encodes spaces as "+", which mail clients keep literally, so "a b" becomes
            // "a+b" and then "a%20b".
            return WWW.EscapeURL(url).Replace("+", "%20");
        }

        private static void ContinueToRateURL()
        {
            Application.OpenURL(GetConfig().GetOSUrl());
        }
    }
}
