/*
 * Runs the pill dispenser and tracks the pills in play for a networked round. On the host,
 * SetUpDispenserAsHost fills a to-dispense list from the chosen bucket's entry for the round and
 * shows the first pill on every client's screens. Dispensing then runs on an automatic loop or
 * waits for DispensePillsAsHost; each dispense spawns pills into the networked _pillsInGame list,
 * drops one entry and shows the next, and an empty list starts the next turn. Pill removal goes
 * through a server RPC that despawns the pill and moves the round on, while every instance
 * rebuilds CurrentPills whenever the networked list changes.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Framework;
using SoundManager;
using Unity.Collections;
using Unity.Netcode;
using UnityEngine;

public class PillManager : NetworkSingletonBehaviour<PillManager>
{
    /// <summary>
    /// Set by both the screen routine and the dispense routine; DispensePillsAsHost will not start
    /// a dispense while it is true.
    /// </summary>
    public bool CurrentlyAnimating { get; private set; }

    public List<Pill> CurrentPills { get; private set; } = new();

    /// <summary>
    /// Index into _pillBuckets; it stays 0 unless the host picks a random bucket in Start.
    /// </summary>
    private int _currentPillBucket;
    
    [SerializeField] private List<PillBucket> _pillBuckets = new();
    [SerializeField] private Transform _pillSpawnPoint;
    
    /// <summary>
    /// Only the server adds or removes entries; each change fires OnListChanged, which rebuilds
    /// CurrentPills.
    /// </summary>
    private NetworkList<NetworkBehaviourReference> _pillsInGame = new();

    /// <summary>
    /// Entries still to dispense this round; one is removed per dispense, and an empty list ends
    /// the dispense phase.
    /// </summary>
    private List<PillData> _currentPillDatasToDispense = new();
    
    [Header("Pill Dispenser")]
    [SerializeField] private bool _dispensePillsAutomatically;
    [SerializeField] private Animator _pillDispenser;
    [SerializeField] private GameObject _dispenseButton;
    [SerializeField] private GameObject[] objectsToDisableIfSinglePlayer;
    /// <summary>
    /// Position in the round's pill list of the entry about to be dispensed; reset to 0 at setup
    /// and raised after each dispense.
    /// </summary>
    private NetworkVariable<int> _dispenseIndex = new(0);
    [SerializeField] private List<PillScreenTexture> _pillScreenTextures = new();
    [SerializeField] private MeshRenderer[] _screenMeshes;
    [SerializeField] private Material _offScreenMaterial;
    [SerializeField] private Material _onScreenMaterial;
    [SerializeField] private EffectSoundBank _screenSwitchOnSound;
    [SerializeField] private EffectSoundBank _screenSwitchSound;

    protected override void Awake()
    {
        base.Awake();
        
        // The change details are ignored; the whole CurrentPills list is rebuilt on every change.
        _pillsInGame.OnListChanged += _ => OnPillListChanged();
        RoundManager.OnRoundStateChanged += OnRoundStateChanged;
    }

    public override void OnDestroy()
    {
        base.OnDestroy();

        RoundManager.OnRoundStateChanged -= OnRoundStateChanged;
    }

    /// <summary>
    /// Only the host polls each frame until the save data controller exists and is initialised
    /// before the unlock check; the integer Random.Range excludes its upper bound, so 3 buckets
    /// give 0, 1 or 2.
    /// </summary>
    private IEnumerator Start()
    {
        if (IsHost)
        {
            while (!GameSaveDataController.HasInstance || !GameSaveDataController.IsInitialised)
                yield return null;

            if (MatchSettings.IsUnlockedAndIsInMatch(UnlockData.PillsRandomized, RoundManager.IsMultiplayer))
            {
                _currentPillBucket = Random.Range(0, _pillBuckets.Count);
            }
        }
    }
    
    /// <summary>
    /// Draws the quest from the distinct pill datas of the next round (currentRound + 1); the three
    /// picks are drawn separately with nothing removed between them, so repeats are not prevented,
    /// and every unit gets the same list.
    /// </summary>
    private void SetUpPillQuestAsHost(int currentRound)
    {
        if (MatchSettings.IsUnlockedAndIsInMatch(UnlockData.PillTracker, RoundManager.IsMultiplayer))
        {
            List<PillData> potentialQuestPills = _pillBuckets[_currentPillBucket].pillsPerRound.GetClamped(currentRound + 1).pillDatas.Distinct().ToList();
            List<PillData> pillTrackerPillQuest = new();
            for (int i = 0; i < 3; i++)
            {
                pillTrackerPillQuest.Add(potentialQuestPills.ChooseRandom());
            }

            foreach (var unit in UnitManager.Instance.AllUnits)
            {
                unit.AssignCurrentPillQuest(pillTrackerPillQuest);
            }
        }
    }

    public void SetPillQuestCompleteAsClient()
    {
        ResetPillQuestsRPC();
    }

    /// <summary>
    /// Runs on the server, so a client finishing its quest makes the host build a fresh quest for
    /// all units from the current round.
    /// </summary>
    [Rpc(SendTo.Server)]
    private void ResetPillQuestsRPC()
    {
        SetUpPillQuestAsHost(RoundManager.Instance.CurrentRound);
    }

    /// <summary>
    /// Only the achieving unit gets true as the second argument; all others get false.
    /// </summary>
    public void SetPillQuestOverlays(Unit pillQuestAchievedUnit, bool isVisible)
    {
        foreach (var unit in UnitManager.Instance.AllUnits)
        {
            if (pillQuestAchievedUnit == unit)
            {
                unit.SetPillQuestOverlay(isVisible, true);
            }
            else
            {
                unit.SetPillQuestOverlay(isVisible, false);
            }
        }
    }

    public void SetResetPillQuestIcons()
    {
        foreach (var unit in UnitManager.Instance.AllUnits)
        {
            unit.SetResetPillQuestIcon();
        }
    }

    public void SetUpDispenserAsHost(int currentRound)
    {
        if (!IsHost)
        {
            Debug.Log("[PILLMANAGER] - Only the host can call Setup Dispenser");
            return;
        }
        
        // Reset dispenser and the list of pills we're going to dispense for.
        _dispenseIndex.Value = 0;
        // Copied so that removing dispensed entries leaves the bucket's own list intact.
        _currentPillDatasToDispense = new List<PillData>(_pillBuckets[_currentPillBucket].pillsPerRound.GetClamped(currentRound).pillDatas);
        
        // The quest is only built here in round 0; later quests come from ResetPillQuestsRPC.
        if (currentRound == 0)
        {
            SetUpPillQuestAsHost(currentRound);   
        }

        _pillDispenser.SetBool("Activate", true);
        
        // Show first pill we'll be dispensing.
        var pillDataToDisplay = _pillBuckets[_currentPillBucket].pillsPerRound.GetClamped(RoundManager.Instance.CurrentRound).pillDatas.GetClamped(_dispenseIndex.Value);
        // True marks the first display of the round, which adds a 3 second delay and the switch-on
        // sound.
        DisplayPillDataOnScreenRPC(pillDataToDisplay.GUID, true);

        // Dispense on our own when configured to, or in multiplayer.
        if (_dispensePillsAutomatically || RoundManager.IsMultiplayer)
        {
            StartCoroutine(AutomaticallyDispensePills());
        }
    }

    /// <summary>
    /// Waits 5 seconds, then dispenses with a 3 second gap after each dispense, stopping once no
    /// entries remain.
    /// </summary>
    private IEnumerator AutomaticallyDispensePills()
    {
        yield return new WaitForSeconds(5f);
        
        while (_currentPillDatasToDispense.Count > 0)
        {
            yield return DispenseRoutineAsHost();
            yield return new WaitForSeconds(3f);
        }
    }

    [Rpc(SendTo.Everyone)]
    private void DisplayPillDataOnScreenRPC(string pillDataGUID, bool firstTimeInRound)
    {
        // The GUID string is matched against every known PillData; with no match this is null.
        var pillDataBeingDispensed = PillData.AllPillDatas.FirstOrDefault(p => p.GUID == pillDataGUID);
        StartCoroutine(SetUpPillDataDisplayRoutine(pillDataBeingDispensed, firstTimeInRound));
    }

    /// <summary>
    /// Screens are switched to the off material first, so the switch is visible before the new
    /// texture fades in.
    /// </summary>
    private IEnumerator SetUpPillDataDisplayRoutine(PillData pillDataBeingDispensed, bool firstDispense = false)
    {
        CurrentlyAnimating = true;
        
        if (_dispenseButton != null)
        {
            if (RoundManager.IsMultiplayer || _dispensePillsAutomatically)
                _dispenseButton.SetActive(false);
        }
        
        if (!RoundManager.IsMultiplayer)
        {
            foreach (var obj in objectsToDisableIfSinglePlayer)
            {
                if (obj != null)
                    obj.SetActive(false);
            }
        }

        foreach (var screenMesh in _screenMeshes)
        {
            screenMesh.material = _offScreenMaterial;          
        }
        
        if (firstDispense)
        {
            yield return new WaitForSeconds(3f);
            _screenSwitchOnSound.Play();
        }
        else
        {
            _screenSwitchSound.Play();
        }
        
        yield return SetPillScreenTexture(pillDataBeingDispensed);
        
        yield return new WaitForSeconds(0.1f);
        
        CurrentlyAnimating = false;
    }
    
    /// <summary>
    /// Checks every screen-texture entry; on a match it starts the emission at 20 and lowers it by
    /// 50 per second until it is 1.5 or less, so 20 reaches 1.5 in about 0.37 seconds. With no
    /// match the screens keep the off material.
    /// </summary>
    private IEnumerator SetPillScreenTexture(PillData pillData)
    {
        var currentExposure = 20f;
        for (int i = 0; i < _pillScreenTextures.Count; i++)
        {
            if (pillData == _pillScreenTextures[i].pillData)
            {
                var screenMaterial = _onScreenMaterial;
                screenMaterial.SetTexture("_Display_Image", _pillScreenTextures[i].screenTexture);
                screenMaterial.SetFloat("_Emission_Amount", currentExposure);
                
                foreach (var screenMesh in _screenMeshes)
                {
                    screenMesh.material = screenMaterial;          
                }
                
                while (currentExposure > 1.5f)
                {
                    screenMaterial.SetFloat("_Emission_Amount", currentExposure);
                    currentExposure -= 50 * Time.deltaTime;
                    yield return null;
                }

                // Pins the final value, since the last frame's step can land below 1.5.
                currentExposure = 1.5f;
                screenMaterial.SetFloat("_Emission_Amount", currentExposure);
            }
        }
    }

    public void DispensePillsAsHost()
    {
        // Manual dispensing only works during SetUp and never overlaps a running animation.
        if(RoundManager.Instance.CurrentRoundState ==  RoundManager.RoundStates.SetUp &&
           !CurrentlyAnimating)
           StartCoroutine(DispenseRoutineAsHost());
    }

    /// <summary>
    /// Presses the button animation, waits 1 second, then spawns numberOfPills pills: the first
    /// numberOfDeathPills become killers, the next numberOfHealthPills become health pills, the
    /// rest stay plain. For 5 pills with 1 death and 2 health that gives 1 killer, 2 health and 2
    /// plain.
    /// </summary>
    private IEnumerator DispenseRoutineAsHost()
    {
        CurrentlyAnimating = true;
        
        _pillDispenser.SetBool("ButtonPressDown", true);
        yield return new WaitForSeconds(1f);

        PillData pillDataToDispenseFor = _pillBuckets[_currentPillBucket].pillsPerRound.GetClamped(RoundManager.Instance.CurrentRound).pillDatas.GetClamped(_dispenseIndex.Value);
        var numberOfDeathPillsToSpawn = pillDataToDispenseFor.numberOfDeathPills;
        var numberOfHealthPillsToSpawn = pillDataToDispenseFor.numberOfHealthPills;
        
        for (int i = 0; i < pillDataToDispenseFor.numberOfPills; i++)
        {
            // A random offset of up to 0.15 units keeps the pills from spawning on the same point.
            Pill pill = Instantiate(pillDataToDispenseFor.pillPrefab, _pillSpawnPoint.position + (Random.onUnitSphere * 0.15f), _pillSpawnPoint.rotation);
            pill.NetworkObject.Spawn();
            // On the host this hands each new pill to the local participant.
            pill.NetworkObject.ChangeOwnership(RoundManager.LocalParticipant.ParticipantClientID);
            _pillsInGame.Add(pill);
            
            pill.RB.AddExplosionForce(0.25f, transform.position, .5f, 1f);

            if (numberOfDeathPillsToSpawn > 0)
            {
                pill.SetAsKillerPill();
                numberOfDeathPillsToSpawn--;
            }
            else if (numberOfHealthPillsToSpawn > 0)
            {
                pill.SetAsHealthPill();
                numberOfHealthPillsToSpawn--;
            }
        }
        
        yield return new WaitForSeconds(0.25f);
        _pillDispenser.SetBool("ButtonPressDown", false);
        yield return new WaitForSeconds(0.1f);
        
        // Removal happens before the index moves on, so the Count check below decides whether a
        // next pill is shown.
        EvaluateRemainingPillsToDispenseAsHost(pillDataToDispenseFor);
        
        _dispenseIndex.Value++;
        if (_currentPillDatasToDispense.Count > 0)
        {
            // Show the next pill we'll be dispensing.
            var pillDataToDisplay = _pillBuckets[_currentPillBucket].pillsPerRound.GetClamped(RoundManager.Instance.CurrentRound).pillDatas.GetClamped(_dispenseIndex.Value);
            DisplayPillDataOnScreenRPC(pillDataToDisplay.GUID, false);
        }
    }

    public void EvaluateRemainingPillsToDispenseAsHost(PillData pillDataDispensed)
    {
        // List.Remove drops only the first equal entry, so a list of A, A, B takes three
        // dispenses.
        _currentPillDatasToDispense.Remove(pillDataDispensed);
        
        if (_currentPillDatasToDispense.Count <= 0)
        {
            // The last entry ends the dispense phase: next turn, dispenser deactivated, screens
            // off.
            RoundManager.Instance.StartNextTurnAsHost();
            _pillDispenser.SetBool("Activate", false);
            
            foreach (var screenMesh in _screenMeshes)
            {
                screenMesh.material = _offScreenMaterial;          
            }
        }
    }

    public void DestroyPill(Pill pillToRemove, bool endsTurn = false)
    {
        // Hiding locally first gives immediate feedback while the server RPC removes the pill.
        pillToRemove.HidePillMeshLocally();
        RemovePillRPC(pillToRemove, endsTurn);
    }
    
    [Rpc(SendTo.Server)]
    private void RemovePillRPC(NetworkBehaviourReference pillToRemove, bool endsTurn)
    {
        _pillsInGame.Remove(pillToRemove);
        
        if(pillToRemove.TryGet(out Pill pill))
            pill.NetworkObject.Despawn();
        
        if (_pillsInGame.Count > 0)
        {
            if(endsTurn)
                RoundManager.Instance.StartNextTurnAsHost();
        }
        else
        {
            RoundManager.Instance.SetRoundStateAsHost(RoundManager.RoundStates.OfferItems);
        }
    }

    private void OnPillListChanged()
    {
        // References that no longer resolve to a Pill are skipped.
        CurrentPills.Clear();
        
        foreach (var pillRef in _pillsInGame)
        {
            if (pillRef.TryGet(out Pill pill))
            {
                CurrentPills.Add(pill);
            }
        }
    }

    private void OnRoundStateChanged(RoundManager.RoundStates newState)
    {
        // When a participant starts choosing, the server gives every current pill's ownership to
        // that participant.
        if(newState == RoundManager.RoundStates.ChoosingPillOrUsingItem)
        {
            if(IsServer)
            {
                foreach (var pill in CurrentPills)
                {
                    pill.NetworkObject.ChangeOwnership(RoundManager.ActiveParticipant.ParticipantClientID);
                }
            }
        }
    }

    public void SpawnPrescribedPill(PillData pillDataToSpawn, Transform pillPositionTransform)
    {
        // Only the position and the GUID are sent; the RPC goes to the owner of this manager.
        SpawnPrescribedPillRPC(pillPositionTransform.position, pillDataToSpawn.GUID);
    }

    [Rpc(SendTo.Owner)]
    private void SpawnPrescribedPillRPC(Vector3 spawnPosition, FixedString64Bytes pillDataGUID)
    {
        var pillData = PillData.AllPillDatas.FirstOrDefault(p => p.GUID == pillDataGUID.ToString());
        
        // Identity rotation unless the pill data asks for a 90 degree turn about Z.
        var rotation = Quaternion.Euler(0f, 0f, 0f);

        if (pillData.rotatePillInPrescribedPill)
        {
            rotation = Quaternion.Euler(0f, 0f, 90f);
        }

        Pill pill = Instantiate(pillData.pillPrefab, spawnPosition, rotation);
        pill.NetworkObject.Spawn();
        pill.NetworkObject.ChangeOwnership(RoundManager.ActiveParticipant.ParticipantClientID);
        // The spawned pill belongs to the active participant and is tracked like dispensed pills.
        _pillsInGame.Add(pill);
    }

    /// <summary>
    /// Pairs a pill data with the image shown on the dispenser screens when that pill is next.
    /// </summary>
    [System.Serializable]
    private class PillScreenTexture
    {
        public PillData pillData;
        public Texture screenTexture;
    }
}
