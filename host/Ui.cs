// Small factories for the UI objects that the scene builders make: texts, buttons, toggles, sliders, groups, feedbacks.
using MoreMountains.Feedbacks;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    public static class Ui
    {
        /// <summary>A text; a text of the form "Sheet1/Term" is a localised term (I2's Localize), as the scenes' labels are.</summary>
        public static TextMeshProUGUI Text(string name, Transform parent, string text = "")
        {
            TextMeshProUGUI label = Build.Object<TextMeshProUGUI>(name, parent, t => t.text = text);
            if (text.StartsWith("Sheet1/"))
            {
                Build.Add<I2.Loc.Localize>(label.gameObject, l => l.mTerm = text);
            }
            return label;
        }

        public static Image Image(string name, Transform parent)
        {
            return Build.Object<Image>(name, parent);
        }

        public static CanvasGroup Group(string name, Transform parent, float alpha = 1f)
        {
            return Build.Object<CanvasGroup>(name, parent, g => g.alpha = alpha);
        }

        /// <summary>A feedback player; with seconds, it plays (IsPlaying) that long, as the scene's tweens and fades would.</summary>
        public static MMF_Player Feedback(string name, Transform parent, float seconds = 0f)
        {
            MMF_Player player = Build.Object<MMF_Player>(name, parent);
            if (seconds > 0f)
            {
                player.AddFeedback(new MMF_Pause { PauseDuration = seconds });
            }
            return player;
        }

        /// <summary>A feedback player that scales target down to nothing (a reveal that takes its cover away).</summary>
        public static MMF_Player ScaleAway(string name, Transform parent, Transform target)
        {
            MMF_Player player = Feedback(name, parent);
            player.AddFeedback(new MMF_Scale
            {
                AnimateScaleTarget = target,
                DestinationScale = Vector3.zero,
            });
            return player;
        }

        /// <summary>
        /// A button with a label child "NAMELabel"; with a target, onClick calls target.method as a scene's wiring would
        /// (with argument: the method's fixed parameter, as the inspector's static argument).
        /// </summary>
        public static Button Button(string name, Transform parent, string label, Object target = null, string method = null, object argument = null)
        {
            Button button = Build.Object<Button>(name, parent);
            Text(name + "Label", button.transform, label);
            if (target != null)
            {
                button.onClick.AddPersistentListener(target, method, argument);
            }
            return button;
        }

        /// <summary>A toggle with a label child "NAMELabel"; with a target, onValueChanged passes the new value to target.method.</summary>
        public static Toggle Toggle(string name, Transform parent, string label, bool isOn = false, Object target = null, string method = null)
        {
            Toggle toggle = Build.Object<Toggle>(name, parent);
            toggle.SetIsOnWithoutNotify(isOn);
            Text(name + "Label", toggle.transform, label);
            if (target != null)
            {
                toggle.onValueChanged.AddPersistentListener(target, method);
            }
            return toggle;
        }

        public static Slider Slider(string name, Transform parent, float min = 0f, float max = 1f, float value = 0f)
        {
            return Build.Object<Slider>(name, parent, s =>
            {
                s.minValue = min;
                s.maxValue = max;
                s.SetValueWithoutNotify(value);
            });
        }

        /// <summary>A settings slider row: the Slider on the same object (so `press NAME VALUE` moves it), value/min/max texts as children.</summary>
        public static MenuSlider MenuSlider(string name, Transform parent)
        {
            Slider slider = Slider(name, parent);
            return Build.Add<MenuSlider>(slider.gameObject, m => m
                .Set("_thisSlider", slider)
                .Set("_valueText", Text(name + "Value", slider.transform))
                .Set("_minText", Text(name + "Min", slider.transform))
                .Set("_maxText", Text(name + "Max", slider.transform))
                .Set("_buttonImageTransform", Image(name + "Highlight", slider.transform).transform));
        }
    }
}
