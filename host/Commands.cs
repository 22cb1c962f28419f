// The start's standard-input commands: engine-level input and a plain look at the screen.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using StandIn;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    public static class Commands
    {
        /// <summary>
        /// Reads commands until the input ends, a command returns false, or the engine asks to
        /// quit. Blank lines and lines starting with "#" are skipped as comments.
        /// </summary>
        public static void Run(TextReader input)
        {
            string line;
            // QuitRequested is tested before each read, so a quit raised by the previous command
            // ends the loop without waiting for another line.
            while (!Engine.QuitRequested && (line = input.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0 || line.StartsWith("#"))
                {
                    continue;
                }
                if (!Execute(line))
                {
                    break;
                }
            }
        }

        /// <summary>Runs one command; false once the start should end.</summary>
        public static bool Execute(string line)
        {
            // Splits at the first space only, so the argument keeps its inner spaces. For example,
            // "press Volume 0.5" gives "press" and "Volume 0.5", and Press splits that again.
            string[] words = line.Split(' ', 2);
            string argument = words.Length > 1 ? words[1].Trim() : "";
            switch (words[0])
            {
                case "frames":
                    // int.Parse throws on an empty or non-numeric argument. Nothing here catches
                    // it, so the exception leaves Run.
                    Engine.RunFrames(int.Parse(argument));
                    break;
                case "wait":
                    // Invariant culture makes "0.5" parse the same under any system locale.
                    Engine.RunSeconds(float.Parse(argument, CultureInfo.InvariantCulture), realTime: true);
                    break;
                case "click":
                    if (Find(argument) is GameObject target)
                    {
                        Engine.Click(target);
                        Engine.RunFrames(3);
                    }
                    break;
                case "hover":
                    // An empty argument clears the pointer target, so nothing stays hovered.
                    Engine.PointerTarget = argument.Length == 0 ? null : Find(argument);
                    Engine.RunFrames(2);
                    break;
                case "press":
                    Press(argument);
                    break;
                case "key":
                    Key(argument);
                    break;
                case "clipboard":
                    Engine.ClipboardText = argument;
                    break;
                case "other":
                    Others.Execute(argument);
                    break;
                case "show":
                    Console.Out.Write(Show());
                    break;
                case "quit":
                    return false;
                default:
                    Console.WriteLine($"unknown command: {words[0]}");
                    break;
            }
            // A command can itself request the quit. Returning false then stops Run as "quit"
            // does.
            return !Engine.QuitRequested;
        }

        /// <summary>
        /// The first active object on screen of that name, or of that path of names ("Parent/Child"); "NAME#N" is the N-th of
        /// them (rows instantiated from one prefab share a name).
        /// </summary>
        public static GameObject Find(string name)
        {
            int hash = name.LastIndexOf('#');
            int index = 0;
            // Requiring hash > 0 keeps a name that starts with "#" unnumbered. A suffix that is
            // not a number leaves the whole text as the path. "Row#2" gives path "Row" and skips
            // one match, so the second is returned.
            bool numbered = hash > 0 && int.TryParse(name.Substring(hash + 1), out index);
            string path = numbered ? name.Substring(0, hash) : name;
            int skip = numbered ? index - 1 : 0;
            // Matching on "/" plus the path means only whole path segments count. "Child" never
            // matches "MyChild". Faded-out objects are left out, the same as in Show.
            GameObject found = Engine.SceneObjects(false).Where(o => (o.name == path || PathOf(o).EndsWith("/" + path)) && !FadedOut(o.transform)).Skip(skip).FirstOrDefault();
            if (found == null)
            {
                Console.WriteLine($"no active object named {name}");
            }
            return found;
        }

        static void Press(string argument)
        {
            string[] words = argument.Split(' ', 2);
            if (!(Find(words[0]) is GameObject target))
            {
                return;
            }
            // A missing value is null. A toggle then flips, while a slider needs a number.
            string value = words.Length > 1 ? words[1].Trim() : null;
            Selectable selectable = target.GetComponent<Selectable>();
            if (selectable == null)
            {
                Console.WriteLine($"{words[0]} has no button, toggle or slider");
            }
            else if (!selectable.IsInteractable())
            {
                Console.WriteLine($"{words[0]} is not interactable");
            }
            else if (selectable is Slider slider)
            {
                slider.value = float.Parse(value, CultureInfo.InvariantCulture);
            }
            else if (selectable is Toggle toggle)
            {
                toggle.isOn = value == null ? !toggle.isOn : bool.Parse(value);
            }
            else if (selectable is Button button)
            {
                button.onClick.Invoke();
            }
            // Reached only once the target exists. One frame runs even when nothing was pressed.
            Engine.RunFrames(1);
        }

        /// <summary>"key Escape", or with held modifiers "key LeftControl+J".</summary>
        static void Key(string argument)
        {
            // Key names are case-insensitive. Every name but the last is held as a modifier, and
            // the last is pressed. An unknown name throws before any key is held.
            KeyCode[] keys = argument.Split('+').Select(k => Enum.Parse<KeyCode>(k.Trim(), true)).ToArray();
            foreach (KeyCode modifier in keys.Take(keys.Length - 1))
            {
                Engine.HoldKey(modifier, true);
            }
            Engine.PressKey(keys[keys.Length - 1]);
            Engine.RunFrames(2);
            // Modifiers are released only after the key's two frames, so the press is seen with
            // them held.
            foreach (KeyCode modifier in keys.Take(keys.Length - 1))
            {
                Engine.HoldKey(modifier, false);
            }
            Engine.RunFrames(1);
        }

        /// <summary>The plain stand-in of the screen: the active objects that are not faded out, with their texts.</summary>
        public static string Show()
        {
            var text = new StringBuilder($"scene {UnityEngine.SceneManagement.SceneManager.GetActiveScene().name}\n");
            if (!string.IsNullOrEmpty(Engine.ClipboardText))
            {
                text.Append($"clipboard: \"{Engine.ClipboardText}\"\n");
            }
            foreach (GameObject o in Engine.SceneObjects(false))
            {
                if (FadedOut(o.transform))
                {
                    continue;
                }
                // Two spaces of indent per level below the root. "/Canvas/Menu/Play" has three
                // slashes and gets four spaces, and a root object gets none.
                string line = new string(' ', 2 * (PathOf(o).Count(c => c == '/') - 1)) + o.name;
                if (o.GetComponent<TMP_Text>() is TMP_Text label && !string.IsNullOrEmpty(label.text) && label.enabled)
                {
                    line += $": \"{label.text}\"";
                }
                // Marks an image that is disabled or scaled to zero even though its object is
                // active.
                if (o.GetComponent<Image>() is Image image && (!image.enabled || o.transform.localScale == Vector3.zero))
                {
                    line += " (hidden)";
                }
                if (o.GetComponent<Toggle>() is Toggle toggle)
                {
                    line += toggle.isOn ? " [on]" : " [off]";
                }
                if (o.GetComponent<Slider>() is Slider slider)
                {
                    line += $" [{slider.value.ToString(CultureInfo.InvariantCulture)}]";
                }
                if (o.GetComponent<Button>() is Button button && !button.IsInteractable())
                {
                    line += " (disabled)";
                }
                text.Append(line).Append('\n');
            }
            return text.ToString();
        }

        /// <summary>
        /// True when the object or any ancestor has a CanvasGroup at alpha 0 or less.
        /// </summary>
        static bool FadedOut(Transform t)
        {
            for (; t != null; t = t.parent)
            {
                if (t.GetComponent<CanvasGroup>() is CanvasGroup group && group.alpha <= 0f)
                {
                    return true;
                }
            }
            return false;
        }

        static string PathOf(GameObject o)
        {
            // Each name gets a leading "/", so a root object's path is "/Name".
            string path = "";
            for (Transform t = o.transform; t != null; t = t.parent)
            {
                path = "/" + t.name + path;
            }
            return path;
        }
    }
}
