using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Sirenix.Utilities;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.Events;
using UtilityModule;
using FloatRange = Framework.FloatRange;
using Random = UnityEngine.Random;
/// <summary>
/// Holds functions that allow for the manipulation of values that effect the character skin
/// </summary>
public class CharacterMorphs : NetworkBehaviour
{
    /// <summary>
    /// Essentially a function wrapper that, that single class is probably overkill but it allows cleaner code to do stuff with the tracked network variables in a nice way
    /// </summary>
    public class NetworkVariableTracker
    {
        //CALLED FROM CONSTRUCTOR VALUES
        public NetworkVariable<float> NetworkVariable { get; private set; }
        public NetworkList<float> NetworkList { get; private set; }
        CharacterMorphs _coroutineHost;
        int _numberOfIncreases;
        float _likelihoodOfHappening;
        float _likelihoodIncreasePerOccurrence;
        FloatRange _increaseRange;
        FloatRange _clampRange;
        Material _materialToEdit;
        SkinnedMeshRenderer _skinnedMeshRenderer;
        string _materialVariable;
        float _lerpSpeed;
        Action<NetworkVariableTracker> _onChangedOnOwner;
        IEnumerator[] _blendRoutineVariables;

        public float SideEffectStatValue
        {
            get
            {
                if(NetworkVariable != null)
                    return NetworkVariable.Value;
                if (NetworkList != null)
                {
                    float returnValue = 0;
                    for (int i = 0; i < NetworkList.Count; i++)
                    {
                        // Blend shape weights run 0..100, so dividing by 100 makes each entry add
                        // at most 1, the same as a 0..1 float tracker. For example, weights of 35
                        // and 50 give 0.85.
                        returnValue += NetworkList[i] / 100f;
                    }
                    return returnValue;
                }
                return 0;
            }
        }
        public string VariableName
        {
            get
            {
                if (NetworkVariable != null)
                    return _materialVariable;
                // List trackers have no material property, so the renderer's name labels them.
                if (NetworkList != null)
                    return _skinnedMeshRenderer.name;
                return "Unknown";
            }
        }
        
        /// <summary>
        /// Constructor for an individual float variable to edit
        /// </summary>
        public NetworkVariableTracker(CharacterMorphs coroutineHost, NetworkVariable<float> networkVariable, float likelihoodOfHappening,float likelihoodIncreasePerOccurrence, FloatRange increaseRange, FloatRange clampRange,
            Material materialToEdit, string materialVariable, float lerpSpeed, Action<NetworkVariableTracker> onValueChangedOwner)
        {
            _coroutineHost = coroutineHost;
            NetworkVariable = networkVariable;
            _likelihoodOfHappening = likelihoodOfHappening;
            _likelihoodIncreasePerOccurrence = likelihoodIncreasePerOccurrence;
            _increaseRange = increaseRange;
            _clampRange = clampRange;
            _materialToEdit = materialToEdit;
            _materialVariable = materialVariable;
            _lerpSpeed = lerpSpeed;
            _onChangedOnOwner = onValueChangedOwner;
            // The counter starts at 0, so the first roll uses the base likelihood alone.
            _numberOfIncreases = 0;
            NetworkVariable.OnValueChanged += OnNetworkVariableValueChanged;
            _blendRoutineVariables = new IEnumerator[1];
            // The subscription is made after spawn, so a value that was already synced would never
            // raise the event. Applying it here makes the tracker show that value at once. On the
            // owner this also runs the run-stats callback.
            OnNetworkVariableValueChanged(0, NetworkVariable.Value);
        }
        /// <summary>
        /// Constructor for a networklist of floats, for blend shapes on base skin or eyes
        /// </summary>
        public NetworkVariableTracker(CharacterMorphs coroutineHost, NetworkList<float> networkList, float likelihoodOfHappening, FloatRange increaseRange, FloatRange clampRange, SkinnedMeshRenderer meshRendererWithBlendShapes, float lerpSpeed, Action<NetworkVariableTracker> onValueChangedOwner)
        {
            _coroutineHost = coroutineHost;
            NetworkList = networkList;
            _likelihoodOfHappening = likelihoodOfHappening;
            _increaseRange = increaseRange;
            _clampRange = clampRange;
            _skinnedMeshRenderer = meshRendererWithBlendShapes;
            _lerpSpeed = lerpSpeed;
            _onChangedOnOwner = onValueChangedOwner;
            _numberOfIncreases = 0;
            NetworkList.OnListChanged += OnNetworkListChanged;
            _blendRoutineVariables = new IEnumerator[networkList.Count];
            // Does the same for lists: every current entry is reapplied. The handler ignores the
            // event argument, so default is enough.
            OnNetworkListChanged(default);
        }
        
        /// <summary>
        /// Runs the condition that will affect the variable, increases it if possible
        /// </summary>
        public void TryIncreaseValue()
        {
            if (NetworkVariable != null)
            {
                // The chance grows with each success, and the count is never reset. With
                // _increasePercentage at 10, a skin variable rolls at .1, then at .2 after one
                // increase and .4 after three. From nine increases on, the roll always passes. Eye
                // and mouth trackers pass 0 per occurrence, so their chance stays fixed.
                if (Random.value <= _likelihoodOfHappening + (_likelihoodIncreasePerOccurrence * _numberOfIncreases))
                {
                    // The clamp keeps the value inside the clamp range however many increases
                    // land, e.g. 0..1 for the skin effects.
                    NetworkVariable.Value = _clampRange.Clamp(NetworkVariable.Value + _increaseRange.ChooseRandom());
                    _numberOfIncreases += 1;
                }
            }
            else if(NetworkList != null)
            {
                for (int i = 0; i < NetworkList.Count; i++)
                {
                    if (Random.value <= _likelihoodOfHappening)
                    {
                        // Added in blend-shape units, clamped to 0..100.
                        NetworkList[i] = _clampRange.Clamp(NetworkList[i] + _increaseRange.ChooseRandom());
                    }
                }
            }
        }
        /// <summary>
        /// Increases the value by a given number (can by negative)
        /// </summary>
        public void IncreaseByValue(float valueToIncreaseAbout)
        {
            if (NetworkVariable != null)
            {
                // Only single-variable trackers respond; list trackers ignore this call. Negative
                // amounts lower the effect, and the result is still clamped.
                NetworkVariable.Value = _clampRange.Clamp(NetworkVariable.Value + valueToIncreaseAbout);
            }
        }
        /// <summary>
        /// Runs when value changed on the individual variable, and applies a smooth lerp it it was lerpable
        /// </summary>
        private void OnNetworkVariableValueChanged(float oldValue, float newValue)
        {
            // Only the owner records values into run stats, but every peer applies the visual
            // change.
            if (_coroutineHost.IsOwner)
            {
                _onChangedOnOwner?.Invoke(this);
            }
            //Assign the idividual variable
            RoutineUtils.Assign(_coroutineHost, ref _blendRoutineVariables[0], LerpMaterialFloat(newValue));
            _coroutineHost.StartCoroutine(_blendRoutineVariables[0]);
        }

