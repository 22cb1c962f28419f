/*
 * Runs the pause and settings panel as a scene singleton. Start waits for save data, then binds
 * the music and SFX sliders and the language selector to the saved values. Display options are
 * built from Screen.resolutions, grouped by refresh rate. Opening the panel rebuilds the display
 * pickers from the live screen state, and Apply reads the picker indices back into those same
 * lists. So InitialiseDisplayOptions must run before RefreshDisplaySettingsUI or OnRefreshRateSet,
 * and one of those before Apply. MainMenu tears down the network session and NetworkManager before
 * loading the title scene.
 */
using Framework;
using I2.Loc;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TMPro;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UtilityModule;

public class PauseMenu : SingletonBehaviour<PauseMenu>
{
    [SerializeField] private CanvasGroup _canvasGroup = null;
    [SerializeField] private TMP_Text _pauseMenuHeading = null;
    [SerializeField] private Localize _pauseMenuHeadingLoc = null;
    [SerializeField] private SceneReference _titleScene = null;
    [SerializeField] private SceneReference _mainScene = null;
    [SerializeField] private Button _mainMenuButton = null;

    [Space]
    [SerializeField] private ArrowSelectorBase _languageSelector = null;
    /// <summary>
    /// Option order of the language selector; an index from the selector maps straight into this
    /// list.
    /// </summary>
    List<ELanguage> _availableLanguages = new List<ELanguage>();

    [Space]
    [SerializeField] private AudioMixer _mainMixer = null;
    [SerializeField] private MenuSlider _musicSlider = null;
    [SerializeField] private MenuSlider _sfxSlider = null;

    [Space]
    [SerializeField] private ArrowSelectorBase _resolutionPicker = null;
    [SerializeField] private ArrowSelectorBase _refreshRatePicker = null;
    [SerializeField] private ArrowSelectorBase _fullscreenModePicker = null;

    [Space]
    [SerializeField] private GraphicRaycaster _raycaster;
    /// <summary>
    /// Every mode from Screen.resolutions, kept for the reset-to-native search.
    /// </summary>
    Resolution[] _allPossibleResolutions = null;
    /// <summary>
    /// Resolutions for the refresh rate currently shown; its order matches the resolution picker's
    /// options, so picker indices index it directly.
    /// </summary>
    List<Resolution> _filteredResolutions = null;
    /// <summary>
    /// Keys of the refresh-rate dictionary, in the order the refresh-rate picker shows them.
    /// </summary>
    List<double> _allRefreshRates = null;
    List<FullScreenMode> _allFullScreenModes = null;
    /// <summary>
    /// Groups resolutions by refresh rate in hertz, e.g. 1920x1080@60 and 1280x720@60 share the 60
    /// list while 1920x1080@144 sits under 144.
    /// </summary>
    Dictionary<double, List<Resolution>> _possibleResolutionsByHZ = null;

    public string steamStoreURL; // URL for the Steam store page
    public string discordURL; // URL for the Discord server page
    bool _isVisible = false;
    public bool IsVisible => _isVisible;
    /// <summary>
    /// Set when the return-to-title routine starts; nothing in this class resets it.
    /// </summary>
    public bool IsQuitting { get; private set; } = false;

