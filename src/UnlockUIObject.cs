/*
 * A single unlock entry in the menu list. SetUp registers it with InWorldMenuScreen, shows the
 * localised description, sizes the layout around it, and sets the toggle, tick and redaction.
 * SetUp runs again whenever the language changes. During the menu sequence, UnlockRoutine tries to
 * unlock the entry; on success it plays the reveal with ticking sounds and presents the unlock
 * object in the world. The toggle button flips whether the unlock is active.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using I2.Loc;
using MoreMountains.Feedbacks;
using SoundManager;
using UnityEngine.UI;
using UnityEngine.EventSystems;


public class UnlockUIObject : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    [SerializeField] TMP_Text _descriptionText;
    [SerializeField] Image _redactedImage;
    [SerializeField] MMF_Player _revealRedactedFeedback;
    UnlockData _unlockData;

    [SerializeField] SoundManager.EffectSoundBank _redactedSound;

    [SerializeField] Button _unlockActiveButton;
    [SerializeField] Image _tickIcon;

    #region Localise
    private void Awake()
    {
        // Paired with the removal in OnDestroy, so a destroyed entry stops receiving language
        // changes.
        LocalizationManager.OnLocalizeEvent += OnLocalise; // Register Localization delegate
    }

    private void OnDestroy()
    {
        LocalizationManager.OnLocalizeEvent -= OnLocalise; // Unregister Localization delegate
    }

    private void OnLocalise()
    {
        SetUp(_unlockData);
    }
    #endregion

    public void SetUp(UnlockData unlockData)
    {
        InWorldMenuScreen.Instance.AssignUnlockUIObject(this);

        _unlockData = unlockData;

        _descriptionText.text = _unlockData.descriptionKey.Localise();
        // Width starts at the text's preferred width; 55 is added for the toggle, so a width of
        // 200 becomes 255.
        float layoutSize = _descriptionText.preferredWidth;

        // Entries unlocked from the start get no toggle, and their tick is left as the prefab set
        // it.
        if(!unlockData.unlockedAtStart)
        {
            _unlockActiveButton.gameObject.SetActive(true);
            layoutSize += 55f;

            if(MatchSettings.IsUnlockedAndIsInMatch(unlockData))
            {
                _tickIcon.enabled = true;
            }
            else
            {
                _tickIcon.enabled = false;
            }
        }

        LayoutElement layoutElement = GetComponent<LayoutElement>();

        if(layoutElement != null)
        {
            layoutElement.preferredWidth = layoutSize;
        }

        // The redaction is only ever removed here; an entry not yet unlocked keeps the prefab's
        // state.
        if(_unlockData.HasAlreadyUnlocked())
        {
            _redactedImage.enabled = false;
        }
    }

    public IEnumerator UnlockRoutine(Transform unlockSpawnTransform)
    {
        // The && short-circuits, so no unlock is attempted for an entry already unlocked. When
        // success is false, the routine ends at once.
        bool success = !_unlockData.HasAlreadyUnlocked () && _unlockData.SetIfCanBeUnlockedAndUnlock();

        if (success)
        {
            _tickIcon.enabled = true;

            // Dividing by 1 leaves the width as it is, so any text wider than 0.5 gives the 0.5 s
            // maximum; a width of 200 gives 0.5.
            float animateTextDuration = Mathf.Clamp(_descriptionText.preferredWidth / 1f, 0.125f, .5f);
            MMF_Scale scaleFeedback = _revealRedactedFeedback.GetFeedbackOfType<MMF_Scale>();
            scaleFeedback.AnimateScaleDuration = animateTextDuration;

            _revealRedactedFeedback.PlayFeedbacks();

            // Started rather than awaited, so the sounds play alongside the wait and the unlock
            // object below.
            StartCoroutine(RedactedTextSound(animateTextDuration));

            yield return new WaitForSeconds(0.25f);

            UnlockObject unlockInstance = Instantiate(_unlockData.unlockObjectPrefab, unlockSpawnTransform);
            unlockInstance.transform.localPosition = Vector3.zero;

            // Blocks for the object's full cylinder display before it is removed.
            yield return unlockInstance.UnlockRoutine();

            Destroy(unlockInstance.gameObject);

            yield return new WaitForSeconds(0.5f);
        }
    }

    IEnumerator RedactedTextSound(float duration)
    {
        // One sound per 0.1 s of animation: 0.5 s gives 5 sounds, and 0.125 s rounds 1.25 down to
        // 1.
        int soundRate = Mathf.RoundToInt(duration / 0.1f);

        for (int i = 0; i < soundRate; i++)
        {
            _redactedSound.Play();

            yield return new WaitForSeconds(0.1f);
        }
    }

    public void ToggleUnlockActive()
    {
        // Without the multiplayer flag this toggles the single-player list; the tick then reads
        // the resulting state back.
        MatchSettings.ToggleUnlockActive(_unlockData);

        if (MatchSettings.IsUnlockedAndIsInMatch(_unlockData))
        {
            _tickIcon.enabled = true;
        }
        else
        {
            _tickIcon.enabled = false;
        }

        // Clears the UI selection, so the button is no longer the selected object after the click.
        EventSystem.current.SetSelectedGameObject(null);
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        // Tints the tick with the button's highlight colour while the pointer is over the entry;
        // exit restores white.
        _tickIcon.color = _unlockActiveButton.colors.highlightedColor;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        _tickIcon.color = UnityEngine.Color.white;
    }
}
