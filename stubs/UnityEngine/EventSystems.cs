// Stand-in for the Unity engine (UnityEngine.EventSystems): event system, pointer data, raycasters and handler interfaces.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public interface IPointerEnterHandler
    {
        void OnPointerEnter(PointerEventData eventData);
    }

    public interface IPointerExitHandler
    {
        void OnPointerExit(PointerEventData eventData);
    }

    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake() { }
        protected virtual void OnEnable() { }
        protected virtual void Start() { }
        protected virtual void OnDisable() { }
        protected virtual void OnDestroy() { }
    }

    public class EventSystem : UIBehaviour
    {
        private static readonly List<EventSystem> s_Systems = new List<EventSystem>();

        /// <summary>The most recently enabled event system (Unity: the first one enabled).</summary>
        public static EventSystem current
        {
            get
            {
                s_Systems.RemoveAll(s => s == null);
                return s_Systems.Count > 0 ? s_Systems[s_Systems.Count - 1] : null;
            }
            set
            {
                s_Systems.Remove(value);
                if (value != null)
                {
                    s_Systems.Add(value);
                }
            }
        }

        public GameObject currentSelectedGameObject { get; private set; }

        /// <summary>
        /// Sends no OnDeselect or OnSelect, which Unity's EventSystem does.
        /// </summary>
        public void SetSelectedGameObject(GameObject selected) { currentSelectedGameObject = selected; }

        protected override void OnEnable()
        {
            base.OnEnable();
            current = this;
        }

        protected override void OnDisable()
        {
            s_Systems.Remove(this);
            base.OnDisable();
        }
    }

    public class PointerEventData
    {
        public Vector2 position { get; set; }
    }

    public struct RaycastResult
    {
    }

    public abstract class BaseRaycaster : UIBehaviour
    {
        public abstract void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList);

        /// <summary>The canvas's world camera, else Camera.main.</summary>
        public virtual Camera eventCamera
        {
            // Unity declares eventCamera abstract; this stub supplies a default.
            get
            {
                Canvas canvas = GetComponent<Canvas>();
                return canvas != null && canvas.worldCamera != null ? canvas.worldCamera : Camera.main;
            }
        }
    }
}
