/*
 * The save tree: a SaveValue holds an int, bool or string, and a SaveObject maps names to values.
 * The tree turns into JSON and back for SaveDocument.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace TelneDor.Core
{
    /// <summary>
    /// A single leaf value, or through SaveObject a map of names; the conversions below let int,
    /// bool and string be assigned directly, as in saveObject["XPLevel"] = XPLevel.
    /// </summary>
    public class SaveValue
    {
        private readonly object _value;

        /// <summary>
        /// For subclasses such as SaveObject, whose data does not live in _value.
        /// </summary>
        protected SaveValue()
        {
        }

        private SaveValue(object value)
        {
            _value = value;
        }

        public static implicit operator SaveValue(int value)
        {
            return new SaveValue(value);
        }

        public static implicit operator SaveValue(bool value)
        {
            return new SaveValue(value);
        }

        public static implicit operator SaveValue(string value)
        {
            return new SaveValue(value);
        }

        public static explicit operator int(SaveValue value)
        {
            // A long parsed from JSON converts, a bool gives 1 or 0, a string must parse as a
            // number, and a value holding null gives 0; a long outside the int range throws
            // OverflowException.
            return Convert.ToInt32(value._value);
        }

        internal virtual JToken ToJson()
        {
            return new JValue(_value);
        }

        internal static SaveValue FromJson(JToken token)
        {
            JObject json = token as JObject;
            if (json == null)
            {
                // Any token that is not an object is read as a leaf; integers come back holding a
                // long, which is why the int conversion goes through Convert.
                return new SaveValue(((JValue)token).Value);
            }

            SaveObject saveObject = new SaveObject();
            foreach (KeyValuePair<string, JToken> pair in json)
            {
                saveObject[pair.Key] = FromJson(pair.Value);
            }
            return saveObject;
        }
    }

    public class SaveObject : SaveValue, IEnumerable<KeyValuePair<string, SaveValue>>
    {
        private readonly Dictionary<string, SaveValue> _values = new Dictionary<string, SaveValue>();

        public SaveValue this[string key]
        {
            get
            {
                SaveValue value;
                // A missing key gives null instead of throwing; use Has to tell a missing key from
                // one stored as null.
                _values.TryGetValue(key, out value);
                return value;
            }
            set { _values[key] = value; }
        }

        public SaveValue this[Enum key]
        {
            // Enum keys are stored by member name, so SaveTag.Weapons goes under "Weapons", and
            // renaming a member leaves its saved data under the old name.
            get { return this[key.ToString()]; }
            set { this[key.ToString()] = value; }
        }

        public bool Has(string key)
        {
            return _values.ContainsKey(key);
        }

        public bool Has(Enum key)
        {
            return Has(key.ToString());
        }

        public IEnumerator<KeyValuePair<string, SaveValue>> GetEnumerator()
        {
            return _values.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        internal override JToken ToJson()
        {
            // A null entry is written as JSON null; when read back it becomes a SaveValue holding
            // null, not a null reference.
            return new JObject(_values.Select(pair => new JProperty(pair.Key, pair.Value == null ? JValue.CreateNull() : pair.Value.ToJson())));
        }
    }
}
