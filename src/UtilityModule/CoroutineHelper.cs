/*
 * Runs coroutines on one shared CoroutineHelper instance. A routine started with a component key
 * is passed through RoutineUtils.Assign together with the routine last stored for that component.
 * The result is kept per component and then started.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace UtilityModule
{
    public class CoroutineHelper : Singleton<CoroutineHelper>
    {
        /// <summary>
        /// Maps each keying component to the routine most recently started for it.
        /// </summary>
        Dictionary<Component, IEnumerator> m_RoutineKeys = new Dictionary<Component, IEnumerator>();

        public static void StartNew(IEnumerator routineToStart, Component componentKey = null)
        {
            // Without a key, the routine is started directly and is not recorded.
            if (componentKey != null)
            {
                IEnumerator key = null;
                if (!Instance.m_RoutineKeys.TryGetValue(componentKey, out key))
                {
                    // A first-time key gets an entry holding null, which is then passed to Assign
                    // as the previous routine.
                    Instance.m_RoutineKeys.Add(componentKey, key);
                }
                RoutineUtils.Assign(Instance, ref key, routineToStart);
                Instance.m_RoutineKeys[componentKey] = key;
                Instance.StartCoroutine(key);
            }
            else
            {
                Instance.StartCoroutine(routineToStart);
            }
        }
    }
}
