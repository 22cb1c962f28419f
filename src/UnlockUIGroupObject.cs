/*
 * Fills one menu group by creating an entry under this object for each unlock in the group, in
 * list order. Each entry registers itself with the menu screen.
 */
using UnityEngine;
using MoreMountains.Feedbacks;

public class UnlockUIGroupObject : MonoBehaviour
{
    [SerializeField] UnlockUIObject _unlockUIObjectPrefab;

    public void SetUp(UnlockDataGroup unlockDataGroup)
    {
        for (int i = 0; i < unlockDataGroup.unlockDatas.Count; i++)
        {
            var unlockUIInstance = Instantiate(_unlockUIObjectPrefab, transform);
            unlockUIInstance.SetUp(unlockDataGroup.unlockDatas[i]);
        }
    }
}
