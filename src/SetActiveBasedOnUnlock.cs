/*
 * Waits until the save controller exists and has initialised, then shows or hides this object
 * once, based on whether _requiredUnlock is unlocked and in the current match type; setting
 * _setActiveIfUnlocked to false inverts the result.
 */
using Framework;
using System.Collections;
using UnityEngine;

public class SetActiveBasedOnUnlock : MonoBehaviour
{
    [SerializeField] private UnlockData _requiredUnlock;
    [SerializeField] private bool _setActiveIfUnlocked = true;

    // Start is called before the first frame update
    IEnumerator Start()
    {
        // This is polled once per frame, and Start runs only on an active object, so an object
        // that begins inactive is never evaluated.
        while(!GameSaveDataController.HasInstance || !GameSaveDataController.IsInitialised)
        {
            yield return null;
        }

        if(MatchSettings.IsUnlockedAndIsInMatch(_requiredUnlock, RoundManager.IsMultiplayer))
        {
            if(_setActiveIfUnlocked)
            {
                this.gameObject.SetActive(true);
            }
            else
            {
                this.gameObject.SetActive(false);
            }
        }
        else
        {
            if(_setActiveIfUnlocked)
            {
                this.gameObject.SetActive(false);

            }
            else
            {
                this.gameObject.SetActive(true);
            }
        }

    }
}
