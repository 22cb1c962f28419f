/*
 * Chooses how a unit looks (one material per renderer group, blend shape weights per skinned mesh
 * group and one active object per switch group) and shares that choice with every peer. Only the
 * owner decides: Initialise either copies the look stored in PlayerRunStats or rolls a new
 * weighted random one, and SetFromRunStats copies it into three owner-writable network variables.
 * Handlers subscribed in Awake apply whichever lists arrive to the configured renderers, meshes
 * and objects. Position is the only link between data and configuration: entry i of each networked
 * list belongs to entry i of the matching serialized array.
 */
using System.Collections.Generic;
using Framework;
using Unity.Collections;
using Unity.Netcode;
using UnityEngine;
using UtilityModule;
using static NetworkSerialization;

//A Script to apply various value blank the materials and blend shapes of the contained renderers
//based on the the likelihood of one of several options for renderers and blend shapes.
public class UnitCustomisation : NetworkBehaviour
{
    /// <summary>
    /// Reads the networked flag, so every peer sees true once the owner's Initialise has finished
    /// writing.
    /// </summary>
    public bool Initialised => _initialised.Value;
    [SerializeField] private Unit _unit;
    [SerializeField] private bool _shouldLog;
    [SerializeField] private bool _randomiseEvenInSP;
    /// <summary>
    /// Only consulted when customisation applies (multiplayer or _randomiseEvenInSP); it then
    /// reuses the stored run look instead of rolling a new one.
    /// </summary>
    [SerializeField] private bool _setCustomisationFromRunStatsAtStart;
    /// <summary>
    /// Array order must match the order of the networked material list, since the change handler
    /// pairs them by index.
    /// </summary>
    [SerializeField] private RendererOptions[] rendererOptions;
    [SerializeField] private BlendShapeOptions[] blendShapeRanges;
    [SerializeField] private ObjectSwitchOptions[] objectSwitchOptions;

    private NetworkVariable<NetworkedIntList> _chosenMaterialIndices = new NetworkVariable<NetworkedIntList>(default, NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Owner);
    private NetworkVariable<NetworkedFloatListList> _chosenBlendShapeValues = new NetworkVariable<NetworkedFloatListList>(default, NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Owner);
    private NetworkVariable<NetworkedIntList> _chosenObjectIndices = new NetworkVariable<NetworkedIntList>(default, NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Owner);
    private NetworkVariable<bool> _initialised = new NetworkVariable<bool>(default, NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Owner);

    private void Awake()
    {
        // The lambdas drop the old and new arguments and re-read Value, so each change reapplies
        // the whole category.
        _chosenMaterialIndices.OnValueChanged += (oldValue, newValue) => OnChosenMaterialIndicesChanged();
        _chosenBlendShapeValues.OnValueChanged += (oldValue, newValue) => OnChosenBlendShapeValuesChanged();
        _chosenObjectIndices.OnValueChanged += (oldValue, newValue) => OnChosenObjectIndicesChanged();
    }

    #region All-Encompassing
    /// <summary>
    /// Rolls one value per configured entry into fresh run stats lists, so list lengths match the
    /// config arrays; for example, three rendererOptions give three material indices.
    /// </summary>
    private void RandomiseAll()
    {
        if (!_unit.IsOwner) return;
        Debug.Log($"[UNITCUSTOMISATION] - Randomising All Values and assigning to Run Stats");
        // In single player the host owns the AI's seat too: its picks must not replace the local player's look in the run stats.
        var localLook = (PlayerRunStats.CustomisationMaterialIndices, PlayerRunStats.CustomisationBlendShapeValues, PlayerRunStats.CustomisationObjectIndices);

        // Replaced rather than cleared, so the list saved in localLook keeps its old contents.
        PlayerRunStats.CustomisationMaterialIndices = new();
        foreach (var rendererOption in rendererOptions)
        {
            // Can be -1 when every likelihood rounds to zero; the material handler skips such
            // entries.
            PlayerRunStats.CustomisationMaterialIndices.Add(rendererOption.RandomlyChooseMaterialForRenderer());
        }

        PlayerRunStats.CustomisationBlendShapeValues = new();
        foreach (var blendShapeRange in blendShapeRanges)
        {
            var innerList = new List<float>();
            // The inner list is added before it is filled; because it is the same object, the
            // later Add calls still land in the stored list.
            PlayerRunStats.CustomisationBlendShapeValues.Add(innerList);
            
            foreach (var blendConfig in blendShapeRange.blendConfigs)
            {
                innerList.Add(blendConfig.RandomlySelectBlendShapeValue(blendShapeRange.identicalSkinnedMeshesWithBlendShape));
            }
        }

        PlayerRunStats.CustomisationObjectIndices = new();
        foreach (var objectSwitchOption in objectSwitchOptions)
        {
            // A -1 here makes the object handler switch the whole group off and activate nothing.
            PlayerRunStats.CustomisationObjectIndices.Add(objectSwitchOption.RandomlySetObjectActive());
        }
        
        // SetFromRunStats copies every element into new containers, so restoring localLook
        // afterwards does not change what was sent over the network.
        SetFromRunStats();
        if (!_unit.AssociatedRoundParticipant.IsLocalParticipant)
        {
            (PlayerRunStats.CustomisationMaterialIndices, PlayerRunStats.CustomisationBlendShapeValues, PlayerRunStats.CustomisationObjectIndices) = localLook;
        }
        // Raised only after all three network variables hold values.
        _initialised.Value = true;
    }

