using System;
using System.Collections.Generic;
using System.Linq;

namespace Draderel.Utils
{
    /// <summary>
    /// Provides additional extension functions for Dictionary types.
    /// </summary>
    public static class DictionaryExtension
    {
        /// <summary>
        /// Gets a queue, creating it if it doesn't exist.
        /// </summary>
        /// <typeparam name="K">Dictionary key type</typeparam>
        /// <typeparam name="V">Dictionary value type</typeparam>
        /// <param name="from">The dictionary localizing the queue.</param> 
        /// <param name="key">The key to use for getting the queue from the dictionary.</param>
        /// <returns>An existing or new queue.</returns>
        public static Queue<V> Get<K, V>(this Dictionary<K, Queue<V>> from, K key)
        {
            Queue<V> unitItems;

            // A missing key gets an empty queue stored under it, so even a read adds the key.
            if (!from.TryGetValue(key, out unitItems))
            {
                unitItems = new Queue<V>();

                from[key] = unitItems;
            }

            return unitItems;
        }

        /// <summary>
        /// Adds a value to a queue in a dictionary.
        /// </summary>
        /// <typeparam name="K">Dictionary key type</typeparam>
        /// <typeparam name="V">Dictionary value type</typeparam>
        /// <param name="from">The dictionary</param>
        /// <param name="key">The key to use for getting the queue to add the value to.</param>
        /// <param name="value"> The value to be added.</param>
        public static void Add<K, V>(this Dictionary<K, Queue<V>> from, K key, V value)
        {
            from.Get(key).Enqueue(value);
        }

        /// <summary>
        /// Removes the next value from a queue in a dictionary.
        /// </summary>
        /// <typeparam name="K">Dictionary key type</typeparam>
        /// <typeparam name="V">Dictionary value type</typeparam>
        /// <param name="from">The dictionary</param>
        /// <param name="key">The key to use for getting the queue to remove the value from.</param>
        /// <returns>The removed value.</returns>
        public static V Remove<K, V>(this Dictionary<K, Queue<V>> from, K key)
        {
            // This calls the default-value Get overload, so a missing key is not added; Dequeue on
            // that empty queue or on an existing empty queue throws InvalidOperationException.
            return from.Get(key, new Queue<V>()).Dequeue();
        }

        /// <summary>
        /// Gets a list, creating it if it doesn't exist.
        /// </summary>
        /// <typeparam name="K">Dictionary key type</typeparam>
        /// <typeparam name="V">Dictionary value type</typeparam>
        /// <param name="from">The dictionary localizing the list.</param> 
        /// <param name="key">The key to use for getting the list from the dictionary.</param>
        /// <returns>An existing or new list.</returns>
        public static List<V> Get<K, V>(this Dictionary<K, List<V>> from, K key)
        {
            List<V> unitItems;

            // As with queues, a missing key is added with an empty list on first access.
            if (!from.TryGetValue(key, out unitItems))
            {
                unitItems = new List<V>();

                from[key] = unitItems;
            }

            return unitItems;
        }

        /// <summary>
        /// Adds a value to a list in a dictionary.
        /// </summary>
        /// <typeparam name="K">Dictionary key type</typeparam>
        /// <typeparam name="V">Dictionary value type</typeparam>
        /// <param name="from">The dictionary</param>
        /// <param name="key">The key to use for getting the list to add the value to.</param>
        /// <param name="value"> The value to be added.</param>
        public static void Add<K, V>(this Dictionary<K, List<V>> from, K key, V value)
        {
            from.Get(key).Add(value);
        }

        /// <summary>
        /// Calls the setter if the given key is found in the dictionary
        /// </summary>
        /// <typeparam name="K">Dictionary key type</typeparam>
        /// <typeparam name="V">Dictionary value type</typeparam>
        /// <param name="from">The dictionary</param>
        /// <param name="key">The key to find in the dictionary</param>
        /// <param name="setter">Setter callback to be called</param>
        public static void TryGet<K, V>(this Dictionary<K, V> from, K key, Action<V> setter)
        {
            V val;
            if (from.TryGetValue(key, out val))
            {
                setter(val);
            }
        }

