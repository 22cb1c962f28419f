/*
 * Runs the in-world menu's reveal sequence as a coroutine. It builds one group widget per unlock
 * group, and their entries register back through AssignUnlockUIObject. It shows the welcome text
 * for two seconds, then the main UI, then runs each registered entry's unlock routine in turn
 * before opening the start computer and enabling the accept button. ShowUnlockObject drives the
 * display cylinder during those routines, and TransitionScene closes the eyelids into the next
 * scene.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;
using I2.Loc;
using MoreMountains.Feedbacks;
using Framework;
using SoundManager;

public class InWorldMenuScreen : SingletonBehaviour<InWorldMenuScreen>
{
    [SerializeField] CanvasGroup _welcomeTextCanvasGroup;
    [SerializeField] CanvasGroup _mainUICanvasGroup;

    [SerializeField] MMF_Player _revealUIFeedback;

    [Space, SerializeField] SceneReference _nextScene;

    [SerializeField] List<UnlockDataGroup> _progressUnlockDatas;
    [SerializeField] Transform _unlockObjectParent;
    [SerializeField] UnlockUIGroupObject _unlockUIGroupPrefab;

    [Space, SerializeField] AcceptButton _acceptButton;
    [SerializeField] Animator _startComputer;
    [SerializeField] Transform _unlockObjectSpawnTransform;

    [Header("Sounds"), SerializeField] EffectSoundBank _textAppearSound;
    [SerializeField] EffectSoundBank _buttonMechanismOpenSound;
    [SerializeField] EffectSoundBank _cylinderOpenSound;
    [SerializeField] EffectSoundBank _cylinderCloseSound;

    /// <summary>
    /// Filled in creation order by the entries' SetUp calls, and walked by Start to run unlock
    /// routines.
    /// </summary>
    List<UnlockUIObject> _unlockUIObjects = new List<UnlockUIObject>();

    IEnumerator Start()
    {
        // Set up all unlock ui objects
        for (int i = 0; i < _progressUnlockDatas.Count; i++)
        {
            // This setup must happen before the unlock loop, because that loop walks the list
            // these instances fill.
            UnlockUIGroupObject unlockGroupInstance = Instantiate(_unlockUIGroupPrefab, _unlockObjectParent);
            unlockGroupInstance.SetUp(_progressUnlockDatas[i]);
        }

        // Show welcome text
        _welcomeTextCanvasGroup.alpha = 1f;
        // Timeline: welcome text 2 s, gap 0.5 s, UI shown, 0.75 s pause, unlock routines, 0.5 s,
        // then the button.
        yield return new WaitForSeconds(2f);
        _welcomeTextCanvasGroup.alpha = 0f;
        yield return new WaitForSeconds(0.5f);

        // Show UI 
        _mainUICanvasGroup.alpha = 1f;

        _textAppearSound.Play();

        yield return new WaitForSeconds(0.75f);

        // Go through and try to unlock an unlock object inside the world if they qualify
        for (int i = 0; i < _unlockUIObjects.Count; i++)
        {
            // Waits for each routine in turn, so unlock displays never overlap. Entries that don't
            // unlock return at once.
            yield return _unlockUIObjects[i].UnlockRoutine(_unlockObjectSpawnTransform);
        }
        

        yield return new WaitForSeconds(.5f);

        // Display accept button
        _startComputer.SetBool("Activate", true);
        _buttonMechanismOpenSound.Play();

        // The accept button only becomes usable after every unlock routine has finished.
        _acceptButton.enabled = true;
        _acceptButton.GetComponent<UIPopUp>().enabled = true;
    }

    public void ShowUnlockObject(bool showItem)
    {
        // The ItemDisplay flag opens the cylinder when true and closes it when false, each with
        // its own sound.
        _startComputer.SetBool("ItemDisplay", showItem);

        if (showItem)
        {
            _cylinderOpenSound.Play();
        }
        else
        {
            _cylinderCloseSound.Play();
        }
    }

    // Add this to accept button
    public void TransitionScene()
    {
        // Switches off the button's pop-up before the eyelids close and the next scene loads.
        _acceptButton.GetComponent<UIPopUp>().enabled = false;

        StartCoroutine(PostProcessingManager.Instance.CloseEyelidsFeedback(true, _nextScene));
    }

    public void AssignUnlockUIObject(UnlockUIObject newUnlockUIObject)
    {
        _unlockUIObjects.Add(newUnlockUIObject);
    }
}
