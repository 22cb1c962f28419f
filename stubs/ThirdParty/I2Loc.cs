// Stand-in for I2 Localization (I2.Loc): terms and languages from Resources/Localisation.csv; language changes raise OnLocalizeEvent.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using TMPro;
using UnityEngine;

namespace I2.Loc
{
    public delegate void OnLocalizeCallback();

    /// <summary>
    /// Reads Path.Combine(AppContext.BaseDirectory, "Resources", "Localisation.csv") at first use: a header
    /// `Key,&lt;language&gt;,...` then one row per term (RFC 4180). The first language is current until set.
    /// </summary>
    public static class LocalizationManager
    {
        private static List<string> s_Languages;
        private static Dictionary<string, string[]> s_Terms;
        private static List<string> s_TermOrder;
        private static string s_CurrentLanguage;

        public static event OnLocalizeCallback OnLocalizeEvent;

        /// <summary>The table's path; a stand-in setting (tests may point it elsewhere before first use).</summary>
        public static string TablePath { get; set; } = Path.Combine(AppContext.BaseDirectory, "Resources", "Localisation.csv");

        public static string CurrentLanguage
        {
            get
            {
                Load();
                return s_CurrentLanguage;
            }
            set
            {
                Load();
                string language = FindLanguage(value);
                if (language != null && language != s_CurrentLanguage)
                {
                    s_CurrentLanguage = language;
                    LocalizeAll();
                }
            }
        }

        /// <summary>Raises OnLocalizeEvent (what I2 does after a language change).</summary>
        public static void LocalizeAll(bool Force = false)
        {
            OnLocalizeEvent?.Invoke();
        }

        /// <summary>Stand-in: forgets the table, the current language and the listeners (the engine's Reset calls it).</summary>
        public static void Reset()
        {
            s_Languages = null;
            s_Terms = null;
            s_TermOrder = null;
            s_CurrentLanguage = null;
            OnLocalizeEvent = null;
        }

        /// <summary>
        /// The three flags are ignored. Only an exact name (any case) matches, so a regional name
        /// does not fall back to its base language as AllowDiscartingRegion allows in I2.
        /// </summary>
        public static bool HasLanguage(string Language, bool AllowDiscartingRegion = true, bool Initialize = true, bool SkipDisabled = true)
        {
            Load();
            return FindLanguage(Language) != null;
        }

        public static List<string> GetTermsList(string Category = null)
        {
            Load();
            if (string.IsNullOrEmpty(Category))
            {
                return new List<string>(s_TermOrder);
            }
            return s_TermOrder.FindAll(t => t.StartsWith(Category + "/", StringComparison.Ordinal));
        }

        /// <summary>
        /// FixForRTL, the RTL settings, applyParameters and localParametersRoot are ignored. The
        /// text comes back as stored, without the right-to-left fix or parameter filling I2
        /// applies.
        /// </summary>
        public static string GetTranslation(string Term, bool FixForRTL = true, int maxLineLengthForRTL = 0, bool ignoreRTLnumbers = true, bool applyParameters = false, GameObject localParametersRoot = null, string overrideLanguage = null, bool allowLocalizedParameters = true)
        {
            TryGetTranslation(Term, out string translation, FixForRTL, maxLineLengthForRTL, ignoreRTLnumbers, applyParameters, localParametersRoot, overrideLanguage, allowLocalizedParameters);
            return translation;
        }

        /// <summary>
        /// The term's text in the language (overrideLanguage, else the current one); an empty cell falls back to
        /// the first language that has text (I2's default). False (and null) if the term is missing or has no text.
        /// </summary>
        public static bool TryGetTranslation(string Term, out string Translation, bool FixForRTL = true, int maxLineLengthForRTL = 0, bool ignoreRTLnumbers = true, bool applyParameters = false, GameObject localParametersRoot = null, string overrideLanguage = null, bool allowLocalizedParameters = true)
        {
            Load();
            Translation = null;
            if (string.IsNullOrEmpty(Term) || !s_Terms.TryGetValue(Term, out string[] row))
            {
                return false;
            }
            string language = FindLanguage(overrideLanguage) ?? s_CurrentLanguage;
            int column = language == null ? -1 : s_Languages.IndexOf(language);
            if (column >= 0 && column < row.Length && !string.IsNullOrEmpty(row[column]))
            {
                Translation = row[column];
                return true;
            }
            foreach (string cell in row)
            {
                if (!string.IsNullOrEmpty(cell))
                {
                    Translation = cell;
                    return true;
                }
            }
            return false;
        }

