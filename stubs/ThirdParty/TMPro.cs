// Stand-in for TextMesh Pro (TMPro): text components whose text, colour and size are kept and readable.
using System;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : MaskableGraphic
    {
        [SerializeField] protected string m_text = "";
        [SerializeField] protected float m_fontSize = 36f;

        public virtual string text
        {
            get => m_text;
            set => m_text = value ?? "";
        }

        public float fontSize { get => m_fontSize; set => m_fontSize = value; }

        /// <summary>The text without rich-text tags.</summary>
        public string GetParsedText() => StripTags(m_text);

        /// <summary>An estimate: the longest line's visible characters at 0.5 em each.</summary>
        public float preferredWidth
        {
            get
            {
                int longest = 0;
                foreach (string line in GetParsedText().Split('\n'))
                {
                    longest = Math.Max(longest, line.Length);
                }
                return longest * m_fontSize * 0.5f;
            }
        }

        /// <summary>
        /// Drops every '&lt;...&gt;' span and all text after an unclosed '&lt;'; TMP strips only
        /// tags it knows.
        /// </summary>
        private static string StripTags(string s)
        {
            if (s.IndexOf('<') < 0)
            {
                return s;
            }
            var sb = new System.Text.StringBuilder(s.Length);
            bool inTag = false;
            foreach (char c in s)
            {
                if (c == '<')
                {
                    inTag = true;
                }
                else if (c == '>' && inTag)
                {
                    inTag = false;
                }
                else if (!inTag)
                {
                    sb.Append(c);
                }
            }
            return sb.ToString();
        }
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }
}
