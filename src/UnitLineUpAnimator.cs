using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Framework;
using Unity.Netcode;
using UtilityModule;

/// <summary>
/// The owner picks a line-up pose index and broadcasts it so every peer's animator blends to it.
/// </summary>
public class UnitLineUpAnimator : NetworkBehaviour
{
    [SerializeField] private int _maxAnimations;
    [SerializeField] private Animator _animator;

    private float _currentAnimation;
    private bool _readyForCycling;
    private bool _pickedRandomStartValue;
    private IEnumerator _lerpRoutine;

    /// <summary>
    /// Cycling waits until a session exists and the count of players with UnitsSetupDone reaches
    /// the expected count. Both are re-read each frame because either can change. While the session
    /// is null the count is null, so the null check is what keeps the loop running.
    /// </summary>
    private IEnumerator Start()
    {
        // NOTE: We want to animate the units when everyone has finished picking their units; otherwise
        // the seed won't be set yet, and many of the units would be animating into positions that they wouldn't
        // have if they'd first selected. To do this, we'll just count the number of players who have finished setting up
        // their units in their session.
        var playerCount = NetworkGameState.ExpectedPlayerCount;
        var numberOfCompletedSetups = NetworkGameState.SessionManager?.CurrentSession?.Players.Count(p => p.GetProperty<bool>(PlayerPropertyType.UnitsSetupDone));
        while (NetworkGameState.SessionManager?.CurrentSession is null || numberOfCompletedSetups < playerCount)
        {
            yield return null;
            numberOfCompletedSetups = NetworkGameState.SessionManager?.CurrentSession?.Players.Count(p => p.GetProperty<bool>(PlayerPropertyType.UnitsSetupDone));
            playerCount = NetworkGameState.ExpectedPlayerCount;
        }
        
        _readyForCycling = true;
    }

    private void Update()
    {
        if (_readyForCycling && IsOwner)
        {
            if (!_pickedRandomStartValue)
            {
                // The int overload excludes the maximum, giving a whole number from 0 to
                // _maxAnimations - 1. It is sent with cut so every peer snaps to it, and this
                // happens once.
                _currentAnimation = UnityEngine.Random.Range(0, _maxAnimations);
                SetAnimFloatRPC(_currentAnimation, true);    
                _pickedRandomStartValue = true;
            }
            
            // A left click steps to the next pose and a right click to the previous one, wrapping
            // within the pose range.
            if (Input.GetMouseButtonDown(0))
            {
                _currentAnimation = MathUtils.Wrap(_currentAnimation + 1, 0f, _maxAnimations);
                SetAnimFloatRPC(_currentAnimation);
            }

            if (Input.GetMouseButtonDown(1))
            {
                _currentAnimation = MathUtils.Wrap(_currentAnimation - 1, 0f, _maxAnimations);
                SetAnimFloatRPC(_currentAnimation);
            }
        }
    }

    /// <summary>
    /// SendTo.Everyone includes the owner, so the local animator goes through this same path.
    /// </summary>
    [Rpc(SendTo.Everyone)]
    private void SetAnimFloatRPC(float value, bool cut = false)
    {
        if (NetworkManager == null || !NetworkManager.IsListening)
        {
            return;
        }
        
        this.Assign(ref _lerpRoutine, LerpToNewValue(value, cut));
        StartCoroutine(_lerpRoutine);
    }
    
    private IEnumerator LerpToNewValue(float newValue, bool cut)
    {
        if (cut)
        {
            _animator.SetFloat("Animation", newValue);
            yield break;
        }
        
        var animValue = _animator.GetFloat("Animation");
        while (!Mathf.Approximately(animValue, newValue))
        {                   
            // At 5 units per second, going from 0 to 3 takes 0.6 s.
            animValue = Mathf.MoveTowards(animValue, newValue, Time.deltaTime * 5);
            _animator.SetFloat("Animation", animValue);
            yield return null;
        }        
    }
}
