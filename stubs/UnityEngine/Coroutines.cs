// Stand-in for the Unity engine (UnityEngine): coroutine handle and yield instructions.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;

        public WaitForSeconds(float seconds)
        {
            m_Seconds = seconds;
        }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    // Runs as a nested routine: MoveNext asks keepWaiting every frame.
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current
        {
            get { return null; }
        }

        public bool MoveNext()
        {
            return keepWaiting;
        }

        public virtual void Reset()
        {
        }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        private double m_Until = -1;

        public WaitForSecondsRealtime(float time)
        {
            waitTime = time;
        }

        public float waitTime { get; set; }

        public override bool keepWaiting
        {
            get
            {
                if (m_Until < 0)
                {
                    m_Until = Time.s_UnscaledTime + waitTime;
                }
                if (Time.s_UnscaledTime + EngineCore.TimeEpsilon < m_Until)
                {
                    return true;
                }
                m_Until = -1;
                return false;
            }
        }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal enum Wait
        {
            NextFrame,
            Seconds,
            EndOfFrame,
            Routine
        }

        internal readonly MonoBehaviour m_Owner;
        internal readonly IEnumerator m_Routine;
        internal readonly List<IEnumerator> m_Stack = new List<IEnumerator>();
        internal Wait m_Wait;
        internal double m_Until;
        internal Coroutine m_WaitFor;
        internal int m_YieldFrame;
        internal bool m_Done;
        internal bool m_Running;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            m_Owner = owner;
            m_Routine = routine;
            m_Stack.Add(routine);
        }
    }
}
