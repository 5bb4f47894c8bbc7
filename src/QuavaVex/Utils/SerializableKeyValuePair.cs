namespace QuavaVex.Utils
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// A key and value pair that XmlSerializer can write, which KeyValuePair is not.
    /// </summary>
    [Serializable]
    public class SerializableKeyValuePair<TKey, TValue>
    {
        /// <summary>
        /// These are public fields because XmlSerializer writes only public members.
        /// </summary>
        public TKey Key;
        public TValue Val;

        /// <summary>
        /// XmlSerializer needs this parameterless constructor to create instances.
        /// </summary>
        public SerializableKeyValuePair()
        {
        }

        public SerializableKeyValuePair(TKey key, TValue val)
        {
            Key = key;
            Val = val;
        }

        /// <summary>
        /// The list follows the dictionary's enumeration order. A null dictionary throws.
        /// </summary>
        public static List<SerializableKeyValuePair<TKey, TValue>> ListFromDictionary(IDictionary<TKey, TValue> dictionary)
        {
            var list = new List<SerializableKeyValuePair<TKey, TValue>>();
            foreach (var pair in dictionary)
            {
                list.Add(new SerializableKeyValuePair<TKey, TValue>(pair.Key, pair.Value));
            }
            return list;
        }
    }
}
