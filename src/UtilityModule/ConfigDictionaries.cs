/*
 * Concrete serializable dictionary types built on UnitySerializedDictionary. String keys map to
 * floats, ints, strings, curves or prefab GameObjects, and int keys map to floats. Each type gives
 * fields a non-generic class to declare, with key/value list storage from the base.
 */
using UnityEngine;

namespace UtilityModule
{
    [System.Serializable]
    public class ConfigFloatDictionary : UnitySerializedDictionary<string, float>
    {

    }

    [System.Serializable]
    public class ConfigIntDictionary : UnitySerializedDictionary<string, int>
    {

    }

    [System.Serializable]
    public class ConfigStringDictionary : UnitySerializedDictionary<string, string>
    {

    }

    [System.Serializable]
    public class ConfigCurveDictionary : UnitySerializedDictionary<string, AnimationCurve>
    {

    }

    [System.Serializable]
    public class ConfigPrefabDictionary : UnitySerializedDictionary<string, GameObject>
    {
    }

    [System.Serializable]
    public class ConfigFloatPerIntDictionary : UnitySerializedDictionary<int,float>
    {

    }
}