    /// <summary>
    /// Copies the three run stats collections element by element into new networked containers, in
    /// the order materials, blend shapes, objects, writing each network variable once.
    /// </summary>
    public void SetFromRunStats()
    {
        if (!_unit.IsOwner) return;
        Debug.Log($"[UNITCUSTOMISATION] - Setting All Values from Run Stats");

        var convertedMaterials = new NetworkedIntList { MyInts = new()};
        foreach (var rendererIndex in PlayerRunStats.CustomisationMaterialIndices)
        {
            convertedMaterials.MyInts.Add(rendererIndex);
        }
        _chosenMaterialIndices.Value = convertedMaterials;

        var convertedBlendShapes =
            new NetworkedFloatListList(new List<List<float>>());
        foreach (var blendShapeValues in PlayerRunStats.CustomisationBlendShapeValues)
        {
            var newList = new List<float>();
            foreach (var value in blendShapeValues)
            {
                newList.Add(value);
            }
            convertedBlendShapes.MyFloatLists.Add(newList);
        }
        _chosenBlendShapeValues.Value = convertedBlendShapes;
        
        var convertedObjects = new NetworkedIntList { MyInts = new()};
        foreach (var objectIndex in PlayerRunStats.CustomisationObjectIndices)
        {
            convertedObjects.MyInts.Add(objectIndex);
        }
        _chosenObjectIndices.Value = convertedObjects;
    }

    /// <summary>
    /// Applies each index to its renderer group; an index outside that group's options (such as -1)
    /// leaves those renderers as they are and adds no report line. Example: indices [2, -1] set
    /// group 0 to material option 2 and leave group 1 untouched.
    /// </summary>
    private void OnChosenMaterialIndicesChanged()
    {
        var report = $"[UNITCUSTOMISATION] - {gameObject.name} Material change report:";
        for (int i = 0; i < _chosenMaterialIndices.Value.MyInts.Count; i++)
        {
            var activeIndex = _chosenMaterialIndices.Value.MyInts[i];
            // Indices beyond the configured groups are ignored.
            if (i < rendererOptions.Length)
            {
                var options = rendererOptions[i];
                if (activeIndex < 0 || activeIndex >= options.materialOptions.Length) continue;
                foreach (var renderer in options.identicalRenderersToChange)
                {
                    // Assigns through Renderer.material, which changes the renderer's first
                    // material slot.
                    renderer.material = options.materialOptions[activeIndex].material;
                }

                report += $"\n - Renderer Option {i}, with {options.materialOptions.Length} set to Material Option {activeIndex}";
            }
        }

        if (_shouldLog) Debug.Log(report);
    }
    
