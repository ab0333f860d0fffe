// Stand-in for the Unity engine: JsonUtility, filling the fields Unity's serializer fills, through Newtonsoft.Json.
using System;
using System.Collections.Generic;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public static class JsonUtility
    {
        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            ContractResolver = new SerializedFieldsResolver(),
            ObjectCreationHandling = ObjectCreationHandling.Replace,
        };

        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            JsonConvert.PopulateObject(json, objectToOverwrite, Settings);
        }

        // Public fields and non-public [SerializeField] ones, of the type and its base types; no properties.
        // As in Unity, a field of a plain class, or an array or list of one, is filled only when the class is [Serializable].
        private sealed class SerializedFieldsResolver : DefaultContractResolver
        {
            protected override JsonContract CreateContract(Type objectType)
            {
                // Engine objects and the game's [Serializable] types are read field by field even
                // when they are also collections.
                bool ownType = objectType.IsDefined(typeof(SerializableAttribute), false) && !objectType.IsArray && !objectType.IsEnum
                    && objectType.Assembly != typeof(object).Assembly;
                return typeof(Object).IsAssignableFrom(objectType) || ownType ? CreateObjectContract(objectType) : base.CreateContract(objectType);
            }

            protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization)
            {
                List<JsonProperty> properties = new List<JsonProperty>();
                for (Type t = type; t != null; t = t.BaseType)
                {
                    foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if ((field.IsPublic || field.IsDefined(typeof(SerializeField), false)) && !field.IsInitOnly && !field.IsNotSerialized && Serialized(field.FieldType))
                        {
                            JsonProperty property = CreateProperty(field, memberSerialization);
                            property.Readable = property.Writable = true;
                            properties.Add(property);
                        }
                    }
                }
                return properties;
            }

            private static bool Serialized(Type type)
            {
                Type item = type.IsArray ? type.GetElementType() : type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>) ? type.GetGenericArguments()[0] : type;
                return !item.IsClass || item == typeof(string) || typeof(Object).IsAssignableFrom(item) || item.IsDefined(typeof(SerializableAttribute), false);
            }
        }
    }
}