    /// <summary>
    /// Runs as a coroutine so it can poll each frame for save data and for first-launch language
    /// detection before binding controls that read the save.
    /// </summary>
    IEnumerator Start()
    {
        // Disable back to title button if in title scene
        if (SceneManager.GetActiveScene().name == _titleScene.SceneName)
        {
            _pauseMenuHeadingLoc.SetTerm("Sheet1/TitleMenu_Settings");
            _mainMenuButton.gameObject.SetActive(false);
        }
        // Display lists are built before the save wait because they only read Screen.resolutions.
        InitialiseDisplayOptions();

        // Hides the panel and resets time scale to 1 before any save data is available.
        SetPauseMenuVisible(false);

        // Wait for save data to get initialised
        while (!GameSaveDataController.IsInitialised)
        {
            yield return null;
        }
        MainGameData mainSave = GameSaveDataController.GetMainData();

        // AUDIO
        _musicSlider.ThisSlider.onValueChanged.AddListener(MusicSliderChanged);
        _sfxSlider.ThisSlider.onValueChanged.AddListener(SFXSliderChanged);

        // Set based on save value
        _musicSlider.Setup(false, mainSave.MusicVolume, new FloatRange(0, 1));
        _sfxSlider.Setup(false, mainSave.SFXVolume, new FloatRange(0, 1));

        // Set audio mixers
        MusicSliderChanged(mainSave.MusicVolume);
        SFXSliderChanged(mainSave.SFXVolume);

        // Get Languages as a list
        _availableLanguages = ((ELanguage[])Enum.GetValues(typeof(ELanguage))).ToList();

        // Removed before the selector options are built, so it is offered only when it is the
        // saved language and gets re-added below.
        _availableLanguages.Remove(ELanguage.CONTROL); // LANGUAGE FOR SHOWING CONTROLS ONLY
        // Subscribed before SetCurrentIndex below; if that fires the event for the saved language,
        // OnLanguageChanged sees no change and does nothing.
        _languageSelector.OnOptionSelected.AddListener(OnLanguageChanged);

        // Wait for first launch to complete (Auto Detect Language)
        while (!mainSave.HasAutoDetectedLanguageOnce)
        {
            yield return null;
        }

        // Add current language in case players havent unlocked it
        if (!_availableLanguages.Contains(mainSave.Language))
        {
            // Appended at the end, so a missing saved language becomes the last option.
            _availableLanguages.Add(mainSave.Language);
        }

        // Find Index of selected Language
        int selectedIndex = _availableLanguages.IndexOf(mainSave.Language);

        // Find Display name of each of the language
        List<string> DisplayNames = _availableLanguages.Select(x => LocalisationManager.GetLanguageName(x)).ToList();

        _languageSelector.SetOptions(DisplayNames);
        _languageSelector.SetCurrentIndex(selectedIndex);
    }

    #region Public Functions

    /// <summary>
    /// Shows or hides the panel by toggling the canvas group, the raycaster when assigned, and time
    /// scale; hiding restores time scale to 1 in both single and multiplayer.
    /// </summary>
    public void SetPauseMenuVisible(bool isVisible)
    {
        _isVisible = isVisible;

        if (_raycaster != null)
        {
            _raycaster.enabled = isVisible;
        }

        if (isVisible)
        {
            _canvasGroup.alpha = 1;
            _canvasGroup.interactable = true;
            _canvasGroup.blocksRaycasts = true;
            if (RoundManager.IsMultiplayer)
            {
                Time.timeScale = 1; // no pausing in multiplayer
            }
            else
            {
                Time.timeScale = 0.2f; // Pausing but prevent zero time scale so ui works
            }
            // Rebuilt on every open so the pickers reflect the current screen, including changes
            // made outside this menu.
            RefreshDisplaySettingsUI();
            CursorController.UpdateCursorVisibilityBasedOnState();
        }
        else
        {
            _canvasGroup.alpha = 0;
            _canvasGroup.interactable = false;
            _canvasGroup.blocksRaycasts = false;
            Time.timeScale = 1;
            CursorController.UpdateCursorVisibilityBasedOnState();
        }
    }

    public void BackButton()
    {
        SetPauseMenuVisible(false);
        // Slider changes only touch the in-memory save data, so closing through this button is
        // what persists them.
        GameSaveDataController.Instance.PerformSave(null);
    }

    public void WishlistButton()
    {
        // Open the Steam store page URL
        if (!string.IsNullOrEmpty(steamStoreURL))
        {
            Application.OpenURL(steamStoreURL);
        }
        else
        {
            Debug.LogWarning("Steam Store URL is not set.");
        }
    }

    public void DiscordButton()
    {
        // Open the Discord server page URL
        if (!string.IsNullOrEmpty(discordURL))
        {
            Application.OpenURL(discordURL);
        }
        else
        {
            Debug.LogWarning("Discord URL is not set.");
        }
    }

    public void MainMenu()
    {
        StartCoroutine(MainMenuRoutine());
    }

