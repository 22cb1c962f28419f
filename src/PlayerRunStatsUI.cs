/*
 * Shows the end-of-run stats panel. Start spawns one row per run stat, each with a reveal feedback
 * whose scale duration follows the row's text width. It then plays the reveals one after another,
 * each with a burst of sounds, and finally adds an accept button for the host or offline player.
 * Update hides the panel while the pause menu is open and restores it when the menu closes.
 */
using MoreMountains.Feedbacks;
using SoundManager;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.UI;

public class PlayerRunStatsUI : MonoBehaviour
{
    [SerializeField] private Transform _playerRunStatUIPrefab = null;
    [SerializeField] private Transform _playerRunStatsParent = null;

    [SerializeField] private Button _acceptButton = null;

    /// <summary>
    /// One reveal feedback per spawned row, in spawn order, played in sequence by Start.
    /// </summary>
    private List<MMF_Player> _statFeedbacks = new List<MMF_Player>();

    private CanvasGroup _canvasGroup = null;
    /// <summary>
    /// Starts true since the panel begins shown; Update flips it only on pause-menu transitions, so
    /// the canvas group is written once per change.
    /// </summary>
    private bool _isVisible = true;

    [SerializeField] private EffectSoundBank _redactedSound = null;

    private IEnumerator Start()
    {
        _canvasGroup = GetComponent<CanvasGroup>();

        // Pills Taken
        SpawnPlayerRunStatUI(LocalisationManager.LocaliseKey("Stats_CurrentPillsTaken") + ": ", PlayerRunStats.PillsTaken);

        // Tolerance Lost 
        SpawnPlayerRunStatUI(LocalisationManager.LocaliseKey("Stats_ResistanceLost") + ": ", PlayerRunStats.ToleranceLost);

        // Rounds Survived
        SpawnPlayerRunStatUI(LocalisationManager.LocaliseKey("Stats_RoundsSurvived") + ": ", PlayerRunStats.RoundsSurvived);

        // Quest Completed
        if (MatchSettings.IsUnlockedAndIsInMatch(UnlockData.PillTracker, RoundManager.IsMultiplayer))
        {
            // This row appears only when the pill tracker is unlocked and in the match, so there
            // are four or five rows.
            SpawnPlayerRunStatUI(LocalisationManager.LocaliseKey("Stats_QuestsCompleted") + ": ", PlayerRunStats.PillQuestsCompleted);
        }

        // Side Effects 
        SpawnPlayerRunStatUI(LocalisationManager.LocaliseKey("Stats_SideEffects") + ": ", PlayerRunStats.SideEffects);

        yield return new WaitForSeconds(1);

        // Trigger the stat sounds
        foreach (var item in _statFeedbacks)
        {
            // Yielding the nested coroutine waits for each reveal to finish before the next
            // starts.
            yield return PlayStatFeedback(item);
        }

        yield return new WaitForSeconds(0.5f);

        // No NetworkManager means offline play; clients never get the accept button.
        if (NetworkManager.Singleton == null || NetworkManager.Singleton.IsHost)
        {
            Instantiate(_acceptButton, _playerRunStatsParent);
        }
    }

    void Update()
    {
        // Hide if we're paused
        if (PauseMenu.HasInstance && PauseMenu.Instance.IsVisible)
        {
            if (_isVisible)
            {
                _canvasGroup.alpha = 0;
                _canvasGroup.interactable = false;
                _canvasGroup.blocksRaycasts = false;
                _isVisible = false;
            }
        }
        else
        {
            // Restores only after this script hid the panel, and only while a PauseMenu exists.
            if (PauseMenu.HasInstance == true && PauseMenu.Instance.IsVisible == false && _isVisible == false)
            {
                _canvasGroup.alpha = 1;
                _canvasGroup.interactable = true;
                _canvasGroup.blocksRaycasts = true;
                _isVisible = true;
            }
        }
    }

    private void SpawnPlayerRunStatUI(string playerStatDesc, int playerStat)
    {
        // Spawn and set the data
        var playerRunStatUIItem = Instantiate(_playerRunStatUIPrefab, _playerRunStatsParent);
        var playerRunStatUI = playerRunStatUIItem.GetComponentInChildren<TMP_Text>();
        playerRunStatUI.text = playerStatDesc + playerStat.ToString();

        // Resize parent dynamically
        var preferredWidth = playerRunStatUI.preferredWidth;
        // Row width follows the text's preferred width so the layout sizes each row to its text.
        var layout = playerRunStatUIItem.GetComponent<LayoutElement>();
        layout.preferredWidth = preferredWidth;

        // Get feedback and change the duration based on text size
        MMF_Player revealRedactedFeedback = playerRunStatUIItem.GetComponentInChildren<MMF_Player>();        
        // Duration is the text width clamped to 0.125 to 0.5 seconds, e.g. width 80 gives 0.5 and
        // width 0.1 gives 0.125.
        float revealRedactedAnimDuration = Mathf.Clamp((preferredWidth / 1), 0.125f, 0.5f);
        revealRedactedFeedback.GetFeedbackOfType<MMF_Scale>().AnimateScaleDuration = revealRedactedAnimDuration;
        _statFeedbacks.Add(revealRedactedFeedback);
    }

    IEnumerator PlayStatFeedback(MMF_Player revealRedactedFeedback)
    {
        float revealRedactedAnimDuration = revealRedactedFeedback.GetFeedbackOfType<MMF_Scale>().AnimateScaleDuration;

        // Play the feedback
        revealRedactedFeedback.PlayFeedbacks();
        // Sounds start half a second after the feedback and run in parallel, while the caller
        // waits the duration plus 0.5 more, e.g. 1.5 seconds in total for a 0.5 duration.
        yield return new WaitForSeconds(0.5f);
        // Play some rapid sounds
        StartCoroutine(RedactedTextSound(revealRedactedAnimDuration));

        yield return new WaitForSeconds(revealRedactedAnimDuration + 0.5f);
    }

    IEnumerator RedactedTextSound(float duration)
    {
        // One sound every 0.1 seconds across the duration, e.g. 0.5 gives 5 sounds and 0.125
        // rounds to 1.
        int soundRate = Mathf.RoundToInt(duration / 0.1f);

        for (int i = 0; i < soundRate; i++)
        {
            _redactedSound.Play();
            yield return new WaitForSeconds(0.1f);
        }
    }
}
