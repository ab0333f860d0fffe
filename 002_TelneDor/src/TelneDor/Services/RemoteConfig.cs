/*
 * The last config document received from the remote config service. The service is a server that
 * is not rebuilt here: its answer, a JSON object of key to value, comes in through Apply.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace TelneDor.Services
{
    public static class RemoteConfig
    {
        // Replace, so a value's list takes the place of the default's list instead of adding to it.
        private static readonly JsonSerializer Serializer = new JsonSerializer { ObjectCreationHandling = ObjectCreationHandling.Replace };

        private static JObject _document = new JObject();

        public static event Action Changed;

        public static T Get<T>(string key, T defaultValue)
        {
            JToken value;
            return _document.TryGetValue(key, out value) ? value.ToObject<T>(Serializer) : defaultValue;
        }

        public static void Apply(string json)
        {
            _document = JObject.Parse(json);
            if (Changed != null)
            {
                Changed();
            }
        }
    }
}