    private void OnChosenBlendShapeValuesChanged()
    {
        var report = $"[UNITCUSTOMISATION] - {gameObject.name} BlendShape change report:";
        // Outer list i pairs with blendShapeRanges[i] and inner value j with blendConfigs[j], in
        // the order RandomiseAll built them. Entries beyond the configured ranges and configs are ignored.
        for (int i = 0; i < _chosenBlendShapeValues.Value.MyFloatLists.Count && i < blendShapeRanges.Length; i++)
        {
            var options = blendShapeRanges[i];
            var valuesList = _chosenBlendShapeValues.Value.MyFloatLists[i];
            for (int j = 0; j < valuesList.Count && j < options.blendConfigs.Length; j++)
            {
                var value = valuesList[j];
                var blendShapeConfig = options.blendConfigs[j];
                foreach (var skinnedMeshRenderer in options.identicalSkinnedMeshesWithBlendShape)
                {
                    string bodyPrefix = "";
                    try
                    {
                        // The prefix is the first blend shape's name up to its first dot, e.g.
                        // "Body.Smile" gives "Body"; if reading it throws, that mesh is logged and
                        // skipped.
                        bodyPrefix = skinnedMeshRenderer.sharedMesh.GetBlendShapeName(0).Split(".")[0];
                    }
                    catch
                    {
                        Debug.LogError($"Cannot find blend shapes of expected format on {skinnedMeshRenderer.gameObject.name}");
                        continue;
                    }
                    
                    // With prefix "Body" and config name "Smile" this looks up "Body.Smile".
                    var completeBlendShapeName = $"{bodyPrefix}.{blendShapeConfig.blendShapeName}";
                    var blendShapeIndex = skinnedMeshRenderer.sharedMesh.GetBlendShapeIndex(completeBlendShapeName);
                    // A name the mesh lacks gives -1; that mesh is skipped with no report entry.
                    if (blendShapeIndex >= 0)
                    {
                        report +=
                            $"\n - BlendShape Option {j} ({completeBlendShapeName}) set to Value {value}";
                        // A failed likelihood roll produced 0 here, which sets the shape back to
                        // zero weight.
                        skinnedMeshRenderer.SetBlendShapeWeight(blendShapeIndex, value);
                    }
                }
            }
        }
        
        if (_shouldLog) Debug.Log(report);
    }

    /// <summary>
    /// Switches off every option in a group before enabling the chosen one, so at most one object
    /// per group ends up active; null entries are skipped both times.
    /// </summary>
    private void OnChosenObjectIndicesChanged()
    {
        var report = $"[UNITCUSTOMISATION] - {gameObject.name} Object Switch change report:";
        for (int i = 0; i < _chosenObjectIndices.Value.MyInts.Count; i++)
        {
            if (i < objectSwitchOptions.Length)
            {
                var options = objectSwitchOptions[i];
                foreach (var objectOption in options.objectToSetActiveOptions)
                {
                    if (objectOption.objectChoice != null)
                        objectOption.objectChoice.SetActive(false);
                }
                
                var activeIndex = _chosenObjectIndices.Value.MyInts[i];
                if (activeIndex >= 0 && activeIndex < options.objectToSetActiveOptions.Length)
                {
                    var objectToActivate = options.objectToSetActiveOptions[activeIndex].objectChoice;
                    
                    if (objectToActivate != null)
                    {
                        // RoundManager is checked before PhotoScene; with neither present the unit
                        // counts as not local, so the object is shown.
                        var isLocalPlayer = false;
                        var parentUnit = objectToActivate.GetComponentInParent<Unit>();
                        if (RoundManager.HasInstance)
                        {
                            isLocalPlayer = parentUnit == RoundManager.LocalParticipant?.AssociatedUnit;
                        }
                        else if (PhotoScene.HasInstance)
                        {
                            isLocalPlayer = parentUnit == PhotoScene.LocalParticipant?.AssociatedUnit;
                        }

                        // With dontShowForLocalPlayer, the local player's own unit keeps the whole
                        // group hidden, and no report line is written.
                        if (!options.dontShowForLocalPlayer || !isLocalPlayer)
                        {
                            report += $"\n - Object Switch Option {i}, with {options.objectToSetActiveOptions.Length} options set to Object {activeIndex}";
                            objectToActivate.SetActive(true);
                        }
                    }
                }
            }
        }
        
        if (_shouldLog) Debug.Log(report);
    }
    #endregion

