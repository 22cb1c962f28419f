/*
 * Asset holding, for each round entry, the list of pill data entries to use.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

[Serializable]
public class PillsPerRound
{
    public List<PillData> pillDatas = new List<PillData>();
}

public class PillBucket : ScriptableObject
{
    public List<PillsPerRound> pillsPerRound = new List<PillsPerRound>();
}