        /// <summary>
        /// Gets a value for a key from a dictionary returning a default if it doesn't exist.
        /// </summary>
        /// <typeparam name="K">Dictionary key type</typeparam>
        /// <typeparam name="V">Dictionary value type</typeparam>
        /// <param name="from">The dictionary containing the value.</param>
        /// <param name="key">The key to find in the dictionary</param>
        /// <param name="defaultValue">Default value to be returned if the key isn't found</param>
        /// <returns>The value for the given key</returns>
        public static V Get<K, V>(this Dictionary<K, V> from, K key, V defaultValue = default(V))
        {
            V val;

            // Checking for null first avoids the ArgumentNullException TryGetValue throws on a
            // null key; a null key returns defaultValue.
            return key != null && from.TryGetValue(key, out val) ? val : defaultValue;
        }

        /// <summary>
        /// Provides a value for a given key if it exists, or return the first value or the default provided value.
        /// </summary>
        /// <typeparam name="K">Dictionary key type</typeparam>
        /// <typeparam name="V">Dictionary value type</typeparam>
        /// <param name="from">The dictionary containing the value</param>
        /// <param name="key">The key to find in the dictionary</param>
        /// <param name="defaultValue">Default value to be returned if the key isn't found and no values exist in the dictionary</param>
        /// <returns>The value for the given key</returns>
        [Obsolete("This method is not meant for general use.")]
        public static V GetWithFallback<K, V>(this Dictionary<K, V> from, K key, V defaultValue)
        {
            V val;

            if (key != null && from.TryGetValue(key, out val))
            {
                return val;
            }

            // Which entry counts as first follows the dictionary's enumeration order.
            if (from.Count > 0)
            {
                val = from.First().Value;

                // A null first value falls through to defaultValue.
                if (val != null)
                {
                    return val;
                }
            }

            return defaultValue;
        }

        /// <summary>
        /// Provides a defaulting getter for dictionaries. Will create the value in the dictionary
        /// if it does not already exist.
        /// </summary>
        /// <typeparam name="K">Dictionary key type</typeparam>
        /// <typeparam name="V">Dictionary value type, must be a class.</typeparam>
        /// <param name="from">The dictionary containing the value.</param>
        /// <param name="key">The key to find in the dictionary</param>
        /// <param name="creator">A creator function that will create a default value if the key was not found.</param>
        /// <returns>The value for the given key</returns>
        public static V GetOrCreate<K, V>(this Dictionary<K, V> from, K key, Func<V> creator) 
            where K : class
            where V : class
        {
            V val = default(V);

            // A null key skips both lookup and creator and returns null.
            if (key != null)
            {
                if (from.TryGetValue(key, out val))
                {
                    return val;
                }

                val = creator();

                // A null from creator is returned but not stored, so creator runs again on the
                // next call.
                if (val != null)
                {
                    from[key] = val;
                }
            }

            return val;
        }

        /// <summary>
        /// Provides a value for a given key from a dictionary handling null cases as well.
        /// </summary>
        /// <typeparam name="K">Dictionary key type</typeparam>
        /// <typeparam name="V">Dictionary value type, must be a struct.</typeparam>
        /// <param name="from">The dictionary containing the value.</param>
        /// <param name="key">The key to find in the dictionary</param>
        /// <param name="creator">A creator function that will create a default value if the key is null or was not found.</param>
        /// <returns>The value for the given key</returns>
        public static V GetOrCreateValue<K, V>(this Dictionary<K, V> from, K key, Func<V> creator)
            where K : class
            where V : struct
        {
            V val;

            // Unlike GetOrCreate, the created value is never stored, so creator runs on every
            // miss.
            return key != null && from.TryGetValue(key, out val) ? val : creator();
        }

        /// <summary>
        /// Adds a value or creates it if it doesn't already exist.
        /// That value is a dictionary containing keys and values..
        /// </summary>
        /// <typeparam name="G">The dictionary group type.</typeparam>
        /// <typeparam name="K">The dictionary key type.</typeparam>
        /// <typeparam name="V">The dictionary value type.</typeparam>
        /// <param name="from">The dictionary containing the key and value.</param>
        /// <param name="group">The group of the dictionary value if it needs to be added.</param>
        /// <returns>The value for the given group.</returns>
        public static Dictionary<K, V> Get<G, K, V>(this Dictionary<G, Dictionary<K, V>> from, G group)
        {
            // The new empty inner dictionary is kept, so reading an unknown group adds it.
            if (!from.ContainsKey(group))
            {
                from.Add(group, new Dictionary<K, V>());
            }
            
            return from[group];
        }