        /// <summary>
        /// Lerps an individual float material variable
        /// </summary>
        private IEnumerator LerpMaterialFloat(float target)
        {
            //Wait for material to exist if it doesnt
            while (_materialToEdit == null)
            {
                yield return null;
            }
            
            if (_coroutineHost._setCharacterMorphsAtStart)
            {
                // A restore snaps to the saved value instead of animating. This sets the field, so
                // the speed stays zero for the rest of this tracker's life.
                _lerpSpeed = 0f;
            }

            float trackedValue = _materialToEdit.GetFloat(_materialVariable);
                
            if (_lerpSpeed > 0)
            {
                // This is an exponential approach. Each frame covers deltaTime * _lerpSpeed of the
                // remaining gap; for example, .3 at 60 fps closes 0.5% per frame. The loop stops
                // within 0.01, and the target is then set exactly. A factor of 1 or more reaches
                // the target in one frame, because Lerp clamps t.
                while (Mathf.Abs(trackedValue - target) > 0.01f)
                {
                    trackedValue = Mathf.Lerp(trackedValue, target, Time.deltaTime * _lerpSpeed);
                    _materialToEdit.SetFloat(_materialVariable, trackedValue);
                    yield return null;
                }
            }
            
            trackedValue = target;
            _materialToEdit.SetFloat(_materialVariable, trackedValue);
        }
        
        /// <summary>
        /// Runs when the network list changed, and applies a smooth lerp to each blend shape if it was lerpable
        /// </summary>
        private void OnNetworkListChanged(NetworkListEvent<float> changeEvent)
        {
            if (_coroutineHost.IsOwner)
            {
                _onChangedOnOwner?.Invoke(this);
            }
            
            // The list can gain or lose entries after this tracker is built, because the owner
            // fills it later and a restore clears and refills it. The routine slots are resized so
            // there is one per entry.
            if (_blendRoutineVariables.Length != NetworkList.Count)
            {
                _blendRoutineVariables = new IEnumerator[NetworkList.Count];
            }
            for (int i = 0; i < NetworkList.Count; i++)
            {
                RoutineUtils.Assign(_coroutineHost, ref _blendRoutineVariables[i], LerpBlendShape(i, NetworkList[i]));
                _coroutineHost.StartCoroutine(_blendRoutineVariables[i]);
            }
        }
        /// <summary>
        /// Smoothly lerps a blendshape value to target over time
        /// </summary>
        private IEnumerator LerpBlendShape(int index, float target)
        {
            //Wait for skinned mesh renderer to exist if it doesnt
            while (_skinnedMeshRenderer == null)
            {
                yield return null;
            }
            
            if (_coroutineHost._setCharacterMorphsAtStart)
            {
                _lerpSpeed = 0f;
            }
            
            // The list index is used as the blend shape index. This holds because the owner fills
            // each list with one entry per blendShapeCount of the matching mesh.
            float trackedValue = _skinnedMeshRenderer.GetBlendShapeWeight(index);

            if (_lerpSpeed > 0)
            {
                while (Mathf.Abs(trackedValue - target) > 0.01f)
                {
                    trackedValue = Mathf.Lerp(trackedValue, target, Time.deltaTime * _lerpSpeed);
                    _skinnedMeshRenderer.SetBlendShapeWeight(index, trackedValue);
                    yield return null;
                }
            }
            
            trackedValue = target;
            _skinnedMeshRenderer.SetBlendShapeWeight(index, trackedValue);
        }

        /// <summary>
        /// As this object is created after OnNetworkSpawn, it needs to manually 'unsubscribe' from the delegate that was sub'd to in its constructor
        /// </summary>
        public void Dispose()
        {
            // Unsubscribe from the delegate
            if (NetworkVariable != null)
            {
                NetworkVariable.OnValueChanged -= OnNetworkVariableValueChanged;  
            }
            else if(NetworkList != null)
            {
                NetworkList.OnListChanged -= OnNetworkListChanged;    
            }
        }
    }
    //---------------------------------------------------------------------------------------------------------//
    //INNER CLASSES ABOVE------------------------------------    VARIABLE DECS BELOW -------------------------------------------------//
    //---------------------------------------------------------------------------------------------------------//

    /// <summary>
    /// Increase how much individual values get increased by
    /// </summary>
    [SerializeField] float _increasePercentage = 10;
    /// <summary>
    /// This is the upper bound of a single random step for the skin trackers. At .05, a skin effect
    /// needs at least 20 successful rolls to reach its clamp of 1.
    /// </summary>
    [SerializeField] float _maxBlendAmount = .05f;

    /// <summary>
    /// Referential sources
    /// </summary>
    [SerializeField] List<Texture2D> _eyeSkinDeformationNormalMaps = new List<Texture2D>();
    [SerializeField] List<SkinnedMeshRenderer> _fingerNails = new List<SkinnedMeshRenderer>();
    [SerializeField] List<SkinnedMeshRenderer> _teethSkinMeshRenderers = new List<SkinnedMeshRenderer>();

