/*
 * Drives screen effects by writing float properties on one shared full-screen material, and plays
 * MMF_Player feedbacks for death and eyelids. Callers change a named FullScreenEffect only through
 * AffectFullScreenEffect, which sets its target, rates and direction. Update then moves the
 * current amount, clamps it to the range and pushes it to the material every frame. DeathVolume
 * and CloseEyelidsFeedback are coroutines the caller must start; the latter ends by loading the
 * next scene. HeartbeatVolume runs its own coroutine on _HeartBeat, outside the effect list.
 */
using Framework;
using System.Collections;
using System.Collections.Generic;
using MoreMountains.Feedbacks;
using SoundManager;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using UnityEngine.Serialization;

public class PostProcessingManager : SingletonBehaviour<PostProcessingManager>
{
    [SerializeField] private MMF_Player _deathFeedback;
    [SerializeField] private MMF_Player _lastDeathFeedback;
    [SerializeField] private SceneReference _loseScene;
    [SerializeField] private EffectSoundBank _deathRingSound;
    private EffectSoundInstance _deathRingInstance = null;

    [SerializeField] private MMF_Player _closeEyelidsFeedback;
    [SerializeField] private MMF_Player _openEyelidsFeedback;
    [SerializeField] private SceneReference _nextScene;
    
    [SerializeField] private Material _fullScreenEffectMaterial;

    [SerializeField] private List<FullScreenEffect> _fullScreenEffects = new List<FullScreenEffect>();
    
    /// <summary>
    /// Per-effect state, set in the inspector and by AffectFullScreenEffect. fullScreenEffectName
    /// must match a float property on the material. The ramp and decay amounts are units per
    /// second.
    /// </summary>
    [System.Serializable]
    public class FullScreenEffect
    {
        public string fullScreenEffectName;
        public float targetAmount;
        public float currentAmount;
        public float fullScreenRampAmount;
        public float fullScreenDecayAmount;
        public FloatRange amountRange;
        public bool isIncreasing;
    }

    public bool EyelidsAreClosed { get; private set; }

    private void Start()
    {
        ResetFullScreenEffect();
    }

    void Update()
    {
        // Example with amountRange 0 to 1, current 0, and a call to IncreaseVeins. Target becomes
        // 1, and current climbs at 1.5 per second, reaching 1 in about 0.67 s. The Max clamp then
        // zeroes the ramp, and the next frame snaps current onto target and switches to decay.
        // Target and current then fall together at 0.25 per second, reaching 0 after about 4 s. At
        // that point the Min clamp zeroes the decay and the effect rests.
        foreach (var effect in _fullScreenEffects)
        {
            if (effect.isIncreasing)
            {
                if (effect.targetAmount > effect.currentAmount && effect.fullScreenRampAmount > 0)
                {
                    effect.currentAmount += (effect.fullScreenRampAmount * Time.deltaTime);
                }
                else
                {
                    // Snaps any overshoot from the last frame step back onto the target, and a
                    // zero ramp straight onto it.
                    effect.currentAmount = effect.targetAmount;
                    effect.isIncreasing = false;
                }
            }
            else if(!effect.isIncreasing)
            {
                // If value is decreasing, target amount is decreasing down to 0, but current is still ramping back up
                effect.targetAmount -= (effect.fullScreenDecayAmount * Time.deltaTime);

                // When current is below target, current holds steady while the decaying target
                // comes down to meet it, and only then do both fall.
                if (effect.targetAmount <= effect.currentAmount)
                {
                    // But if target amount is below current amount, the decrease current amount instead of target
                    effect.currentAmount -= (effect.fullScreenDecayAmount * Time.deltaTime);
                }
            }
            
            // Reaching Min zeroes the decay rate and reaching Max zeroes the ramp rate. A finished
            // effect therefore stays put until AffectFullScreenEffect supplies new rates.
            if (effect.currentAmount <= effect.amountRange.Min)
            {
                effect.fullScreenDecayAmount = 0;
                effect.currentAmount = effect.amountRange.Min;
            }

            if (effect.currentAmount >= effect.amountRange.Max)
            {
                effect.currentAmount = effect.amountRange.Max;
                effect.fullScreenRampAmount = 0;
            }

            if (effect.targetAmount <= effect.amountRange.Min)
            {
                effect.targetAmount = effect.amountRange.Min;
            }

            if (effect.targetAmount >= effect.amountRange.Max)
            {
                effect.targetAmount = effect.amountRange.Max;
            }

            _fullScreenEffectMaterial.SetFloat(effect.fullScreenEffectName, effect.currentAmount);
        }
    }