        /// <summary>
        /// Replaces the dictionary group.
        /// </summary>
        /// <typeparam name="G">The dictionary group type.</typeparam>
        /// <typeparam name="K">The dictionary key type.</typeparam>
        /// <typeparam name="V">The dictionary value type.</typeparam>
        /// <param name="from">The dictionary containing the key and value.</param>
        /// <param name="group">The group to replace in the dictionary.</param>
        /// <param name="value">The dictionary value.</param>
        public static void Set<G, K, V>(this Dictionary<G, Dictionary<K, V>> from, G group, Dictionary<K, V> value)
        {
            if (!from.ContainsKey(group))
            {
                from.Add(group, new Dictionary<K, V>());
            }

            from[group] = value;
        }

        /// <summary>
        /// Returns a dictionary group value or a default value if not found.
        /// </summary>
        /// <typeparam name="G">The dictionary group type.</typeparam>
        /// <typeparam name="K">The dictionary key type.</typeparam>
        /// <typeparam name="V">The dictionary value type.</typeparam>
        /// <param name="from">The dictionary containing the key and value.</param>
        /// <param name="group">The group of the dictionary value if it needs to be added.</param>
        /// <param name="key">The dictionary key containing the group value.</param>
        /// <param name="defaultValue">The dictionary default value.</param>
        /// <returns>The value for the given group.</returns>
        public static V Get<G, K, V>(this Dictionary<G, Dictionary<K, V>> from, G group, K key, V defaultValue)
        {
            if (!from.ContainsKey(group))
            {
                from.Add(group, new Dictionary<K, V>());
            }

            // A missing group is added empty before the lookup, so a read leaves the group
            // present.
            return from[group].Get(key, defaultValue);
        }

        /// <summary>
        /// Sets the dictionary group value.
        /// </summary>
        /// <typeparam name="G">The dictionary group type.</typeparam>
        /// <typeparam name="K">The dictionary key type.</typeparam>
        /// <typeparam name="V">The dictionary value type.</typeparam>
        /// <param name="from">The dictionary containing the key and value.</param>
        /// <param name="group">The group of the dictionary value if it needs to be added.</param>
        /// <param name="key">The dictionary key containing the group value.</param>
        /// <param name="value">The dictionary value.</param>
        public static void Set<G, K, V>(this Dictionary<G, Dictionary<K, V>> from, G group, K key, V value)
        {
            if (!from.ContainsKey(group))
            {
                from.Add(group, new Dictionary<K, V>());
            }

            from[group][key] = value;
        }

        /// <summary>
        /// Provides conversion for dictionaries.
        /// </summary>
        /// <typeparam name="KIn">Input dictionary key type</typeparam>
        /// <typeparam name="VIn">Input dictionary value type</typeparam>
        /// <typeparam name="KOut">Output dictionary key type</typeparam>
        /// <typeparam name="VOut">Output dictionary value type</typeparam>
        /// <param name="from">The input dictionary</param> 
        /// <param name="keyConverter">The callback to convert all of the dictionary keys.</param>
        /// <param name="valueConverter">The callback to convert all of the dictionary values.</param>
        /// <returns>The resulting dictionary of converted keys and values.</returns>
        public static Dictionary<KOut, VOut> Convert<KIn, VIn, KOut, VOut>(this Dictionary<KIn, VIn> from, Func<KIn, KOut> keyConverter, Func<VIn, VOut> valueConverter)
        {
            var outDict = new Dictionary<KOut, VOut>();

            foreach(var pair in from)
            {
                // Keys that convert to the same output key overwrite each other; the last one
                // enumerated wins.
                outDict[keyConverter(pair.Key)] = valueConverter(pair.Value);
            }

            return outDict;
        }

        /// <summary>
        /// Shared by every call of ForEachChangedValue, so callbacks from different calls never run
        /// at the same time.
        /// </summary>
        readonly static object locker = new object();