    /// <summary>
    /// Network Variables to track
    /// </summary>
    NetworkVariable<int> _maskNumber = new NetworkVariable<int>(0, NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Owner);
    NetworkVariable<int> _eyeSkinNormalMapIndex = new NetworkVariable<int>(-1, NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Owner);
    NetworkVariable<float> _vaccineBlend = new NetworkVariable<float>(0f, NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Owner);
    NetworkVariable<float> _grossBlend = new NetworkVariable<float>(0f, NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Owner);
    NetworkVariable<float> _veinsBlend = new NetworkVariable<float>(0f, NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Owner);
    NetworkVariable<float> _sickPaleBlend= new NetworkVariable<float>(0f, NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Owner);
    NetworkVariable<float> _skinFlareBlend= new NetworkVariable<float>(0f, NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Owner);
    NetworkVariable<float> _poxBlend= new NetworkVariable<float>(0f, NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Owner);
    NetworkVariable<float> _rashBlend= new NetworkVariable<float>(0f, NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Owner);
    NetworkVariable<float> _moldBlend= new NetworkVariable<float>(0f, NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Owner);
    NetworkVariable<float> _mouthWartsBlend= new NetworkVariable<float>(0f, NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Owner);
    NetworkVariable<float> _eyeSkinRedBlend= new NetworkVariable<float>(0f, NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Owner);
    NetworkVariable<float> _eyeSkinCrackNormalBlend= new NetworkVariable<float>(0f, NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Owner);
    NetworkVariable<float> _greenBruises= new NetworkVariable<float>(0f, NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Owner);
    NetworkVariable<float> _sweatyBlend= new NetworkVariable<float>(0f, NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Owner);
    NetworkVariable<float> _normalAmplifier= new NetworkVariable<float>(0f, NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Owner);
    NetworkVariable<float> _mouthBaseMapBlend= new NetworkVariable<float>(0f, NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Owner);
    NetworkVariable<float> _mouthNormalMapBlend= new NetworkVariable<float>(0f, NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Owner);
    NetworkVariable<float> _eyeSickBlend= new NetworkVariable<float>(0f, NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Owner);
    NetworkVariable<float> _eyeBloodShotBlend= new NetworkVariable<float>(0f, NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Owner);
    NetworkVariable<float> _eyeVeinsBlend= new NetworkVariable<float>(0f, NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Owner);
    NetworkVariable<float> _candyBlend= new NetworkVariable<float>(0f, NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Owner);
    NetworkVariable<float> _eyeWormsBlend= new NetworkVariable<float>(0f, NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Owner);
    NetworkVariable<float> _eyeCataractBlend= new NetworkVariable<float>(0f, NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Owner);
    NetworkVariable<int> _eyePupilSelection= new NetworkVariable<int>(0, NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Owner);
    NetworkList<float> _eyeRBlendWeights = new NetworkList<float>(new List<float>(), NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Owner);
    NetworkList<float> _eyeLBlendWeights = new NetworkList<float>(new List<float>(), NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Owner);
    NetworkList<float> _unitBlendWeights = new NetworkList<float>(new List<float>(), NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Owner);
    NetworkList<bool> _activeTeethList = new NetworkList<bool>(new List<bool>(), NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Owner);
    NetworkList<bool> _activeFingerNailsList = new NetworkList<bool>(new List<bool>(), NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Owner);
    NetworkList<bool> _activeEyes = new NetworkList<bool>(new List<bool>(), NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Owner);
    NetworkList<float> _bumpScales = new NetworkList<float>(new List<float>(), NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Owner);
    
    //Holds the editable instance of the material, done like this as multiple materials can derive from the same one an edit one but not the other
    [NonSerialized] Material _tongueMaterialInstance;
    [NonSerialized] Material _eyeMaterialInstance;
    [NonSerialized] Material _characterSkinMaterialInstance;

    /// <summary>
    /// Constructed to track each individual floating point value that gets changed using randomise
    /// </summary>
    public NetworkVariableTracker VaccineEffectTracker;
    [SerializeField] bool _setCharacterMorphsAtStart;
    /// <summary>
    /// The unit this is attached to
    /// </summary>
    [SerializeField] Unit _unit;

    /// <summary>
    /// Accessor to each individual bump, so they can be different sizes, not sure if needed
    /// </summary>
    public Bump[] Bumps { get; private set; }
    /// <summary>
    /// Accessor to each tooth
    /// </summary>
    public Tooth[] Teeth { get; private set; }
    /// <summary>
    /// Accessor to each finger nail
    /// </summary>
    public FingerNail[] FingerNails { get; private set; }

    /// <summary>
    /// needed to help track all of the 'randomly changeable' variables and run them from an update list
    /// </summary>
    List<NetworkVariableTracker> _randomlyAffectedNetworkVariables = new List<NetworkVariableTracker>();
    //Nose renderers needed to be referenced for editing but not sure why i did it this way, probably to allow for a listed list 
    [SerializeField] Renderer[] _noseRenderers;
    [SerializeField] SkinnedMeshRenderer _earLSkinMeshRenderer;
    [SerializeField] SkinnedMeshRenderer _earRSkinMeshRenderer;
    IEnumerator _eyeRollPupilSwitchRoutine;
    [SerializeField] SkinnedMeshRenderer _eyeRSkinMeshRenderer;
    [SerializeField] SkinnedMeshRenderer _eyeLSkinMeshRenderer;
    [SerializeField] SkinnedMeshRenderer _tongueSkinMeshRenderer;
    
    /// <summary>
    /// Runs on awake - subscribes to network variable updates
    /// </summary>
    private void Awake()
    {
        _maskNumber.OnValueChanged += OnMaskNumberChanged;
        _eyeSkinNormalMapIndex.OnValueChanged+= OnEyeSkinNormalMapIndexChanged;
        _eyePupilSelection.OnValueChanged+= OnEyePupilSelectionChanged;
        
        //Set up accessorsm could (maybe should) be assigned in editor but doesnt exist yet at time of creation
        Bumps = _unit.GetComponentsInChildren<Bump>(true);
        Teeth = _unit.GetComponentsInChildren<Tooth>(true);
        FingerNails = _unit.GetComponentsInChildren<FingerNail>(true);
        
        //Subscribe to when network lists are changed
        _activeTeethList.OnListChanged += _ => OnTeethListChanged();
        _bumpScales.OnListChanged += _ => OnBumpsListChanged();
        _activeEyes.OnListChanged += _ => OnEyesListChanged();
        _activeFingerNailsList.OnListChanged += _ => OnFingerNailsListChanged();
    }
    /// <summary>
    /// Objects will be being disabled and reenabled, but the start doesnt get rerun, so needs to be 'closed out' prevent errors
    /// </summary>
    private void OnDisable()
    {
        //Close off all of the tracked network variables
        for (int i = 0; i < _randomlyAffectedNetworkVariables.Count; i++)
        {
            // Unsubscribes so the disposed trackers no longer react to network changes.
            _randomlyAffectedNetworkVariables[i].Dispose();
            _randomlyAffectedNetworkVariables[i] = null;
        }
        _randomlyAffectedNetworkVariables.Clear();
        
        //Close out the manually holds network variable
        if (VaccineEffectTracker != null)
        {
            // The vaccine tracker is held outside the list, so it is disposed separately.
            VaccineEffectTracker.Dispose();
        }
        VaccineEffectTracker = null;
    }
    