    /// <summary>
    /// A last death closes the eyelids and waits a fixed 1.5 s. Otherwise, when fallDown is set,
    /// the death feedback's pause step is set to eyesClosedTime and the routine waits for the whole
    /// feedback to finish. With neither, the routine ends at once.
    /// </summary>
    public IEnumerator DeathVolume(bool isLastDeath, bool fallDown = true, float eyesClosedTime = 2.0f)
    {
        if (isLastDeath)
        {
            EyelidsAreClosed = true;
            _lastDeathFeedback.PlayFeedbacks();

            // Wait for the eyelids to close, calculating the length would match the feedback to the fallover anim
            yield return new WaitForSeconds(1.5f);
        }
        else if(fallDown)
        {
            // The pause length is set before PlayFeedbacks so this run uses it, and it stays on
            // the feedback for later runs.
            _deathFeedback.GetFeedbackOfType<MMF_Pause>().PauseDuration = eyesClosedTime;
            _deathFeedback.PlayFeedbacks();
            
            // Could use this to play fallover anim instead of wait(fallover + eyes close pause).
            while (_deathFeedback.IsPlaying)
            {
                yield return null;
            }

            if (_deathRingInstance != null)
            {
                _deathRingInstance.StopAndDestroy();
                _deathRingInstance = null;
            }
        }
    }

    public void HeartbeatVolume(bool isPlayer)
    {
        StartCoroutine(HeartBeatRoutine(isPlayer));
    }

    /// <summary>
    /// At 20 per second, a player pulse rises from 0 to 1 in about 0.05 s, holds for 0.1 s and
    /// falls back in about 0.05 s. A non-player pulse peaks at 0.5, so each slope takes half as
    /// long. After each slope, the exact end value is written over any overshoot.
    /// </summary>
    private IEnumerator HeartBeatRoutine(bool isPlayer)
    {
        float currentHeartBeatAmount = 0f;
        float targetHeartBeatAmount = 1f;
        
        if (!isPlayer)
        {
            targetHeartBeatAmount = 0.5f;
        }
        
        while (currentHeartBeatAmount < targetHeartBeatAmount)
        {
            currentHeartBeatAmount += (Time.deltaTime * 20);
            _fullScreenEffectMaterial.SetFloat("_HeartBeat", currentHeartBeatAmount);
            yield return null;
        }

        currentHeartBeatAmount = targetHeartBeatAmount;
        _fullScreenEffectMaterial.SetFloat("_HeartBeat", currentHeartBeatAmount);
        yield return new WaitForSeconds(.1f);
        
        while (currentHeartBeatAmount > 0)
        {
            currentHeartBeatAmount -= (Time.deltaTime * 20);
            _fullScreenEffectMaterial.SetFloat("_HeartBeat", currentHeartBeatAmount);
            yield return null;
        }

        currentHeartBeatAmount = 0;
        _fullScreenEffectMaterial.SetFloat("_HeartBeat", currentHeartBeatAmount);
    }
    /// <summary>
    /// Sets each target to the inspector's current amount and writes that amount to the material.
    /// This overwrites values left on the shared material, so every effect starts at rest.
    /// </summary>
    private void ResetFullScreenEffect()
    {
        foreach (var effect in _fullScreenEffects)
        {
            effect.targetAmount = effect.currentAmount;
            _fullScreenEffectMaterial.SetFloat(effect.fullScreenEffectName, effect.currentAmount);
        }
    }

