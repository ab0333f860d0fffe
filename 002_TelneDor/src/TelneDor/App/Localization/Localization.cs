/*
 * The game's texts: a table of key to text shipped as the Resources asset "Localization" (a JSON
 * object), read on first use.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

namespace TelneDor.App.Localization
{
    public static class Localization
    {
        private static Dictionary<string, string> _texts;

        public static string Get(string key, bool keyIfMissing)
        {
            if (_texts == null)
            {
                _texts = JsonConvert.DeserializeObject<Dictionary<string, string>>(Resources.Load<TextAsset>("Localization").text);
            }
            string text;
            if (_texts.TryGetValue(key, out text))
            {
                return text;
            }
            return keyIfMissing ? key : null;
        }
    }
}