    /// <summary>
    /// As if it were awake, but is needed to ensure that dependencies that help populate exist already such as customisations pulling from the creation menu
    /// </summary>
    IEnumerator Start()
    {
        //Wait for customisations to be configured
        while (_unit.AssociatedRoundParticipant == null || _unit.Customisation.Initialised == false)
        {
            yield return null;
        }
        
        //Set up the instace of material for the character, as all used material are instances, but variables by default instances of the same instant (so tongure can be distinct from mouth, so the vaccine can work
        _characterSkinMaterialInstance = new Material(_unit.ActiveCharacterSkinRenderer.material);
        while(_characterSkinMaterialInstance == null)
        {
            yield return null;
        }
        _unit.ActiveCharacterSkinRenderer.material = _characterSkinMaterialInstance;
        foreach (var renderer in _noseRenderers)
        {
            renderer.material = _characterSkinMaterialInstance;
        }
        _earLSkinMeshRenderer.material = _characterSkinMaterialInstance;
        _earRSkinMeshRenderer.material = _characterSkinMaterialInstance;

        foreach (SkinnedMeshRenderer nail in _fingerNails)
        {
            nail.material = _characterSkinMaterialInstance;
        }

        // Both eyes share one instance, so eye effects and the pupil always match between them.
        _eyeMaterialInstance = new Material(_eyeLSkinMeshRenderer.material);
        _eyeRSkinMeshRenderer.material = _eyeMaterialInstance;
        _eyeLSkinMeshRenderer.material = _eyeMaterialInstance;

        // Teeth share the tongue instance, which keeps mouth edits apart from the skin instance.
        _tongueMaterialInstance= new Material(_tongueSkinMeshRenderer.material);
        _tongueSkinMeshRenderer.material = _tongueMaterialInstance;

        foreach (var teethSkinMeshRenderer in _teethSkinMeshRenderers)
        {
            teethSkinMeshRenderer.material = _tongueMaterialInstance;
        }
        
        //Manually track the vaccine
        VaccineEffectTracker = new NetworkVariableTracker(this, _vaccineBlend, 0f,0f, new FloatRange(0f, _maxBlendAmount), new FloatRange(0, 1), _characterSkinMaterialInstance, "_Purple_Vaccine_Juice_Blend",.1f, t => SetFloatVariable(ref PlayerRunStats.VaccineBlend, t));
        
        //Randomly tracked variables
        _randomlyAffectedNetworkVariables = new List<NetworkVariableTracker>()
        {
            new NetworkVariableTracker(this,_grossBlend,.1f, .01f * _increasePercentage,new FloatRange(0, _maxBlendAmount),new FloatRange(0, 1), _characterSkinMaterialInstance, "_Gross_01_Blend", .3f,t=>SetFloatVariable(ref PlayerRunStats.GrossBlend,t)),
            new NetworkVariableTracker(this,_veinsBlend,.1f, .01f * _increasePercentage,new FloatRange(0, _maxBlendAmount),new FloatRange(0, 1), _characterSkinMaterialInstance, "_Veins_Blend", .3f,t=>SetFloatVariable(ref PlayerRunStats.VeinsBlend,t)),
            new NetworkVariableTracker(this,_sickPaleBlend,.1f, .01f * _increasePercentage,new FloatRange(0, _maxBlendAmount),new FloatRange(0, 1), _characterSkinMaterialInstance, "_SickPale_Blend", .3f,t=>SetFloatVariable(ref PlayerRunStats.SickPaleBlend,t)),
            new NetworkVariableTracker(this,_skinFlareBlend,.1f, .01f * _increasePercentage,new FloatRange(0, _maxBlendAmount),new FloatRange(0, 1), _characterSkinMaterialInstance, "_Skin_Flare_Blend", .3f,t=>SetFloatVariable(ref PlayerRunStats.SkinFlareBlend,t)),
            new NetworkVariableTracker(this,_poxBlend,.1f, .01f * _increasePercentage,new FloatRange(0, _maxBlendAmount),new FloatRange(0, 1), _characterSkinMaterialInstance, "_Pox_Blend", .3f,t=>SetFloatVariable(ref PlayerRunStats.PoxBlend,t)),
            new NetworkVariableTracker(this,_rashBlend,.1f, .01f * _increasePercentage,new FloatRange(0, _maxBlendAmount),new FloatRange(0, 1), _characterSkinMaterialInstance, "_Rash_Blend", .3f,t=>SetFloatVariable(ref PlayerRunStats.RashBlend,t)),
            new NetworkVariableTracker(this,_moldBlend,.1f, .01f * _increasePercentage,new FloatRange(0, _maxBlendAmount),new FloatRange(0, 1), _characterSkinMaterialInstance, "_Mold_Blend", .3f,t=>SetFloatVariable(ref PlayerRunStats.MoldBlend,t)),
            new NetworkVariableTracker(this,_mouthWartsBlend,.1f, .01f * _increasePercentage,new FloatRange(0, _maxBlendAmount),new FloatRange(0, 1), _characterSkinMaterialInstance, "_MouthWarts_Blend", .3f,t=>SetFloatVariable(ref PlayerRunStats.MouthWartsBlend,t)),
            new NetworkVariableTracker(this,_eyeSkinRedBlend,.1f, .01f * _increasePercentage,new FloatRange(0, _maxBlendAmount),new FloatRange(0, 1), _characterSkinMaterialInstance, "_EyeSkin_Red_Blend", .3f,t=>SetFloatVariable(ref PlayerRunStats.EyeSkinRedBlend,t)),
            new NetworkVariableTracker(this,_eyeSkinCrackNormalBlend,.1f, .01f * _increasePercentage,new FloatRange(0, _maxBlendAmount),new FloatRange(0, 1), _characterSkinMaterialInstance, "_EyeSkin_Crack_Normal", .3f,t=>SetFloatVariable(ref PlayerRunStats.EyeSkinCrackNormalBlend,t)),
            new NetworkVariableTracker(this,_greenBruises,.1f, .01f * _increasePercentage,new FloatRange(0, _maxBlendAmount),new FloatRange(0, 1), _characterSkinMaterialInstance, "_Green_Bruises", .3f,t=>SetFloatVariable(ref PlayerRunStats.GreenBruises,t)),
            new NetworkVariableTracker(this,_sweatyBlend,.1f, .01f * _increasePercentage,new FloatRange(0, _maxBlendAmount),new FloatRange(0, 1), _characterSkinMaterialInstance, "_Sweaty_Blend", .3f,t=>SetFloatVariable(ref PlayerRunStats.SweatyBlend,t)),
            new NetworkVariableTracker(this,_normalAmplifier,.1f, .01f * _increasePercentage,new FloatRange(0, _maxBlendAmount),new FloatRange(0, 1), _characterSkinMaterialInstance, "_Normal_Strength_Blend", .3f,t=>SetFloatVariable(ref PlayerRunStats.NormalAmplifier,t)),
            
            new NetworkVariableTracker(this,_eyeSickBlend,.16f, .0f,new FloatRange(.1f, .2f),new FloatRange(0, 1), _eyeMaterialInstance, "_Sick_Blend", .3f,t=>SetFloatVariable(ref PlayerRunStats.EyeSickBlend,t)),
            new NetworkVariableTracker(this,_eyeBloodShotBlend,.18f, .0f,new FloatRange(0f, .2f),new FloatRange(0, 1), _eyeMaterialInstance, "_BloodShot_Blend", .3f,t=>SetFloatVariable(ref PlayerRunStats.EyeBloodShotBlend,t)),
            new NetworkVariableTracker(this,_eyeVeinsBlend,.2f, .0f,new FloatRange(.1f, .2f),new FloatRange(0, 1), _eyeMaterialInstance, "_Veins_Blend", .3f,t=>SetFloatVariable(ref PlayerRunStats.EyeVeinsBlend,t)),
            new NetworkVariableTracker(this,_candyBlend,.18f, .0f,new FloatRange(.1f, .2f),new FloatRange(0, 1), _eyeMaterialInstance, "_CandyEyes_Blend", .3f,t=>SetFloatVariable(ref PlayerRunStats.EyeCandyBlend,t)),
            new NetworkVariableTracker(this,_eyeWormsBlend,.18f, .0f,new FloatRange(.1f, .2f),new FloatRange(0, 1), _eyeMaterialInstance, "_Eye_Worms_Blend", .3f,t=>SetFloatVariable(ref PlayerRunStats.EyeWormsBlend,t)),
            new NetworkVariableTracker(this,_eyeCataractBlend,.16f, .0f,new FloatRange(0f, .2f),new FloatRange(0, 1), _eyeMaterialInstance, "_Cataract_Blend", .3f,t=>SetFloatVariable(ref PlayerRunStats.EyeCataractBlend,t)),
            
            new NetworkVariableTracker(this,_mouthBaseMapBlend,.18f, .0f,new FloatRange(0f, .2f),new FloatRange(0, 1), _tongueMaterialInstance, "_DetailAlbedoMapScale", .3f,t=>SetFloatVariable(ref PlayerRunStats.MouthBaseMapBlend,t)),
            new NetworkVariableTracker(this,_mouthNormalMapBlend,.18f, .0f,new FloatRange(0f, .2f),new FloatRange(0, 75), _tongueMaterialInstance, "_DetailNormalMapScale", .3f,t=>SetFloatVariable(ref PlayerRunStats.MouthNormalMapBlend,t)),
            
            new NetworkVariableTracker(this,_unitBlendWeights,.11f,new FloatRange(0, 35),new FloatRange(0,100),_unit.ActiveCharacterSkinRenderer,1f,t=>SetListVariable(ref PlayerRunStats.UnitBlendWeights,t)),
            new NetworkVariableTracker(this,_eyeRBlendWeights,.18f,new FloatRange(10, 30),new FloatRange(0,100),_eyeRSkinMeshRenderer,1f,t=>SetListVariable(ref PlayerRunStats.EyeRBlendWeights,t)),
            new NetworkVariableTracker(this,_eyeLBlendWeights,.18f,new FloatRange(10, 30),new FloatRange(0,100),_eyeLSkinMeshRenderer,1f,t=>SetListVariable(ref PlayerRunStats.EyeLBlendWeights,t)),
        };
        // The trackers now show the restored values: the owner records later changes in the run stats again.
        if (_unit.IsOwner) _setCharacterMorphsAtStart = false;
    }
    /// <summary>
    /// As if it was awake, but when the local player is ready (not possible before this point)
    /// called on menu creator close
    /// </summary>
    public void InitialiseOnceAsOwnerReady()
    {
        // Only the owner may write these network variables. The lists below are only appended to,
        // never cleared, so this must run once per spawn; a second call would double every list.
        if (_unit.IsOwner)
        {
            Debug.Log("[CHARACTERMORPHS] - " + (_unit.AssociatedRoundParticipant.AssociatedPlayer?.PlayerName ?? "AI") + " InitialiseOnceAsOwnerReady");
            //Populate values
            
            //These values chosen and assigned at runtime, but will be used from previous choices if set
            //Could move this to be into the runstats but these values could only be used for the cosmetic purposes
            _maskNumber.Value = Random.Range(1, 4);
            // Needs at least one normal map, because the change handler indexes
            // _eyeSkinDeformationNormalMaps with this value. The int overload excludes the
            // maximum, so the result stays below Count.
            _eyeSkinNormalMapIndex.Value = Random.Range(0, _eyeSkinDeformationNormalMaps.Count);

            //Hide the 'larger' bumps on the head, not sure if still neceesay mostly everything is lerped from the set amounts to 0
            foreach (Bump bump in Bumps.Where(b=>b.IsHeadBump))
            {
                bump.gameObject.SetActive(false);
            }

            //Set number of booleans for teeth
            foreach (var tooth in Teeth)
            {
                _activeTeethList.Add(true);
            }

            //Set number of floats for bumps
            foreach (Bump bump in Bumps)
            {
                // Bumps start at scale 0; IncreaseRandomBump grows them later.
                _bumpScales.Add(0f);
            }

            //Sent number of booleans for finger nails
            foreach (FingerNail fingerNail in FingerNails)
            {
                _activeFingerNailsList.Add(true);
            }

            //Populate number of eyes tracked for activation
            for (int i = 0; i < 2; i++)
            {
                // Entry 0 is the left eye and entry 1 the right, matching SetEyeIndexState and
                // OnEyesListChanged.
                _activeEyes.Add(true);
            }

            //Populate all connnected blendshapes, and at default values
            for (int i = 0; i < _eyeLSkinMeshRenderer.sharedMesh.blendShapeCount; i++)
            {
                // One weight per blend shape, so list indices line up with blend shape indices in
                // LerpBlendShape.
                _eyeLBlendWeights.Add(0f);
            }
            for (int i = 0; i < _eyeRSkinMeshRenderer.sharedMesh.blendShapeCount; i++)
            {
                _eyeRBlendWeights.Add(0f);
            }
            for (int i = 0; i < _unit.ActiveCharacterSkinRenderer.sharedMesh.blendShapeCount; i++)
            {
                _unitBlendWeights.Add(0f);
            }
            
            // In restore mode, everything filled above is replaced, because each list is cleared
            // and refilled from run stats. Otherwise, the new mask and normal map choices are
            // recorded here, since no tracker records them.
            if (_setCharacterMorphsAtStart)
            {
                SetCharacterMorphsBasedOnPlayerRunStats();
            }
            else
            {
                PlayerRunStats.MaskNumber = _maskNumber.Value;
                PlayerRunStats.EyeSkinNormalMapIndex = _eyeSkinNormalMapIndex.Value;
            }
        }
    }

