/*
 * Collects small independent helpers: clamping, list and dictionary queries, random picks,
 * activation, real-time waiting and Transform resets, plus time-span and number formatting, SHA-1
 * hashing, error logging, and serializable range and time-span types. LogError reads the shared
 * FieldName and uses GetObjectPath, and Instantiate relies on ResetLocal.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Object = UnityEngine.Object;
using TelneDor.Util.BigNumerFormatting;

namespace TelneDor.Util
{
    public static class Utils
    {

        public static T Clamp<T>(this T val, T min, T max) where T : IComparable<T>
        {
            if (val.CompareTo(min) < 0) return min;
            if (val.CompareTo(max) > 0) return max;
            return val;
        }

        public static List<T> Clone<T>(this List<T> listToClone) where T : ICloneable
        {
            // Builds a new list from each item's own Clone result rather than copying references;
            // how deep each copy goes is up to that Clone.
            return listToClone.Select(item => (T)item.Clone()).ToList();
        }

        /// <summary>
        /// Returns true if the collection is empty.
        /// </summary>
        /// <typeparam name="TSource">Collection type.</typeparam>
        /// <param name="list">Instance of the collection to test.</param>
        /// <returns>True if the collection is empty.</returns>
        public static bool None<TSource>(this IEnumerable<TSource> list)
        {
            return !list.Any();
        }

        public static bool None<TSource>(this IEnumerable<TSource> list, Func<TSource, bool> predicate)
        {
            return !list.Any(predicate);
        }

        public static string[] Split(this string str, string separator)
        {
            // Wraps the string-array overload so a multi-character separator works and empty
            // pieces are kept; "a,,b" split on "," gives three pieces, the middle one empty.
            return str.Split(new[] { separator }, StringSplitOptions.None);
        }

        public static IEnumerable<TSource> Compact<TSource>(this IEnumerable<TSource> list)
        {
            return list.Where(element => element != null);
        }

        public static float LinearTranfer(float value, float inA, float inB, float outA, float outB)
        {
            // Maps value linearly from inA..inB onto outA..outB and extrapolates outside that
            // range; 5 with 0..10 onto 0..100 gives ((0-5)*100 + (5-10)*0)/(0-10) = 50. inA equal
            // to inB divides by zero.
            return ((inA - value) * outB + (value - inB) * outA) / (inA - inB);
        }

        /// <summary>
        /// Return random element from list.
        /// </summary>
        public static TSource Sample<TSource>(this IList<TSource> list)
        {
            // The int overload of Random.Range excludes its upper bound, so every index from 0 to
            // Count-1 can come up; an empty list makes the indexer throw.
            return list[UnityEngine.Random.Range(0, list.Count)];
        }

        public static void SetActiveFast(this GameObject go, bool active)
        {
            // Unity's bool conversion skips null or destroyed objects, and the state check avoids
            // calling SetActive when nothing would change.
            if (go && go.activeSelf != active)
            {
                go.SetActive(active);
            }
        }

        public static void SetActiveSafe(this MonoBehaviour go, bool active)
        {
            if (go)
            {
                go.gameObject.SetActive(active);
            }
        }

        public static IEnumerator WaitForSecondsNoTimeScale(float seconds)
        {
            // Measures real time, so the wait ignores Time.timeScale; it must run through
            // StartCoroutine or be yielded from one, and it can overrun by up to a frame because
            // it checks once per frame.
            float time = Time.realtimeSinceStartup;
            while(Time.realtimeSinceStartup - time < seconds)
            {
                yield return null;
            }
        }

        public static IEnumerable<KeyValuePair<TKey, TValue>> Compact<TKey, TValue>(this IDictionary<TKey, TValue> list)
        {
            return
                list.Where(
                    pair => pair.Key != null && pair.Value != null);
        }

        /// <summary>
        /// Fetch value, if not found use this other value.
        /// </summary>
        ///  <example>
        ///  Instead of:
        /// <code>
        ///  int baseValue;
        /// if(!myWeirdDictionary.TryGetValue(key, out baseValue))
        /// {
        ///     baseValue = 10;
        /// }
        /// </code>
        /// You can do:
        /// <code>
        /// var baseValue = myWeirdDictionary.Fetch(key, 10);
        /// </code>
        /// </example>
        ///  
        public static TValue Fetch<Tkey, TValue>(this IDictionary<Tkey, TValue> me, Tkey key, TValue defalutValue)
        {
            TValue value;
            // A key that is present but maps to null also yields the default.
            return me.TryGetValue(key, out value) && value != null ? value : defalutValue;
        }

        public static IEnumerable<TSource> CompactUnityObjects<TSource>(this IEnumerable<TSource> list) where TSource : Object
        {
            // Because TSource is constrained to UnityEngine.Object, != uses Unity's overloaded
            // operator, so destroyed objects are dropped as well as null references.
            return list.Where(element => element != null);
        }

        public static bool ContainsAny<TSource>(this IEnumerable<TSource> list, IEnumerable<TSource> otherList)
        {
            // Aggregate walks the whole list; after a match the || skips further Contains calls,
            // but the walk still continues. An empty list gives false.
            return list.Aggregate(false, (contains, element) => contains || otherList.Contains(element));
        }

        public static void AddOrMoveToEnd<T>(this List<T> list, T element)
        {
            // Remove takes out only the first equal element, so an element listed twice keeps one
            // earlier copy.
            list.Remove(element);
            list.Add(element);
        }

        public static bool AproximatelyEquals(this float a, float b, float tolerance = 0.005f)
        {
            return Mathf.Abs(a - b) <= tolerance;
        }

        public static string FormattedString(this long value)
        {
            return LongFormattingExtension._formatter.Format(value);
        }

        /// <summary>
        /// Util format C# TimeSpan object and return string.
        /// </summary>
        public static string FormatTimeSpan(TimeSpan time)
        {
            // Adding 999 ms rounds any fraction of a second up: 59.2 s becomes 60.199 s and prints
            // "1 :  00 ", while exactly 30 s stays "30 s".
            time += TimeSpan.FromMilliseconds(999);
            if (time.TotalMinutes < 1)
            {
                return time.Seconds + " s";
            }
            if (time.TotalHours < 1)
            {
                return time.Minutes + " : " + (time.Seconds == 0 ? " 00 " : time.Seconds + " ");
            }
            if (time.TotalDays < 1)
            {
                // From one hour up, zero minutes or seconds are left out entirely, so 2 h 0 m 5 s
                // prints "2 : 5s".
                return time.Hours + " : " +
                    (time.Minutes == 0 ? string.Empty : time.Minutes + " : ") +
                    (time.Seconds == 0 ? string.Empty : time.Seconds + "s");
            }
            return time.Days + " : " +
                (time.Hours == 0 ? string.Empty : time.Hours + " : ") +
                (time.Minutes == 0 ? string.Empty : time.Minutes + " : ") +
                (time.Seconds == 0 ? string.Empty : time.Seconds + "s");
        }

        /// <summary>
        /// Get the values of a simple enum.
        /// </summary>
        public static IEnumerable<T> GetEnumValues<T>()
        {
            // Any type whose direct base is not System.Enum, such as int, throws
            // ArgumentException.
            if (!typeof(T).BaseType.Equals(typeof(Enum)))
            {
                throw new ArgumentException("T must be of type System.Enum");
            }

            return Enum.GetValues(typeof(T)).Cast<T>();
        }

        public static string GetObjectPath(Transform transform)
        {
            // Builds a root-first slash path, such as "Root/Panel/Button" for a Button under Panel
            // under Root.
            string path = transform.name;
            while (transform.parent != null)
            {
                transform = transform.parent;
                path = transform.name + "/" + path;
            }
            return path;
        }

        /// <summary>
        /// Shared static state: callers set it before LogError, which prints whatever value was set
        /// last.
        /// </summary>
        public static string FieldName
        {
            get;
            set;
        }

        public static void LogError(GameObject gameObject, string message, MonoBehaviour monoBehaviour = null)
        {
            string logMessage = message + Environment.NewLine + "Game object: " +
                Utils.GetObjectPath(gameObject.transform) + Environment.NewLine + "Field name: " + FieldName;
            if (monoBehaviour != null)
            {
                logMessage += ", component " + monoBehaviour.GetType();
            }
            // Passing gameObject as context lets the console entry select it; gameObject must not
            // be null because its transform is read first.
            Debug.LogError(logMessage, gameObject);
        }

        /// <summary>
        /// Plain int fields let Unity serialize and show a duration, which it does not do for
        /// TimeSpan itself.
        /// </summary>
        [Serializable]
        public class TimeSpanWrapper
        {
            [SerializeField]
            private int _days;

            [SerializeField]
            private int _hours;

            [SerializeField]
            private int _minutes;

            [SerializeField]
            private int _seconds;

            [SerializeField]
            private int _milliseconds;

            private TimeSpan ToTimeSpan()
            {
                return new TimeSpan(_days, _hours, _minutes, _seconds, _milliseconds);
            }
            
            public void SetFromTimeSpan(TimeSpan span)
            {
                // Stores each component separately (Hours 0-23, Minutes 0-59 and so on), so the
                // constructor in ToTimeSpan rebuilds the same span; a negative span stores
                // negative components.
                _days = span.Days;
                _hours = span.Hours;
                _minutes = span.Minutes;
                _seconds = span.Seconds;
                _milliseconds = span.Milliseconds;
            }

            public static implicit operator TimeSpan(TimeSpanWrapper wapper)
            {
                return wapper.ToTimeSpan();
            }

            public static implicit operator int(TimeSpanWrapper wapper)
            {
                return 100;
            }
        }

        public static string CalculateSha1Hash(string data)
        {
            SHA1CryptoServiceProvider provider = new SHA1CryptoServiceProvider();
            // ASCII encoding replaces each non-ASCII character with '?' before hashing.
            Byte[] array = Encoding.ASCII.GetBytes(data);
            Byte[] hash = provider.ComputeHash(array);
            provider.Dispose();

            StringBuilder sb = new StringBuilder();
            for(int i = 0; i < hash.Length; i++)
            {
                // Each byte becomes two uppercase hex digits and the whole string is lowered at
                // the end, giving 40 lowercase characters for SHA-1's 20 bytes.
                sb.Append(hash[i].ToString("X2"));
            }
            return sb.ToString().ToLower();
        }

        [Serializable]
        public struct Range
        {
            public float Min;
            public float Max;

            public float RandomValue
            {
                get
                {
                    return UnityEngine.Random.Range(Min, Max);
                }
            }

            public int RandomInt
            {
                get
                {
                    // Casting truncates toward zero and the int overload excludes Max, so Min 1.7
                    // and Max 4.9 yield 1, 2 or 3.
                    return UnityEngine.Random.Range((int)Min, (int)Max);
                }
            }

            public bool IsZero
            {
                get
                {
                    return Min == 0 && Max == 0;
                }
            }

            public Range(float min, float max)
            {
                Min = min;
                Max = max;
            }

            public Range(Range copy)
            {
                Min = copy.Min;
                Max = copy.Max;
            }
        }

        [Serializable]
        public struct RangeInt
        {
            public int Min;
            public int Max;

            public float RandomValue
            {
                get
                {
                    // Min and Max are ints here, so the int overload runs and Max is never
                    // returned, even though the result is a float.
                    return UnityEngine.Random.Range(Min, Max);
                }
            }

            public bool IsZero
            {
                get
                {
                    return Min == 0 && Max == 0;
                }
            }

            public RangeInt(int min, int max)
            {
                Min = min;
                Max = max;
            }
            
            public RangeInt(RangeInt copy)
            {
                Min = copy.Min;
                Max = copy.Max;
            }
        }

        public static void ResetLocal(this Transform t)
        {
            t.localPosition = Vector3.zero;
            t.localRotation = Quaternion.identity;
            t.localScale = Vector3.one;
        }


        public static Object Instantiate(this MonoBehaviour script, Object original, Transform parent)
        {
            Object o = UnityEngine.Object.Instantiate(original);
            if (o is GameObject)
            {
                GameObject go = (GameObject)o;
                // Setting parent keeps the world pose, so ResetLocal then moves the clone to the
                // parent's origin with no rotation and unit scale; clones that are not
                // GameObjects, such as components, come back unparented.
                go.transform.parent = parent;
                go.transform.ResetLocal();
            }
            return o;
        }
    }
}
