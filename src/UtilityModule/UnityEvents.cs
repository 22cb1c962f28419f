/*
 * Concrete serializable UnityEvent subclasses for fixed argument lists. They cover a string; an
 * int and a double; two or three floats; two or three ints; and an int and a float. Each gives
 * fields a non-generic event type with those parameters.
 */
using UnityEngine.Events;

namespace UtilityModule
{
    [System.Serializable]
    public class UnityEventWithString : UnityEvent<string>
    {
        
    }

    [System.Serializable]
    public class UnityEventWithIntAndDouble : UnityEvent<int, double>
    {

    }

    [System.Serializable]
    public class UnityEventWithTwoFloats : UnityEvent<float, float>
    {

    }

    [System.Serializable]
    public class UnityEventWithTwoInts: UnityEvent<int,int>
    {

    }

    [System.Serializable]
    public class UnityEventWithThreeInts : UnityEvent<int,int,int>
    {
    }

    [System.Serializable]
    public class UnityEventWithThreeFloats: UnityEvent<float, float, float>
    {

    }

    [System.Serializable]
    public class UnityEventWithIntAndFloat : UnityEvent<int, float>
    {

    }
}