        private static string FindLanguage(string language)
        {
            if (string.IsNullOrEmpty(language))
            {
                return null;
            }
            return s_Languages.Find(l => string.Equals(l, language, StringComparison.OrdinalIgnoreCase));
        }

        private static void Load()
        {
            if (s_Terms != null)
            {
                return;
            }
            s_Languages = new List<string>();
            s_Terms = new Dictionary<string, string[]>();
            s_TermOrder = new List<string>();
            if (!File.Exists(TablePath))
            {
                Debug.LogWarning("I2.Loc stand-in: no localisation table at " + TablePath);
                return;
            }
            List<List<string>> rows = ParseCsv(File.ReadAllText(TablePath, Encoding.UTF8));
            if (rows.Count == 0)
            {
                return;
            }
            for (int i = 1; i < rows[0].Count; i++)
            {
                s_Languages.Add(rows[0][i].Trim());
            }
            for (int r = 1; r < rows.Count; r++)
            {
                List<string> cells = rows[r];
                if (cells.Count == 0 || string.IsNullOrEmpty(cells[0]))
                {
                    continue;
                }
                var values = new string[s_Languages.Count];
                for (int i = 0; i < values.Length; i++)
                {
                    values[i] = i + 1 < cells.Count ? cells[i + 1] : "";
                }
                if (!s_Terms.ContainsKey(cells[0]))
                {
                    s_TermOrder.Add(cells[0]);
                }
                s_Terms[cells[0]] = values;
            }
            s_CurrentLanguage = s_Languages.Count > 0 ? s_Languages[0] : null;
        }

        // RFC 4180: fields separated by commas, records by CRLF or LF; quoted fields may hold commas, line breaks and "".
        internal static List<List<string>> ParseCsv(string text)
        {
            var rows = new List<List<string>>();
            var row = new List<string>();
            var field = new StringBuilder();
            bool quoted = false;
            int i = text.Length > 0 && text[0] == '\uFEFF' ? 1 : 0;
            for (; i < text.Length; i++)
            {
                char c = text[i];
                if (quoted)
                {
                    if (c == '"' && i + 1 < text.Length && text[i + 1] == '"')
                    {
                        field.Append('"');
                        i++;
                    }
                    else if (c == '"')
                    {
                        quoted = false;
                    }
                    else
                    {
                        field.Append(c);
                    }
                }
                else if (c == '"')
                {
                    quoted = true;
                }
                else if (c == ',')
                {
                    row.Add(field.ToString());
                    field.Clear();
                }
                else if (c == '\r' || c == '\n')
                {
                    if (c == '\r' && i + 1 < text.Length && text[i + 1] == '\n')
                    {
                        i++;
                    }
                    row.Add(field.ToString());
                    field.Clear();
                    rows.Add(row);
                    row = new List<string>();
                }
                else
                {
                    field.Append(c);
                }
            }
            if (field.Length > 0 || row.Count > 0)
            {
                row.Add(field.ToString());
                rows.Add(row);
            }
            return rows;
        }
    }

    /// <summary>Shows a term's translation in the TMP_Text on the same object, refreshed on language change.</summary>
    public class Localize : MonoBehaviour
    {
        public string mTerm = "";

        public void SetTerm(string primary)
        {
            mTerm = primary;
            OnLocalize();
        }

        public void OnLocalize(bool Force = false)
        {
            if (string.IsNullOrEmpty(mTerm))
            {
                return;
            }
            // Only a TMP_Text on this object is updated; I2's Localize also drives other targets
            // such as UI Text, TextMesh, sprites and audio.
            TMP_Text target = GetComponent<TMP_Text>();
            if (target != null && LocalizationManager.TryGetTranslation(mTerm, out string translation))
            {
                target.text = translation;
            }
        }

        private void OnEnable()
        {
            LocalizationManager.OnLocalizeEvent += Refresh;
            OnLocalize();
        }

        private void OnDisable()
        {
            LocalizationManager.OnLocalizeEvent -= Refresh;
        }

        private void Refresh() => OnLocalize();
    }
}