    private IEnumerator MainMenuRoutine()
    {
        IsQuitting = true;

        // Offline case: each task is polled once per frame until it completes, and its result is
        // not checked before continuing.
        if (NetworkManager.Singleton == null)
        {
            // Network manager doesn't exist, setup offline
            NetworkGameState.SetNetworkMode(NetworkMode.Offline);
            Task<bool> setupTask = NetworkGameState.SessionManager.Initialize();
            while (!setupTask.IsCompleted)
            {
                yield return null;
            }
            var startTask = NetworkGameState.SessionManager.StartOfflineSession();
            while (!startTask.IsCompleted)
            {
                yield return null;
            }
        }

        // Determine whether we're a client or host, and set the appropriate leave request task
        if (NetworkGameState.SessionManager?.IsInSession ?? false == true)
        {
            // A host closes the session for everyone; a client only leaves it.
            var leaveTask = NetworkGameState.SessionManager.CurrentSession.IsHost 
                ? NetworkGameState.SessionManager.CloseSession()
                : NetworkGameState.SessionManager.LeaveSession();

            while (!leaveTask.IsCompleted)
            {
                yield return null;
            }
        }

        NetworkManager.Singleton.Shutdown();
        // Waits for shutdown to finish before destroying the manager's object.
        while (NetworkManager.Singleton.ShutdownInProgress)
        {
            yield return null;
        }

        Destroy(NetworkManager.Singleton.gameObject);

        // Destroy takes effect at the end of the frame, so one frame passes before the title scene
        // loads.
        yield return null;
        SceneManager.LoadScene(_titleScene.SceneName); // Unload our current main scene back to title
    }

    public void Quit()
    {
        Application.Quit();
    }

    public void OnApplyDisplaySettingsPressed()
    {
        // Picker indices are positions in the lists built by the last refresh, so those lists must
        // match the options currently shown.
        Resolution changedResolution = _filteredResolutions[_resolutionPicker.CurrentIndex];
        FullScreenMode fullScreenMode = _allFullScreenModes[_fullscreenModePicker.CurrentIndex];

        var currentRes = Screen.currentResolution;

        // Only calls SetResolution when size, refresh rate or mode differs; size is compared with
        // the window size, refresh rate with the display's current mode.
        if (changedResolution.width != Screen.width || changedResolution.height != Screen.height ||
            changedResolution.refreshRateRatio.value != currentRes.refreshRateRatio.value ||
            fullScreenMode != Screen.fullScreenMode)
            Screen.SetResolution(changedResolution.width, changedResolution.height, fullScreenMode, changedResolution.refreshRateRatio);
    }

    // pressing the button in the display settings panel
    // finds the native resolution among the available ones and properly sets it up
    public void OnResetToDefaultsPressed()
    {
        // Native means the display's system size; e.g. with 2560x1440 at 60 and 144 Hz available,
        // the Aggregate keeps the 144 Hz entry, and on a tie it keeps the earlier one.
        var nativeResOptions = _allPossibleResolutions.Where(r => r.width == Display.main.systemWidth && r.height == Display.main.systemHeight).ToList();
        if (nativeResOptions.Count > 0)
        {
            var bestResolution = nativeResOptions.Aggregate((currentHighest, x) => x.refreshRateRatio.value > currentHighest.refreshRateRatio.value ? x : currentHighest);
            // Reset always uses exclusive fullscreen.
            Screen.SetResolution(bestResolution.width, bestResolution.height, FullScreenMode.ExclusiveFullScreen, bestResolution.refreshRateRatio);

            // Rebuilds the lists from Screen.resolutions and the pickers from the screen, so Apply
            // reads the reset values.
            InitialiseDisplayOptions();
            RefreshDisplaySettingsUI();
            OnApplyDisplaySettingsPressed();
        }
        else
        {
            Debug.LogError("[RESOLUTIONSETTINGSMENU] - Unable To Find native resolution amoung those available");
        }
    }

    /// <summary>
    /// Rebuilds the refresh-rate grouping from Screen.resolutions; a size listed at two rates lands
    /// in both lists.
    /// </summary>
    private void InitialiseDisplayOptions()
    {
        _possibleResolutionsByHZ = new Dictionary<double, List<Resolution>>();

        _allPossibleResolutions = Screen.resolutions;
        foreach (Resolution possibleResolution in _allPossibleResolutions)
        {
            if (!_possibleResolutionsByHZ.TryGetValue(possibleResolution.refreshRateRatio.value, out List<Resolution> resolutions))
            {
                resolutions = new List<Resolution>();
                _possibleResolutionsByHZ.Add(possibleResolution.refreshRateRatio.value, resolutions);
            }

            resolutions.Add(possibleResolution);
        }

        // Order follows the dictionary's key enumeration.
        _allRefreshRates = _possibleResolutionsByHZ.Keys.ToList();
        // Every FullScreenMode value in enum order; their names also form the localisation keys
        // used for the mode labels.
        _allFullScreenModes = ((FullScreenMode[])Enum.GetValues(typeof(FullScreenMode))).ToList();
    }

