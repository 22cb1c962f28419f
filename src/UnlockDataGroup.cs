/*
 * Asset holding an ordered list of unlock data shown together as one menu group.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;
using I2.Loc;


public class UnlockDataGroup : ScriptableObject
{
    public List<UnlockData> unlockDatas = new List<UnlockData>();
}
