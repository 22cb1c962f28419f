/*
 * A Dictionary that Unity can serialize, kept as two parallel hidden lists of keys and values.
 * Before serialization the lists are rebuilt from the dictionary contents. After deserialization
 * the dictionary is rebuilt from the lists.
 */
using System.Collections.Generic;
using UnityEngine;

namespace UtilityModule
{
    public abstract class UnitySerializedDictionary<TKey, TValue> : Dictionary<TKey, TValue>, ISerializationCallbackReceiver
    {
        [SerializeField, HideInInspector]
        private List<TKey> keyData = new List<TKey>();

        [SerializeField, HideInInspector]
        private List<TValue> valueData = new List<TValue>();

        void ISerializationCallbackReceiver.OnAfterDeserialize()
        {
            // Clears first so the rebuilt contents match only the serialized lists.
            this.Clear();

            // Stops at the shorter list, so an unmatched trailing key or value is dropped.
            for (int i = 0; i < this.keyData.Count && i < this.valueData.Count; i++)
            {
                // Index assignment means a duplicate key keeps its last value instead of throwing.
                this[this.keyData[i]] = this.valueData[i];
            }
        }

        void ISerializationCallbackReceiver.OnBeforeSerialize()
        {
            this.keyData.Clear();
            this.valueData.Clear();

            foreach (KeyValuePair<TKey, TValue> item in this)
            {
                this.keyData.Add(item.Key);
                this.valueData.Add(item.Value);
            }
        }
    }
}