    public void RefreshDisplaySettingsUI()
    {
        var currentRes = Screen.currentResolution; // 1920x1080x60hz

        //RES HZ
        var startingRefreshRate = _allRefreshRates.IndexOf(currentRes.refreshRateRatio.value);
        // The 00 format rounds to whole hertz, so 59.94 shows as "60hz" and 144 as "144hz".
        var refreshRateOptions = _allRefreshRates.Select(r => String.Format("{0:00}hz", r)).ToList();

        _refreshRatePicker.SetOptions(refreshRateOptions);
        _refreshRatePicker.SetCurrentIndex(startingRefreshRate);

        // RESOLUTION
        _filteredResolutions = _possibleResolutionsByHZ[currentRes.refreshRateRatio.value];

        // Only resolutions at the current refresh rate are offered. The match is against the
        // window size, and FindIndex gives -1 when no entry at this rate has that size.
        var currentResolution = new Vector2(Screen.width, Screen.height);
        var startingResolutionIndex = _filteredResolutions.FindIndex(r => r.width == currentResolution.x && r.height == currentResolution.y);
        var resolutionOptions = _filteredResolutions.Select(r => String.Format("{0} x {1}", r.width, r.height)).ToList();

        _resolutionPicker.SetOptions(resolutionOptions);
        _resolutionPicker.SetCurrentIndex(startingResolutionIndex);

        // SCREEN MODE 
        var currentScreenMode = Screen.fullScreenMode;
        var fullScreenIndex = _allFullScreenModes.IndexOf(currentScreenMode);
        // Keys are built from enum names, e.g. PauseMenu_FullscreenMode_Windowed.
        var fullscreenModeOptions = _allFullScreenModes.Select(r => LocalisationManager.LocaliseKey(String.Format("PauseMenu_FullscreenMode_{0}", r))).ToList();
        _fullscreenModePicker.SetOptions(fullscreenModeOptions);
        _fullscreenModePicker.SetCurrentIndex(fullScreenIndex);
    }

    /// <summary>
    /// Called with a refresh-rate picker index; swaps the resolution options to that rate and
    /// preselects the current window size if it exists there.
    /// </summary>
    public void OnRefreshRateSet(int indexSelected)
    {
        _filteredResolutions = _possibleResolutionsByHZ[_allRefreshRates[indexSelected]];

        var currentResolution = new Vector2(Screen.width, Screen.height);
        var startingResolutionIndex = _filteredResolutions.FindIndex(r => r.width == currentResolution.x && r.height == currentResolution.y);
        var resolutionOptions = _filteredResolutions.Select(r => String.Format("{0} x {1}", r.width, r.height)).ToList();

        _resolutionPicker.SetOptions(resolutionOptions);
        _resolutionPicker.SetCurrentIndex(startingResolutionIndex);
    }

    #endregion

    /// <summary>
    /// Maps the selector index through _availableLanguages; applies and saves only when the
    /// language actually changes.
    /// </summary>
    void OnLanguageChanged(int newIndex)
    {
        MainGameData gameData = GameSaveDataController.GetMainData();
        ELanguage newLanguage = _availableLanguages[newIndex];

        if (gameData.Language != newLanguage)
        {
            gameData.Language = newLanguage;
            LocalisationManager.Instance.SetLanguage(newLanguage);
            GameSaveDataController.Instance.PerformSave(null);
        }
    }

    #region Audio
    // Audio
    public void MusicSliderChanged(float newValue)
    {
        // Save the data
        MainGameData gameData = GameSaveDataController.GetMainData();
        // Stored in memory only, and persisted by BackButton or a language change; the mixer
        // parameter gets MiscUtils.DBVolume of the 0 to 1 slider value.
        gameData.MusicVolume = newValue;

        // Set Audio Mixers
        _mainMixer.SetFloat("MusicVolume_Settings", MiscUtils.DBVolume(gameData.MusicVolume));
    }

    public void SFXSliderChanged(float newValue)
    {
        // Save the data
        MainGameData gameData = GameSaveDataController.GetMainData();
        // Same path as music, on the SFX mixer parameter.
        gameData.SFXVolume = newValue;


        // Set Audio Mixers
        _mainMixer.SetFloat("SFXVolume_Settings", MiscUtils.DBVolume(gameData.SFXVolume));
    }
    #endregion
}
