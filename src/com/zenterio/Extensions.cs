using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace com.zenterio
{
    public static class Extensions
    {
        public static Dictionary<K, V> Filter<K, V>(this Dictionary<K, V> self, Func<KeyValuePair<K, V>, bool> predicate)
        {
            return self.Where(predicate).ToDictionary(x => x.Key, x => x.Value);
        }

        public static void AddOrReplace<K, V>(this Dictionary<K, V> self, K key, V value)
        {
            self[key] = value;
        }

        /// <summary>
        /// Adds value to the list of key, creating the list when needed
        /// </summary>
        public static void AddV2<K, V>(this Dictionary<K, List<V>> self, K key, V value)
        {
            List<V> list;
            if (!self.TryGetValue(key, out list))
            {
                list = new List<V>();
                self.Add(key, list);
            }

            list.Add(value);
        }

        /// <summary>
        /// The value of key, or the default value when key is missing
        /// </summary>
        public static V TryGetValue<K, V>(this Dictionary<K, V> self, K key)
        {
            V value;
            return self.TryGetValue(key, out value) ? value : default(V);
        }

        public static bool isNullOrEmpty(this string self)
        {
            return string.IsNullOrEmpty(self);
        }

        public static bool isNullOrEmpty<T>(this ICollection<T> self)
        {
            return self == null || self.Count == 0;
        }

        public static void InvokeIfNotNull<T>(this Action<T> self, T argument)
        {
            self?.Invoke(argument);
        }

        /// <summary>
        /// Can be used in a file name
        /// </summary>
        public static string ToReadableString(this DateTime self)
        {
            return self.ToString("yyyy-MM-dd_HH-mm-ss");
        }

        public static void LogTaskErrors(this Task self)
        {
            self.ContinueWith(task => task.Exception.printStacktrace("Task failed"), TaskContinuationOptions.OnlyOnFaulted);
        }

        /// <summary>
        /// Invokes every method of the object's class whose name starts with "test"; false when one throws
        /// </summary>
        public static bool RunAllTestsFoundInClassV2(this object self)
        {
            var allPassed = true;
            var flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance | BindingFlags.DeclaredOnly;
            foreach (var method in self.GetType().GetMethods(flags).Where(m => m.Name.StartsWith("test")))
            {
                try
                {
                    method.Invoke(method.IsStatic ? null : self, null);
                }
                catch (Exception e)
                {
                    e.printStacktrace("Test " + method.Name + " failed");
                    allPassed = false;
                }
            }

            return allPassed;
        }
    }
}
