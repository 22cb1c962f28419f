/*
 * Editor-only debug hotkeys, read each frame. K damages every unit not owned by the local
 * participant and L damages every local one, by 1, or by 1000 with left Shift held. Left Ctrl
 * combinations clear the save, open or close the eyelid effect, add a won game and save, load a
 * test scene through the eyelid transition, or reshuffle the test unit's characters. 1 and 2 set
 * normal or one-tenth time scale.
 */
using UnityEngine;
using I2.Loc;
using Framework;
using SoundManager;

public class DebugControls : MonoBehaviour
{
    [SerializeField] SceneReference _testScene;

    [SerializeField] Unit _testUnit; 

    private void Update()
    {
        // Application.isEditor is false in player builds, so none of these keys do anything there.
        if (Application.isEditor)
        {
            if(Input.GetKeyDown(KeyCode.K))
            {
                // Every unit is checked on each press. Ownership is judged by the unit's round
                // participant, so each unit needs one.
                foreach(Unit unit in UnitManager.Instance.AllUnits)
                {
                    if (!unit.AssociatedRoundParticipant.IsLocalParticipant)
                    {
                        if(Input.GetKey(KeyCode.LeftShift))
                        {
                            unit.UpdateHealth(-1000, true);
                        }
                        else
                        {
                            unit.UpdateHealth(-1, true);
                        }
                        
                    }
                }

            }

            if(Input.GetKeyDown(KeyCode.L))
            {
                foreach(Unit unit in UnitManager.Instance.AllUnits)
                {
                    if (unit.AssociatedRoundParticipant.IsLocalParticipant)
                    {
	                    if(Input.GetKey(KeyCode.LeftShift))
	                    {
	                        unit.UpdateHealth(-1000, true);
	                    }
	                    else
	                    {
	                        unit.UpdateHealth(-1, true);
	                    }
                            
                    }
                }

            }

            // These combinations need left Ctrl held down when the second key is pressed.
            if (Input.GetKey(KeyCode.LeftControl) && Input.GetKeyDown(KeyCode.J))
            {
                GameSaveDataController.Instance.ClearSaveData();
            }

            if (Input.GetKey(KeyCode.LeftControl) && Input.GetKeyDown(KeyCode.Keypad8))
            {
                PostProcessingManager.Instance.OpenEyelids();
            }

            if (Input.GetKey(KeyCode.LeftControl) && Input.GetKeyDown(KeyCode.Keypad9))
            {
                // The false argument and missing scene differ from the Ctrl+N path, which passes
                // true with the test scene.
                StartCoroutine(PostProcessingManager.Instance.CloseEyelidsFeedback(false));
            }

            if (Input.GetKey(KeyCode.LeftControl) && Input.GetKeyDown(KeyCode.H))
            {
                // Changes the save in memory first, then writes it, so the extra win persists.
                GameSaveDataController.GetMainData().TotalGamesWon += 1;
                GameSaveDataController.Instance.PerformSave();
            }

            if(Input.GetKeyDown(KeyCode.Alpha1))
            {
                Time.timeScale = 1f;
            }

            if(Input.GetKeyDown(KeyCode.Alpha2))
            {
                // Slows the whole game to a tenth of normal speed until 1 restores it.
                Time.timeScale = 0.1f;
            }

            if (Input.GetKey(KeyCode.LeftControl) && Input.GetKeyDown(KeyCode.N))
            {
                // Without an assigned test scene, Ctrl+N does nothing.
                if (_testScene != null)
                {
                    StartCoroutine(PostProcessingManager.Instance.CloseEyelidsFeedback(true, _testScene));
                }
            }

            if (Input.GetKey(KeyCode.LeftControl) && Input.GetKeyDown(KeyCode.M))
            {
                // Needs _testUnit assigned and carrying a CharacterMorphs component.
                _testUnit.GetComponent<CharacterMorphs>().RandomlyChangeCharacters();
            }
        }
    }
}