    /// <summary>
    /// Adds targetAmount to the existing target rather than replacing it, and replaces both rates.
    /// Every list entry with a matching name is changed, and an unknown name changes nothing.
    /// </summary>
    public void AffectFullScreenEffect(string fullScreenEffectName, float targetAmount, float rampAmount, float decayAmount)
    {
        foreach (var effect in _fullScreenEffects)
        {
            if (fullScreenEffectName == effect.fullScreenEffectName)
            {
                effect.targetAmount += targetAmount;
                effect.fullScreenDecayAmount = decayAmount;
                effect.fullScreenRampAmount = rampAmount;
                effect.isIncreasing = true;
            }
        }
    }

    public void IncreaseVeins()
    {
        AffectFullScreenEffect("_Veins_Blend", 1, 1.5f, .25f);
    }

    public void IncreasePurpleVeins()
    {
        AffectFullScreenEffect("_Purple_Veins_Vaccine", 1, 1.5f, 0f);
    }

    public void DecreasePurpleVeins()
    {
        // Adding zero with zero ramp makes the next Update snap current onto the existing target.
        // The 1.5 per second decay then takes both down to Min.
        AffectFullScreenEffect("_Purple_Veins_Vaccine", 0, 0, 1.5f);
    }
    
    public void IncreaseGreenVeins()
    {
        AffectFullScreenEffect("_Green_Veins_Blend", 1, 1.5f, 0f);
    }
    
    public void DecreaseGreenVeins()
    {
        AffectFullScreenEffect("_Green_Veins_Blend", 0, 0, 1.5f);
    }

    public void EyeRemoveEffect()
    {
        AffectFullScreenEffect("_HalfScreen_Effect", 1, 1.5f, 0);
    }

    public void StartBlackOutOn()
    {
        AffectFullScreenEffect("_BlackOut", 0, 0, .5f);
    }

    public void StopBlackOutOff()
    {
        AffectFullScreenEffect("_BlackOut", 1, .3f, 0);
    }

    public void ResetAfterMultiplayerDeath()
    {
        _deathFeedback.StopFeedbacks();
        _lastDeathFeedback.StopFeedbacks();
        // Raises the desaturation target by 1 at 1.3 per second with no decay, after both death
        // feedbacks are stopped.
        AffectFullScreenEffect("_Death_Desaturation", 1, 1.3f, 0f);
        OpenEyelids();
    }

    public void OpenEyelids()
    {
        EyelidsAreClosed = false;
        Debug.Log("[POSTPROCESSINGMANAGER] - OpenEyelids");
        _openEyelidsFeedback.PlayFeedbacks();
    }
    
    /// <summary>
    /// After the 0.75 s wait for the eyelids, the scene loads through Netcode's scene manager when
    /// there is one, and through Unity's SceneManager otherwise. A nextScene argument overrides the
    /// serialized default.
    /// </summary>
    public IEnumerator CloseEyelidsFeedback(bool shouldLoadScene = true, SceneReference nextScene = null)
    {
        EyelidsAreClosed = true;
        _closeEyelidsFeedback.PlayFeedbacks();
        yield return new WaitForSeconds(0.75f);

        // Without a NetworkManager, the game switches to offline mode and starts an offline
        // session, polling each task once per frame. The load below reads
        // NetworkManager.Singleton, so it must exist once this block ends.
        if (NetworkManager.Singleton == null)
        {
            NetworkGameState.SetNetworkMode(NetworkMode.Offline);
            var setupTask = NetworkGameState.SessionManager.Initialize(); 
            
            while (!setupTask.IsCompleted)
            {
                yield return null;
            }
            
            var startTask = NetworkGameState.SessionManager.StartOfflineSession();
            
            while (!startTask.IsCompleted)
            {
                yield return null;
            }
        }

        if (shouldLoadScene)
        {
           if (NetworkManager.Singleton.SceneManager != null)
           {
               NetworkManager.Singleton.SceneManager.LoadScene(nextScene?.SceneName ?? _nextScene.SceneName, UnityEngine.SceneManagement.LoadSceneMode.Single);
           }
           else
           {
               UnityEngine.SceneManagement.SceneManager.LoadScene(nextScene?.SceneName ?? _nextScene.SceneName, UnityEngine.SceneManagement.LoadSceneMode.Single);
           }
       }
    }

}
