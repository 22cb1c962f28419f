/*
 * Holds one run's player statistics and character-appearance values as static fields. Any code can
 * read or write them without a reference, and they keep their values across scene loads. The
 * component itself only resets them. Start clears everything when the active scene is the
 * configured main scene, and ResetPlayerRunStats can also be called on the singleton at any other
 * time. Because every value is static, all instances of the component share the same data.
 */
using System;
using System.Collections.Generic;
using Framework;
using Unity.Cinemachine;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

/// <summary>
/// Really a POD with a few utility functions. Can't be stored in a persistant manager since individual statistics need to be set when called.
/// Functions currently stored in places that need them, but might be worth putting in a single location
/// </summary>

public class PlayerRunStats : SingletonBehaviour<PlayerRunStats>
{
    // Choice Statistics
    public static int PillsTaken;
    public static int ToleranceLost;
    public static int RoundsSurvived;
    public static int PillQuestsCompleted;
    public static int SideEffects;
    public static int UnluckyChoices;

    /// <summary>
    /// Start compares this scene against the active one by SceneName only.
    /// </summary>
    [SerializeField] private SceneReference _mainScene;
    
    /// <summary>
    /// Because the check is by name, entering the main scene by any route, including reloading it,
    /// starts the run from reset statistics.
    /// </summary>
    void Start()
    {
        if (SceneManager.GetActiveScene().name == _mainScene.SceneName)
        {
            ResetPlayerRunStats();
        }
    }

    /// <summary>
    /// Returns every static field in the class to its starting value. All of them go to zero or
    /// empty except MaskNumber, which resets to 1.
    /// </summary>
    public void ResetPlayerRunStats()
    {
        // Body Customisation Statistics
        VaccineBlend = 0f;
        
        // Life Statistics
        PillsTaken = 0;
        ToleranceLost = 0;
        RoundsSurvived = 0;
        PillQuestsCompleted = 0;
        SideEffects = 0;
        UnluckyChoices = 0;

        // Animation Statistics
        MaskNumber = 1;
        EyeSkinNormalMapIndex = 0;
        GrossBlend = 0f;
        VeinsBlend = 0f;
        // The int literal converts to 0f, the same as the float resets around it.
        SickPaleBlend = 0;
        SkinFlareBlend = 0f;
        PoxBlend = 0f;
        RashBlend = 0f;
        MoldBlend = 0f;
        MouthWartsBlend = 0f;
        EyeSkinRedBlend = 0f;
        EyeSkinCrackNormalBlend = 0f;
        GreenBruises = 0f;
        SweatyBlend = 0f;
        NormalAmplifier = 0f;
        EyeSickBlend = 0f;
        EyeBloodShotBlend = 0f;
        EyeVeinsBlend = 0f;
        EyeCandyBlend = 0f;
        EyeWormsBlend = 0f;
        EyeCataractBlend = 0f;
        PupilSelectionNumber = 0;
        MouthBaseMapBlend = 0f;
        MouthNormalMapBlend = 0f;

        
        // Customisation List Clearing
        UnitBlendWeights.Clear();
        EyeRBlendWeights.Clear();
        EyeLBlendWeights.Clear();
        ActiveTeeth.Clear();
        ActiveFingerNails.Clear();
        ActiveEyes.Clear();
        BumpScales.Clear();
        CustomisationMaterialIndices.Clear();
        CustomisationBlendShapeValues.Clear();
        CustomisationObjectIndices.Clear();
    }
    
    #region Saved Data Lists

    public static List<float> UnitBlendWeights = new List<float>();
    public static List<float> EyeRBlendWeights = new List<float>();
    public static List<float> EyeLBlendWeights = new List<float>();
    public static List<bool> ActiveTeeth = new List<bool>();
    public static List<bool> ActiveFingerNails = new List<bool>();
    public static List<bool> ActiveEyes = new List<bool>();
    public static List<float> BumpScales = new List<float>();
    public static List<int> CustomisationMaterialIndices = new List<int>();
    /// <summary>
    /// Holds one inner list per entry. Clearing the outer list drops the inner lists rather than
    /// emptying each one.
    /// </summary>
    public static List<List<float>> CustomisationBlendShapeValues = new List<List<float>>();
    public static List<int> CustomisationObjectIndices = new List<int>();
    
    #endregion
    
    #region Animation Statistics 
    
    // Mask
    public static int MaskNumber;
    
    // Skin
    public static int EyeSkinNormalMapIndex;
    public static float VaccineBlend;
    public static float GrossBlend;
    public static float VeinsBlend;
    public static float SickPaleBlend;
    public static float SkinFlareBlend;
    public static float PoxBlend;
    public static float RashBlend;
    public static float MoldBlend;
    public static float MouthWartsBlend;
    public static float EyeSkinRedBlend;
    public static float EyeSkinCrackNormalBlend;
    public static float GreenBruises;
    public static float SweatyBlend;
    public static float NormalAmplifier;
    public static float EyeSickBlend;
    public static float EyeBloodShotBlend;
    public static float EyeVeinsBlend;
    public static float EyeCandyBlend;
    public static float EyeWormsBlend;
    public static float EyeCataractBlend;
    
    // Eyes
    public static int PupilSelectionNumber;
    
    // Mouth
    public static float MouthBaseMapBlend;
    public static float MouthNormalMapBlend;

    #endregion
}
