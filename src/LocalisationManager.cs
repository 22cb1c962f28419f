/*
 * Picks the game's language at startup and turns localisation keys into text through the I2
 * Localization library. The manager's Start coroutine waits for save data. On the first run it
 * copies the platform user's language into the save and saves it, then applies the saved language.
 * SetLanguage also sets the static AllowBackupStrings flag, which LocalisedString reads when a key
 * has no translation. LocalisedString resolves a key to a translation, a backup, an empty string
 * or a coloured error marker.
 */
using System;
using System.Collections;
using Framework;
using Newtonsoft.Json;
using UnityEngine;
using I2.Loc;


public class LocalisationManager : SingletonBehaviour<LocalisationManager>
{
    /// <summary>
    /// True only while the active I2 language is English; otherwise LocalisedString returns error
    /// markers or empty strings instead of backups.
    /// </summary>
    public static bool AllowBackupStrings;

    protected override void Awake()
    {
        base.Awake();
    }

    private IEnumerator Start()
    {
        while (!GameSaveDataController.IsInitialised)
            yield return null;

        MainGameData mainSave = GameSaveDataController.GetMainData();

        // Auto-detection runs once per save; after the flag is stored, later starts use the saved
        // language without asking the platform.
        if (!mainSave.HasAutoDetectedLanguageOnce)
        {
            // Both the platform singleton and its user data must be ready before the user language
            // can be read.
            while (!Platform.HasInstance || !Platform.Instance.UserData.Initialised)
                yield return null;

            mainSave.Language = Platform.Instance.UserData.UserLanguage;
            mainSave.HasAutoDetectedLanguageOnce = true;
            GameSaveDataController.Instance.PerformSave(null);
            Debug.LogFormat("[LOCALISATIONMANAGER] - Auto detected language as \"{0}\"", mainSave.Language);
        }

        SetLanguage(mainSave.Language);
    }

    public void SetLanguage(ELanguage language)
    {
        SetI2Language(language.ToString());
        // Read from the language actually in effect, so if SetI2Language fails and the old
        // language stays, the flag follows the old language.
        AllowBackupStrings = I2.Loc.LocalizationManager.CurrentLanguage == "English";
        Debug.LogFormat("[LOCALISATIONMANAGER] - Finished intialising language. \"{0}\" is the current language", I2.Loc.LocalizationManager.CurrentLanguage);
    }

    private bool SetI2Language(string languageToUse)
    {
        // The name comes from the enum's ToString, e.g. ELanguage.frFR gives "frFR", and must
        // match a language in the imported I2 data; on failure the current language is left as it
        // was.
        if (I2.Loc.LocalizationManager.HasLanguage(languageToUse, true, true, true))
        {
            I2.Loc.LocalizationManager.CurrentLanguage = languageToUse;
            Debug.LogFormat("[LOCALISATIONMANAGER] - Successfully set language to \"{0}\"", languageToUse);
            return true;
        }

        Debug.LogFormat("[LOCALISATIONMANAGER] - Tried and failed to set language to \"{0}\" - Language does not exist in imported spreadsheet", languageToUse);
        return false;
    }

    public static string LocaliseKey(string keyWithoutCategory, string overrideCategoryKey = null)
    {
        if (keyWithoutCategory.IsNullOrEmpty())
            return string.Empty;

        // Keys get a category prefix, Sheet1 unless one is given, e.g. "Title" becomes
        // "Sheet1/Title".
        string category = overrideCategoryKey.IsNullOrEmpty() ? "Sheet1" : overrideCategoryKey;
        return I2.Loc.LocalizationManager.GetTranslation(category + "/" + keyWithoutCategory);
    }

    /// <summary>
    /// Returns each language's own name for display; English and any value not listed fall to
    /// "English".
    /// </summary>
    public static string GetLanguageName(ELanguage language)
    {
        switch (language)
        {
            case ELanguage.zhCN:
                return "中文（简体）";
            case ELanguage.frFR:
                return "Français";
            case ELanguage.deDE:
                return "Deutsch";
            case ELanguage.esES:
                return "Español";
            case ELanguage.ptBR:
                return "Português (Brasil)";
            case ELanguage.itIT:
                return "Italiano";
            case ELanguage.ruRU:
                return "Русский";
            case ELanguage.JP:
                return "日本語";
            case ELanguage.KOR:
                return "한국어";
            case ELanguage.CONTROL:
                return "Control";
            case ELanguage.English:
            default:
                return "English";
        }
    }
}

