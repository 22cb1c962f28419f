/*
 * Asset methods that forward to the save controller and do nothing when no controller is found;
 * the load passes considerVersioning as false.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Side Effects/SaveDebug")]
public class SaveDebug : ScriptableObject
{
    public void ClearCurrentSave()
    {
        GameSaveDataController.GetInstanceSafely()?.ClearSaveData();
    }

    public void PerformCurrentSave()
    {
        GameSaveDataController.GetInstanceSafely()?.PerformSave();
    }

    public void PerformCurrentLoad()
    {
        GameSaveDataController.GetInstanceSafely()?.PerformLoad(null, false);
    }
}
