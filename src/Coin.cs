/*
 * A physics coin for the opening toss. Only the host can click it, which launches it with a random
 * force and torque. The state moves from notFlipped to Flipped on the click, to Flipping half a
 * second later, and to Scored once Update sees zero velocity. Scoring reports 1 if the coin's up
 * axis points above the horizontal and 0 otherwise. It then waits one second, moves the round to
 * OfferItems and destroys the coin. The cursor shows hover and grab feedback only to the host, and
 * only before the flip.
 */
using System.Collections;
using Framework;
using SoundManager;
using UnityEngine;

public class Coin : MonoBehaviour, ICursorReceiver
{
    public enum CoinState
    {
        notFlipped = 0,
        Flipped = 1,
        Flipping = 2,
        Scored = 3,
    }

    private Rigidbody _rigidbody;
    private Vector3 _upVector;
    /// <summary>
    /// Starts as notFlipped, the enum's zero value.
    /// </summary>
    private CoinState _currentCoinState;

    [SerializeField] private SoundManager.EffectSoundBank _coinFlipSound;
    [SerializeField] private SoundManager.EffectSoundBank _coinImpactSound;

    private void Start()
    {
        _rigidbody = GetComponent<Rigidbody>();
        _upVector = transform.up;
    }

    private void Update()
    {
        // ScoreCoinRoutine sets Scored before its first yield, so this condition holds on one
        // frame only and the routine starts once.
        if (_currentCoinState == CoinState.Flipping && _rigidbody.linearVelocity == Vector3.zero 
            && _currentCoinState != CoinState.Scored)
        {
            StartCoroutine(ScoreCoinRoutine());
        }
    }

    private void OnCollisionEnter(Collision collision)
    {
        _coinImpactSound.Play();
    }

    private IEnumerator FlipCoinRoutine()
    {
        // The half-second delay keeps a coin whose velocity still reads zero just after launch
        // from scoring on the spot.
        yield return new WaitForSeconds(0.5f);
        _currentCoinState = CoinState.Flipping;
    }

    private IEnumerator ScoreCoinRoutine()
    {
        _currentCoinState = CoinState.Scored;
        // A positive dot product means the coin's up axis is tilted above the horizontal. A coin
        // exactly on edge (dot 0) scores 0.
        if (Vector3.Dot(transform.up, Vector3.up) > 0)
        {
            RoundManager.Instance.SetCoinTossResult(1);
        }
        else
        {
            RoundManager.Instance.SetCoinTossResult(0);
        }
        yield return new WaitForSeconds(1f);
        RoundManager.Instance.SetRoundStateAsHost(RoundManager.RoundStates.OfferItems);
        Destroy(gameObject);
    }

    void ICursorReceiver.OnCursorEntered(Vector3 cursorPosition)
    {
    }

    void ICursorReceiver.OnCursorHovered(Vector3 cursorPosition)
    {
    }

    void ICursorReceiver.OnCursorExited()
    {
    }

    void ICursorReceiver.OnCursorClickDown(Vector3 cursorPosition)
    {
    }

    void ICursorReceiver.OnCursorClickHold(Vector3 cursorPosition)
    {
    }

    void ICursorReceiver.OnCursorClickUp(Vector3 cursorPosition)
    {
        if (_currentCoinState == CoinState.notFlipped && RoundManager.LocalParticipant.AssociatedUnit.IsHost)
        {
            _coinFlipSound.Play();
            // The force is 2 to 5, applied from half a unit below the coin with radius 1 and an
            // upward modifier of 30 to 50. The coin therefore pops upward with some random spin
            // about its X axis (torque 0 to 90).
            _rigidbody.AddExplosionForce((2f + 3f * Random.value), transform.position.WithY(transform.position.y - 0.5f), 1f, 30f + 20f * Random.value);
            _rigidbody.AddTorque(90f * Random.value, 0f, 0f, ForceMode.Impulse);
            StartCoroutine(FlipCoinRoutine());
            // FlipCoinRoutine yields before changing the state, so Flipped set here holds until
            // Flipping replaces it half a second later.
            _currentCoinState = CoinState.Flipped;
        }
    }

    CursorController.ECursorTextureMode ICursorReceiver.GetCursorTextureModeOnHover()
    {
        // Non-host players, and anyone after the flip, always get the Point cursor.
        if (_currentCoinState == CoinState.notFlipped && RoundManager.LocalParticipant.AssociatedUnit.IsHost)
        {
            return CursorController.ECursorTextureMode.Hover;
        }
        return CursorController.ECursorTextureMode.Point;
    }

    CursorController.ECursorTextureMode ICursorReceiver.GetCursorTextureModeOnHold()
    {
        if (_currentCoinState == CoinState.notFlipped && RoundManager.LocalParticipant.AssociatedUnit.IsHost)
        {
            return CursorController.ECursorTextureMode.Grab;
        }
        return CursorController.ECursorTextureMode.Point;
    }
}