    /// <summary>
    /// To allow for persistence between rounds, set the morphs to be the same as they were based on runtsats
    /// </summary>
    public void SetCharacterMorphsBasedOnPlayerRunStats()
    {
        Debug.Log("[CHARACTERMORPHS] - Setting morphs based on runstats");
        _maskNumber.Value = PlayerRunStats.MaskNumber;
        _eyeSkinNormalMapIndex.Value = PlayerRunStats.EyeSkinNormalMapIndex;

        _vaccineBlend.Value = PlayerRunStats.VaccineBlend;
        
        _grossBlend.Value = PlayerRunStats.GrossBlend;
        _veinsBlend.Value = PlayerRunStats.VeinsBlend;
        _sickPaleBlend.Value = PlayerRunStats.SickPaleBlend ;
        _skinFlareBlend.Value = PlayerRunStats.SkinFlareBlend;
        _poxBlend.Value = PlayerRunStats.PoxBlend;
        _rashBlend.Value = PlayerRunStats.RashBlend;
        _moldBlend.Value = PlayerRunStats.MoldBlend;
        _mouthWartsBlend.Value = PlayerRunStats.MouthWartsBlend;
        _eyeSkinRedBlend.Value = PlayerRunStats.EyeSkinRedBlend;
        _eyeSkinCrackNormalBlend.Value = PlayerRunStats.EyeSkinCrackNormalBlend;
        _greenBruises.Value = PlayerRunStats.GreenBruises;
        _sweatyBlend.Value = PlayerRunStats.SweatyBlend;
        _normalAmplifier.Value = PlayerRunStats.NormalAmplifier;
        _eyeSickBlend.Value = PlayerRunStats.EyeSickBlend;
        _eyeBloodShotBlend.Value = PlayerRunStats.EyeBloodShotBlend;
        _eyeVeinsBlend.Value = PlayerRunStats.EyeVeinsBlend;
        _candyBlend.Value = PlayerRunStats.EyeCandyBlend;
        _eyeWormsBlend.Value = PlayerRunStats.EyeWormsBlend;
        _eyeCataractBlend.Value = PlayerRunStats.EyeCataractBlend;
        _eyePupilSelection.Value = PlayerRunStats.PupilSelectionNumber;
        
        // On the owner, Clear and each Add raise a list change, and every change reapplies the
        // whole list. A restore therefore reapplies the list once per entry.
        _eyeRBlendWeights.Clear();
        foreach (var weight in PlayerRunStats.EyeRBlendWeights)
        {
            _eyeRBlendWeights.Add(weight);
        }
        
        _eyeLBlendWeights.Clear();
        foreach (var weight in PlayerRunStats.EyeLBlendWeights)
        {
            _eyeLBlendWeights.Add(weight);
        }

        _unitBlendWeights.Clear();
        foreach (var weight in PlayerRunStats.UnitBlendWeights)
        {
            _unitBlendWeights.Add(weight);
        }

        _activeTeethList.Clear();
        foreach (var tooth in PlayerRunStats.ActiveTeeth)
        {
            _activeTeethList.Add(tooth);
        }
        
        _activeFingerNailsList.Clear();
        foreach (var nail in PlayerRunStats.ActiveFingerNails)
        {
            _activeFingerNailsList.Add(nail);
        }

        _activeEyes.Clear();
        foreach (var eye in PlayerRunStats.ActiveEyes)
        {
            _activeEyes.Add(eye);
        }
        
        _bumpScales.Clear();
        foreach (var bump in PlayerRunStats.BumpScales)
        {
            _bumpScales.Add(bump);
        }
    }
    //--------------------------------------------------------------------------------------------------------------//
    //FUNCTIONS CALLED FROM OUTSIDE ABOVE-------------------------------------    FUNCTIONS CALLED INTERNALLY BELOW --------------------------------
    //--------------------------------------------------------------------------------------------------------------//
    /// <summary>
    /// needed to properly sitribute the usage of rpc's, as they get sent before the object can get 'changed' by the mind master, so this adds validation
    /// </summary>
    public void RandomlyChangeCharacters()
    {
        //If it was randomised, it was called on owner so wont reach remotely
        if (_unit.IsOwner)
        {
            ChangeCharacterValuesAsOwner();
        }
    }
    public void SetToothRemoved(Tooth toothToTryRemove)
    {
        if (_unit.IsOwner)
        {
            // IndexOf returns -1 for a tooth that is not in Teeth. The range check also covers the
            // list before the owner has populated it.
            int indexOfTooth = Array.IndexOf(Teeth, toothToTryRemove);
            if (indexOfTooth >= 0 && indexOfTooth < _activeTeethList.Count)
            {
                _activeTeethList[indexOfTooth] = false;
            }
        }
    }
    public void IncreaseRandomBump(float amount)
    {
        if (_unit.IsOwner)
        {
            //Quick validation check
            if (_bumpScales.Count == 0) { return; }
            
            int randomBumpIndex = Random.Range(0, _bumpScales.Count);
            // There is no clamp here. The amount goes to one uniformly chosen bump and may be
            // negative.
            _bumpScales[randomBumpIndex] += amount;
        }
    }
    
