// Stand-in for the Unity engine (UnityEngine): Behaviour (enabled) and MonoBehaviour (coroutines, lifecycle state).
using System.Collections;

namespace UnityEngine
{
    public class Behaviour : Component
    {
        internal bool m_Enabled = true;

        public bool enabled
        {
            get { return m_Enabled; }
            set
            {
                if (m_Enabled != value)
                {
                    m_Enabled = value;
                    EngineCore.EnabledChanged(this);
                }
            }
        }

        public bool isActiveAndEnabled
        {
            get { return m_Enabled && m_GameObject is not null && m_GameObject.activeInHierarchy; }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool m_Awoken;
        internal bool m_OnEnableCalled;
        internal bool m_Started;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            return EngineCore.StartCoroutine(this, routine);
        }

        public void StopCoroutine(IEnumerator routine)
        {
            EngineCore.StopCoroutines(this, c => c.m_Routine == routine);
        }

        public void StopAllCoroutines()
        {
            EngineCore.StopCoroutines(this, c => true);
        }
    }
}