    /// <summary>
    /// Three outcomes for the owner: copy the run stats look, roll a random one, or, in single
    /// player without _randomiseEvenInSP, choose nothing and only raise the flag.
    /// </summary>
    public void Initialise()
    {
        // Every branch writes owner-only network variables, so non-owners leave it to the owner.
        if (!_unit.IsOwner) return;
        if (RoundManager.IsMultiplayer || _randomiseEvenInSP)
        {
            if (_setCustomisationFromRunStatsAtStart)
            {
                SetFromRunStats();
                _initialised.Value = true;
            }
            else
            {
                RandomiseAll();
            }
        }
        else
        {
            // No network variable is written here, so none of the change handlers run.
            _initialised.Value = true;
        }
    }

    [System.Serializable]
    public struct RendererOptions
    {
        public Renderer[] identicalRenderersToChange;
        public int indexToSwap;
        public MaterialLikelihood[] materialOptions;

        /// <summary>
        /// Weighted pick by pooling: each option adds round(likelihood × 100) copies of its
        /// material, and one copy is drawn. Likelihoods 0.25 and 0.75 give 25 and 75 copies, so a
        /// 25% and 75% chance; a likelihood under 0.005 rounds to no copies.
        /// </summary>
        public int RandomlyChooseMaterialForRenderer()
        {
            var likelyElementList = new List<Material>();
            
            foreach (var option in materialOptions)
            {
                for (int i = 0; i < Mathf.RoundToInt(option.likelihood*100); i++)
                {
                    likelyElementList.Add(option.material);
                }
            }
            
            // Empty when there are no options or every weight rounds to zero.
            if(likelyElementList.Count==0) return -1;
            
            var chosenLikelyMaterial = likelyElementList[Random.Range(0, likelyElementList.Count)];
            // Maps the drawn material back to the first option holding it, so two options sharing
            // a material both resolve to the earlier index.
            return System.Array.FindIndex(materialOptions, option => option.material == chosenLikelyMaterial);
        }

        [System.Serializable]
        public struct MaterialLikelihood
        {
            [Range(0f, 1f)] public float likelihood;
            public Material material;
        }
    }
    
    [System.Serializable]
    public struct BlendShapeOptions
    {
        public SkinnedMeshRenderer[] identicalSkinnedMeshesWithBlendShape;
        public BlendShapeConfig[] blendConfigs;
        public void RandomlySelectBlendShapeValues()
        {
            foreach (var blendConfig in blendConfigs)
            {
                blendConfig.RandomlySelectBlendShapeValue(identicalSkinnedMeshesWithBlendShape);
            }
        }
        
        [System.Serializable]
        public struct BlendShapeConfig
        {
            [Range(0f, 100f)] public float percentageLikelihoodOfChanging;
            public string blendShapeName;
            public FloatRange blendShapeRange;

            public float RandomlySelectBlendShapeValue(
                SkinnedMeshRenderer[] identicalSkinnedMeshesWithBlendShape)
            {
                // Random.value is in [0, 1], so a percentage of 30 keeps roughly 30% of rolls and
                // 100 keeps all of them; any other roll returns weight 0.
                if (Random.value * 100 > percentageLikelihoodOfChanging) return 0;

                return blendShapeRange.RandomValue();
            }
        }
    }

    [System.Serializable]
    public struct ObjectSwitchOptions
    {
        public bool dontShowForLocalPlayer;
        public ObjectLikelihood[] objectToSetActiveOptions;

        /// <summary>
        /// Same pooling as the material pick, with the same empty case returning -1. Options whose
        /// objectChoice is null are still pooled, and a drawn null maps to the first null option,
        /// which the handler then leaves inactive.
        /// </summary>
        public int RandomlySetObjectActive()
        {
            var likelyElementList = new List<GameObject>();
            
            foreach (var option in objectToSetActiveOptions)
            {
                for (int i = 0; i < Mathf.RoundToInt(option.likelihood*100); i++)
                {
                    likelyElementList.Add(option.objectChoice);
                }
            }
            
            if(likelyElementList.Count==0) return -1;
            
            var chosenLikelyObject = likelyElementList[Random.Range(0, likelyElementList.Count)];
            return System.Array.FindIndex(objectToSetActiveOptions, option => option.objectChoice == chosenLikelyObject);
        }

        [System.Serializable]
        public struct ObjectLikelihood
        {
            [Range(0f, 1f)] public float likelihood;
            public GameObject objectChoice;
        }
    }
}