    /// <summary>
    /// toggles the eye indexed to hide or show it
    /// </summary>
    public void SetEyeIndexState(int eyeIndex, bool isActive)
    {
        // The renderer is toggled at once on whichever peer calls this. Only the owner writes the
        // synced list, and other peers then follow it through OnEyesListChanged. Indices other
        // than 0 and 1 change no renderer.
        if (eyeIndex == 0) //Left
        {
            _eyeLSkinMeshRenderer.enabled = isActive;
        }
        else if (eyeIndex == 1) //Right
        {
            _eyeRSkinMeshRenderer.enabled = isActive;
        }

        if (_unit.IsOwner)
        {
            if (eyeIndex >= 0 && eyeIndex < _activeEyes.Count)
            {
                _activeEyes[eyeIndex] = isActive;
            }
        }
    }
    /// <summary>
    /// Called via rpc, actual implementation of RandomizeCharacters
    /// </summary>
    void ChangeCharacterValuesAsOwner()
    {
        //In case something was messed up before, this will fix the issue
        if (_unit.ActiveCharacterSkinRenderer.material != _characterSkinMaterialInstance)
        {
            _unit.ActiveCharacterSkinRenderer.material = _characterSkinMaterialInstance;
        }
        
        //Attempt to randomly change every variable by a small amount
        foreach (NetworkVariableTracker networkVariable in _randomlyAffectedNetworkVariables)
        {
            networkVariable.TryIncreaseValue();
        }
        
        //As per chance, change pupil
        if (Random.value <= .18f)
        {
            // The int maximum is exclusive, so the pupil is 1 to 6.
            _eyePupilSelection.Value = Random.Range(1, 7);
            //Apparently its because nothing ever changed it before, and it shouldnt set the runstats if so, may need refactor
            if (_unit.AssociatedRoundParticipant.IsLocalParticipant)
            {
                PlayerRunStats.PupilSelectionNumber = _eyePupilSelection.Value;
            }
        }
        
        //Recount the runstat for side effects
        if (_unit.AssociatedRoundParticipant.IsLocalParticipant)
        {
            float sideEffects = 0;
            // Only the trackers in this list count. The vaccine tracker is kept outside it, so it
            // never adds to SideEffects and is never rolled here.
            foreach (var networkTracker in _randomlyAffectedNetworkVariables)
            {
                sideEffects += networkTracker.SideEffectStatValue;
            }
            // Mathf.RoundToInt rounds halves to the even integer, so 2.5 becomes 2. For example,
            // 13 skin effects at .3 each sum to 3.9, and one blend-shape list holding 50 and 50
            // adds 1.0, giving 4.9, which rounds to 5.
            PlayerRunStats.SideEffects = Mathf.RoundToInt(sideEffects);
        }
    }
    /// <summary>
    /// Check if should set these runstat variables from initialisation, otherwise would overwrite
    /// </summary>
    void SetFloatVariable(ref float varToSet, NetworkVariableTracker tracker)
    {
        // Only the local player's seat writes the run stats (here and in SetListVariable): in single player the host
        // owns the AI's seat too.
        if (!_setCharacterMorphsAtStart && _unit.AssociatedRoundParticipant.IsLocalParticipant)
        {
            // Skipped while _setCharacterMorphsAtStart is set. Each tracker constructor fires this
            // callback with the value currently synced, which is still the default until the run
            // stats are restored, so writing here in that mode would overwrite the saved values
            // before SetCharacterMorphsBasedOnPlayerRunStats reads them.
            varToSet = tracker.NetworkVariable.Value;;
        }
    }
    /// <summary>
    /// Check if should set these runstat variables from initialisation, otherwise would overwrite
    /// </summary>
    void SetListVariable(ref List<float> varToSet, NetworkVariableTracker tracker)
    {
        if (!_setCharacterMorphsAtStart && _unit.AssociatedRoundParticipant.IsLocalParticipant)
        {
            // The run-stat list grows to the network list length but is never shortened. With 3
            // entries here and 5 stored, the first 3 are overwritten and the last 2 stored values
            // stay.
            varToSet ??= new List<float>();
            
            for (int i = 0; i < tracker.NetworkList.Count; i++)
            {
                if (varToSet.Count <= i) //Add on if required
                {
                    varToSet.Add(0f);   
                }
                // Copies the current network values over the stored ones index by index.
                varToSet[i] = tracker.NetworkList[i];
            }
        }
    }
    /// <summary>
    /// Wait for the skin material instance to exist (may not exist at time of assignment), then run the action
    /// </summary>
    private IEnumerator WaitUntilSkinMaterialInstanceExists(UnityAction actionToPerform)
    {
        while (_characterSkinMaterialInstance == null)
        {
            yield return null;
        }

        actionToPerform?.Invoke();
    }
    private void DebugRandomlyApplySideEffectFromAnyClient()
    {
        RandomlyApplySideEffectViaOwnerRPC();
    }
    /// <summary>
    /// Currently cant find an existing actual using of this rpc, but it was suppposed to allow any client to run the RandomisedCharacter
    /// </summary>
    [Rpc(SendTo.Owner)]
    void RandomlyApplySideEffectViaOwnerRPC()
    {
        // The RPC runs on the owner, so the owner check in RandomlyChangeCharacters passes.
        RandomlyChangeCharacters();
    }
    
