/*
 * Lets a dictionary survive Unity serialization by copying its entries into two parallel lists
 * before saving and rebuilding itself from them after loading.
 */
using System.Collections.Generic;
using UnityEngine;
 
public abstract class UnitySerializedDictionary<TKey, TValue> : Dictionary<TKey, TValue>, ISerializationCallbackReceiver
{
    [SerializeField, HideInInspector]
    private List<TKey> keyData = new List<TKey>();
 
    [SerializeField, HideInInspector]
    private List<TValue> valueData = new List<TValue>();
 
    void ISerializationCallbackReceiver.OnAfterDeserialize()
    {
        this.Clear();
        // Stops at the shorter list, and a repeated key keeps its last value because the indexer
        // overwrites.
        for (int i = 0; i < this.keyData.Count && i < this.valueData.Count; i++)
        {
            this[this.keyData[i]] = this.valueData[i];
        }
    }
 
    void ISerializationCallbackReceiver.OnBeforeSerialize()
    {
        this.keyData.Clear();
        this.valueData.Clear();
        
        foreach (var item in this)
        {
            this.keyData.Add(item.Key);
            this.valueData.Add(item.Value);
        }
    }
}
