// Stand-in for the Unity engine (UnityEngine, UnityEngine.UI): rect transforms, canvases and uGUI; toggles and sliders raise their events.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    /// <summary>Anchored position is the local position's x and y; rect is sizeDelta around the pivot.</summary>
    public class RectTransform : Transform
    {
        [SerializeField] private Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f);
        [SerializeField] private Vector2 m_AnchorMax = new Vector2(0.5f, 0.5f);
        [SerializeField] private Vector2 m_SizeDelta = new Vector2(100f, 100f);
        [SerializeField] private Vector2 m_Pivot = new Vector2(0.5f, 0.5f);

        public Vector2 anchorMin { get => m_AnchorMin; set => m_AnchorMin = value; }
        public Vector2 anchorMax { get => m_AnchorMax; set => m_AnchorMax = value; }
        public Vector2 sizeDelta { get => m_SizeDelta; set => m_SizeDelta = value; }

        public Vector2 anchoredPosition
        {
            get { Vector3 p = localPosition; return new Vector2(p.x, p.y); }
            set => localPosition = new Vector3(value.x, value.y, localPosition.z);
        }

        public Rect rect => new Rect(-m_Pivot.x * m_SizeDelta.x, -m_Pivot.y * m_SizeDelta.y, m_SizeDelta.x, m_SizeDelta.y);
    }

    public class Canvas : Behaviour
    {
        [SerializeField] private Camera m_Camera;

        public Camera worldCamera { get => m_Camera; set => m_Camera = value; }
    }

    public class CanvasGroup : Behaviour
    {
        [SerializeField] private float m_Alpha = 1f;
        [SerializeField] private bool m_Interactable = true;
        [SerializeField] private bool m_BlocksRaycasts = true;

        public float alpha { get => m_Alpha; set => m_Alpha = Mathf.Clamp01(value); }
        public bool interactable { get => m_Interactable; set => m_Interactable = value; }
        public bool blocksRaycasts { get => m_BlocksRaycasts; set => m_BlocksRaycasts = value; }
    }
}

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        [SerializeField] private Color m_Color = Color.white;
        [SerializeField] private Material m_Material;

        public virtual Color color { get => m_Color; set => m_Color = value; }
        /// <summary>
        /// With no material set this stub creates one and keeps it; Unity returns the default
        /// canvas material without storing it.
        /// </summary>
        public virtual Material material { get => m_Material == null ? (m_Material = new Material()) : m_Material; set => m_Material = value; }
        public RectTransform rectTransform => transform as RectTransform;
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    public class Image : MaskableGraphic
    {
        [SerializeField] private Sprite m_Sprite;
        [SerializeField] private float m_FillAmount = 1f;

        public Sprite sprite { get => m_Sprite; set => m_Sprite = value; }
        public float fillAmount { get => m_FillAmount; set => m_FillAmount = Mathf.Clamp01(value); }
    }

    [Serializable]
    public struct ColorBlock
    {
        [SerializeField] private Color m_HighlightedColor;

        public Color highlightedColor => m_HighlightedColor;

        public static ColorBlock defaultColorBlock => new ColorBlock { m_HighlightedColor = new Color(0.9607843f, 0.9607843f, 0.9607843f, 1f) };
    }

    /// <summary>Interactable when its own flag and every CanvasGroup above it allow it.</summary>
    public class Selectable : UIBehaviour
    {
        [SerializeField] private bool m_Interactable = true;
        [SerializeField] private ColorBlock m_Colors = ColorBlock.defaultColorBlock;

        public bool interactable { get => m_Interactable; set => m_Interactable = value; }
        public ColorBlock colors { get => m_Colors; set => m_Colors = value; }

        public bool IsInteractable()
        {
            if (!m_Interactable)
            {
                return false;
            }
            // Every ancestor counts here; Unity stops climbing at a CanvasGroup with
            // ignoreParentGroups set, which this stub does not have.
            for (Transform t = transform; t != null; t = t.parent)
            {
                CanvasGroup group = t.GetComponent<CanvasGroup>();
                if (group != null && group.enabled && !group.interactable)
                {
                    return false;
                }
            }
            return true;
        }
    }

    public class Button : Selectable
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent
        {
        }

        [SerializeField] private ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick { get => m_OnClick; set => m_OnClick = value; }
    }

    public class Toggle : Selectable
    {
        [Serializable]
        public class ToggleEvent : UnityEvent<bool>
        {
        }

        [SerializeField] private bool m_IsOn;
        public ToggleEvent onValueChanged = new ToggleEvent();

        public bool isOn
        {
            get => m_IsOn;
            set => Set(value, true);
        }

        public void SetIsOnWithoutNotify(bool value) { Set(value, false); }

        private void Set(bool value, bool notify)
        {
            if (m_IsOn == value)
            {
                return;
            }
            m_IsOn = value;
            if (notify)
            {
                onValueChanged.Invoke(m_IsOn);
            }
        }
    }

    public class Slider : Selectable
    {
        [Serializable]
        public class SliderEvent : UnityEvent<float>
        {
        }

        [SerializeField] private float m_MinValue;
        [SerializeField] private float m_MaxValue = 1f;
        [SerializeField] private bool m_WholeNumbers;
        [SerializeField] private float m_Value;
        [SerializeField] private SliderEvent m_OnValueChanged = new SliderEvent();

        public SliderEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }
        public float minValue { get => m_MinValue; set { m_MinValue = value; Set(m_Value, true); } }
        public float maxValue { get => m_MaxValue; set { m_MaxValue = value; Set(m_Value, true); } }
        public bool wholeNumbers { get => m_WholeNumbers; set { m_WholeNumbers = value; Set(m_Value, true); } }
        public float value { get => m_WholeNumbers ? Mathf.Round(m_Value) : m_Value; set => Set(value, true); }

        public void SetValueWithoutNotify(float input) { Set(input, false); }

        private void Set(float input, bool notify)
        {
            float v = Mathf.Clamp(input, Mathf.Min(m_MinValue, m_MaxValue), Mathf.Max(m_MinValue, m_MaxValue));
            if (m_WholeNumbers)
            {
                v = Mathf.Round(v);
            }
            if (m_Value == v)
            {
                return;
            }
            m_Value = v;
            if (notify)
            {
                m_OnValueChanged.Invoke(v);
            }
        }
    }

    public class GraphicRaycaster : BaseRaycaster
    {
        /// <summary>The stand-in has no graphics to hit: it adds nothing.</summary>
        public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList) { }
    }

    public interface ILayoutElement
    {
    }

    public class LayoutElement : UIBehaviour, ILayoutElement
    {
        [SerializeField] private float m_PreferredWidth = -1f;
        [SerializeField] private float m_PreferredHeight = -1f;
        [SerializeField] private float m_FlexibleWidth = -1f;
        [SerializeField] private float m_FlexibleHeight = -1f;

        public float preferredWidth { get => m_PreferredWidth; set => m_PreferredWidth = value; }
        public float preferredHeight { get => m_PreferredHeight; set => m_PreferredHeight = value; }
        public float flexibleWidth { get => m_FlexibleWidth; set => m_FlexibleWidth = value; }
        public float flexibleHeight { get => m_FlexibleHeight; set => m_FlexibleHeight = value; }
    }

    public abstract class LayoutGroup : UIBehaviour, ILayoutElement
    {
        [SerializeField] protected RectOffset m_Padding = new RectOffset();

        public RectOffset padding { get => m_Padding; set => m_Padding = value; }
    }
}