    /// <summary>
    /// Network variable update function, sets the skin material
    /// </summary>
    private void OnMaskNumberChanged(int oldValue, int newValue)
    {
        // Mask and normal map values can arrive before Start has built the skin instance, so the
        // write waits for it.
        StartCoroutine(WaitUntilSkinMaterialInstanceExists(delegate { _characterSkinMaterialInstance.SetFloat("_Mask_Number", newValue);}));
    }
    /// <summary>
    /// Network variable update function, sets the skin material
    /// </summary>
    private void OnEyeSkinNormalMapIndexChanged(int oldValue, int newValue)
    {
        // newValue must be a valid index into _eyeSkinDeformationNormalMaps.
        StartCoroutine(WaitUntilSkinMaterialInstanceExists(delegate { _characterSkinMaterialInstance.SetTexture("_Eye_Skin_Deformation_Normal_Map", _eyeSkinDeformationNormalMaps[newValue]);}));
    }
    /// <summary>
    /// Changes the visibility of the referenced tooth, and reset the active teeth for the runstat should it be the owner
    /// </summary>
    private void OnTeethListChanged()
    {
        for (int i = 0; i < _activeTeethList.Count; i++)
        {
           // Guards against a restored list that is longer than the Teeth array found in Awake.
           if (i < Teeth.Length && Teeth[i] != null)
           {
               Teeth[i].SetToothVisible(_activeTeethList[i]);
           }
        }
        
        // Run stats mirror the whole list on every change. This is skipped in restore mode for the
        // same reason as in SetFloatVariable.
        if (_unit.IsOwner && !_setCharacterMorphsAtStart)
        {
            PlayerRunStats.ActiveTeeth.Clear();
            foreach (var tooth in _activeTeethList)
            {
                PlayerRunStats.ActiveTeeth.Add(tooth);
            }
        }
    }
    /// <summary>
    /// Changes the visibility of the referenced nail, and reset the active nails for the runstat should it be the owner
    /// </summary>
    private void OnFingerNailsListChanged()
    {
        for (int i = 0; i < _activeFingerNailsList.Count; i++)
        {
            if (i < FingerNails.Length && FingerNails[i] != null)
            {
                FingerNails[i].SetNailActive(_activeFingerNailsList[i]);
            }
        }
        
        if (_unit.IsOwner && !_setCharacterMorphsAtStart)
        {
            PlayerRunStats.ActiveFingerNails.Clear();
            foreach (var nail in _activeFingerNailsList)
            {
                PlayerRunStats.ActiveFingerNails.Add(nail);
            }
        }
    }
    /// <summary>
    /// Changes the visibility of the referenced eye, and resets the active eyes for the runstat
    /// </summary>
    private void OnEyesListChanged()
    {
        for (int i = 0; i < _activeEyes.Count; i++)
        {
            if (i == 0) //Left
            {
                _eyeLSkinMeshRenderer.enabled = _activeEyes[i];
            }
            else if (i == 1) //Right
            {
                _eyeRSkinMeshRenderer.enabled = _activeEyes[i];
            }
        }
        
        if (_unit.IsOwner && !_setCharacterMorphsAtStart)
        {
            PlayerRunStats.ActiveEyes.Clear();
            foreach (var eye in _activeEyes)
            {
                PlayerRunStats.ActiveEyes.Add(eye);
            }
        }
    }
    /// <summary>
    /// Lerps the referenced bump, and resets the active bumps for the runstat
    /// </summary>
    private void OnBumpsListChanged()
    {
        for (int i = 0; i < _bumpScales.Count; i++)
        {
            // The scale is passed on as a target; bumps beyond the list length keep their current
            // state.
            if (i < Bumps.Length && Bumps[i] != null)
            {
                Bumps[i].SetTargetScale(_bumpScales[i]);
            }
        }

        if (_unit.IsOwner && !_setCharacterMorphsAtStart)
        {
            PlayerRunStats.BumpScales.Clear();
            foreach (var bump in _bumpScales)
            {
                PlayerRunStats.BumpScales.Add(bump);
            }
        }
    }
    /// <summary>
    /// Rolls the eyes up and changes the pupil, then rolls them back down.
    /// </summary>
    void OnEyePupilSelectionChanged(int previousValue, int newValue)
    {
        // A new selection reuses the same routine slot, so the latest value is the one applied.
        RoutineUtils.Assign(this, ref _eyeRollPupilSwitchRoutine, RollBackEyesAndSwitchPupil(newValue));
        StartCoroutine(_eyeRollPupilSwitchRoutine);
    }
    /// <summary>
    /// Rolls the eyes up and changes the pupil, then rolls them back down. Uses animation straight on animator as it doesnt currently have way to do so.
    /// </summary>
    /// <param name="newValue">the pupil to set to</param>
    /// <returns>the routine</returns>
    IEnumerator RollBackEyesAndSwitchPupil(int newValue)
    {
        _unit.CharacterAnimator.SetBool("EyeRollOverride", true);
        yield return new WaitForSeconds(.5f);
        // The pupil is swapped half a second into the roll, while the eyes are turned away, and
        // the roll ends 0.2 s later.
        _eyeMaterialInstance.SetFloat("_Pupil_Selection_Number", newValue);
        yield return new WaitForSeconds(.2f);
        _unit.CharacterAnimator.SetBool("EyeRollOverride", false);
    }
    /// <summary>
    /// Takes each individual morphs value and prepares a readable string
    /// </summary>
    private void ReportAllRandomValues()
    {
        string report = $"Random Value Report:";
        foreach (NetworkVariableTracker networkVariableTracker in _randomlyAffectedNetworkVariables)
        {
            if (networkVariableTracker.NetworkVariable != null)
            {
                report += $"\n\tVariable {networkVariableTracker.VariableName}: {networkVariableTracker.NetworkVariable.Value}";
            }
            else if(networkVariableTracker.NetworkList != null)
            {
                report += $"\n\tList {networkVariableTracker.VariableName}: ";
                for (int i = 0; i < networkVariableTracker.NetworkList.Count; i++)
                {
                    report += $"\n\t\t{i}: {networkVariableTracker.NetworkList[i]}, ";
                }
            }
        }
        Debug.Log(report);
    }
}