[Serializable]
public class LocalisedString
{
    public string key;
    public string backup;

    private string englishTranslation;

    public LocalisedString(string key, string backup = null)
    {
        this.key = key;
        this.backup = backup;

        // Caches the English lookup at construction; OnTermChanged recomputes it when the key
        // changes.
        englishTranslation = TranslationToString();
    }

    /// <summary>
    /// Tries the key's translation first, then the backupString argument, then the stored backup.
    /// If none applies or backups are not allowed, it returns an empty string when allowEmptyString
    /// is set, otherwise a red error marker. With no key, the marker is the translated "Not
    /// Implemented" term, and forceLanguage is passed through to each I2 lookup.
    /// </summary>
    public string Localise(string backupString = null, bool allowEmptyString = false, string forceLanguage = null, bool suppressError = false)
    {
        if (string.IsNullOrEmpty(key))
        {
            // A backup passed as an argument takes priority over the stored one.
            if (backupString.IsNullOrEmpty() && !backup.IsNullOrEmpty())
                backupString = backup;

            if (backupString.IsNullOrEmpty() || !LocalisationManager.AllowBackupStrings)
            {
                if (allowEmptyString)
                    return string.Empty;
                
                if(!suppressError)
                    Debug.LogError("[Localisation Error] - No key specified");
                
                return $"<color=#ff5050>{I2.Loc.LocalizationManager.GetTranslation("Not Implemented", true, 0, true, false, null, forceLanguage)}</color>";
            }
            else
            {
                if (!suppressError)
                    Debug.LogError($"[Localisation Error] - No key specified, using backup string: \"{backupString}\"");
                
                return backupString;
            }
        }

        if (I2.Loc.LocalizationManager.TryGetTranslation(key, out string translation, true, 0, true, false, null, forceLanguage))
            return translation;

        if (backupString.IsNullOrEmpty() && !backup.IsNullOrEmpty())
            backupString = backup;

        if (backupString.IsNullOrEmpty() || !LocalisationManager.AllowBackupStrings)
        {
            if (allowEmptyString)
                return string.Empty;

            if (!suppressError)
                Debug.LogError($"[Localisation Error] - Key missing: \"{key}\"");
            // The red marker includes the key, so a missing term shows on screen with its name.
            return $"<color=#ff5050>MISSING LOCALISATION: ({key})</color>";
        }
        else
        {
            if (!suppressError)
                Debug.LogError($"[Localisation Error] - Key missing: \"{key}\", using backup string: \"{backupString}\"");
            return backupString; 
        }
    }

    /// <summary>
    /// Prefers the backup text, else the raw key; no translation lookup is done.
    /// </summary>
    public override string ToString()
    {
        if (!backup.IsNullOrEmpty())
            return backup;
        else
            return key;
    }

    /// <summary>
    /// Always looks up English whatever the current language, and labels the result as LOCALISED,
    /// or else as UNLOCALISED showing the backup or key.
    /// </summary>
    public string TranslationToString()
    {
        if(I2.Loc.LocalizationManager.TryGetTranslation(key, out string translation, true, 0, true, false, null, "English"))
            return $"<color=\"#a8ffa1\">LOCALISED:</color> {translation}";

        return $"<color=\"#ffb2a1\">UNLOCALISED:</color> {(backup.IsNullOrEmpty() ? key : backup)}";
    }

    private IEnumerable GetKeysFromI2()
    {
        return I2.Loc.LocalizationManager.GetTermsList(null);
    }

    private bool shouldShowTranslation()
    {
        return !string.IsNullOrEmpty(englishTranslation);
    }

    public void OnTermChanged()
    {
        englishTranslation = TranslationToString();
    }
}