        /// <summary>
        /// Iterates the changed values from the current mappings
        /// </summary>
        public static void ForEachChangedValue(
            this Dictionary<string, Dictionary<string, string>> currentMappings, 
            Dictionary<string, Dictionary<string, string>> mappings, 
            Action<string, string, string, string> onUpdate, 
            Action<string, string> onDelete)
        {
            // A null or empty mappings gives no callbacks at all, so nothing is deleted either.
            if (mappings == null || mappings.Count == 0)
            {
                return;
            }

            foreach (var mapProperty in mappings)
            {
                // A group missing from currentMappings is created empty here, so currentMappings
                // gains the group.
                var currentProperty = currentMappings.Get(mapProperty.Key);

                lock (locker)
                {
                    // Configuration doesn't know about these values-add or modify
                    foreach (var mapPropertyValue in mapProperty.Value)
                    {
                        var currentValue = currentProperty.Get(mapPropertyValue.Key, null);
                        var mappedValue = mapPropertyValue.Value;

                        // A null on either side always counts as changed, even when both are null,
                        // so onUpdate gets null for a value that is new.
                        if (currentValue == null || mappedValue == null || !Object.Equals(currentValue, mappedValue))
                        {
                            onUpdate(mapProperty.Key, mapPropertyValue.Key, currentValue, mappedValue);
                        }
                    }                   
                }

                // Configuration has extra values-remove
                if (currentProperty != null && currentProperty.Count != 0)
                {
                    lock (locker)
                    {
                        // The callbacks run while currentProperty is enumerated, so onDelete must
                        // not remove from that same dictionary or enumeration throws.
                        foreach (var currentPropertyValue in currentProperty)
                        {
                            // Only groups present in mappings are checked; groups only in
                            // currentMappings never get onDelete.
                            if (!mapProperty.Value.ContainsKey(currentPropertyValue.Key))
                            {
                                onDelete(mapProperty.Key, currentPropertyValue.Key);
                            }
                        }                        
                    }
                }
            }
        }

        /// <summary>
        /// Sorts a dictionary based on keys or values
        /// </summary>
        /// <typeparam name="K">Dictionary key type</typeparam>
        /// <typeparam name="V">Dictionary value type</typeparam>
        /// <param name="frm">The dictionary.</param>
        /// <param name="column">The column to be used for sorting the data.</param>
        /// <param name="sorting">The sorting direction for the column.</param>
        public static void OrderBy<K, V>(this Dictionary<K, V> frm, DictionaryColumn column = DictionaryColumn.Key,
            DictionarySorting sorting = DictionarySorting.Ascending)
        {
            // A copy is taken first so frm can be cleared and refilled from it.
            var working = new Dictionary<K, V>(frm);

            // The order depends on Dictionary enumeration keeping insertion order after Clear and
            // Add, which holds when nothing was removed in between.
            try
            {
                if (sorting == DictionarySorting.Ascending)
                {
                    switch (column)
                    {
                        case DictionaryColumn.Key:
                            var arrange = from pair in working orderby pair.Key select pair;
                            frm.Clear();

                            foreach (var item in arrange)
                            {
                                frm.Add(item.Key, item.Value);
                            }
                            break;

                        // Every column other than Key sorts by value.
                        default:
                            var setarrange = from pair in working orderby pair.Value select pair;
                            frm.Clear();

                            foreach (var item in setarrange)
                            {
                                frm.Add(item.Key, item.Value);
                            }
                            break;
                    }
                }
                else
                {
                    switch (column)
                    {
                        case DictionaryColumn.Key:
                            var arrange = from pair in working orderby pair.Key descending select pair;
                            frm.Clear();

                            foreach (var item in arrange)
                            {
                                frm.Add(item.Key, item.Value);
                            }
                            break;

                        default:
                            var setarrange = from pair in working orderby pair.Value descending select pair;
                            frm.Clear();

                            foreach (var item in setarrange)
                            {
                                frm.Add(item.Key, item.Value);
                            }
                            break;
                    }
                }

            }
            catch
            {
                // The caller's dictionary is cleared and refilled from the copy, restoring its
                // original contents.
                frm.Clear();

                foreach (var item in working)
                {
                    frm.Add(item.Key, item.Value);
                }
            }

            working = null;
        }
    }
}
