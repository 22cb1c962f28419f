/*
 * Makes an object wait out a lifetime, then shrink along one curve per axis and destroy itself.
 * Start randomises scale and timings. A static accumulator sends a share of all instances set by
 * _chanceToDisappearSooner down an early, shorter path. StartShrinking and SetShrinkLifeTime let
 * other code change the waiting time.
 */
using UnityEngine;

public class ShrinkAfterTime : MonoBehaviour
{
    [SerializeField] float _lifeTime = 1.0f;
    [SerializeField] float _shrinkTime = 0.4f;
    [SerializeField] float _shrinkTimeRandomM = 0.334f;

    [SerializeField] AnimationCurve _shrinkXCurve;
    [SerializeField] AnimationCurve _shrinkYCurve;
    [SerializeField] AnimationCurve _shrinkZCurve;
    [SerializeField] float _scaleRandomVar;

    [SerializeField] Transform _deparentOnDestroy;

    // local
    float _shrinkCounter;
    /// <summary>
    /// Scale after the random reduction in Start; the shrink curves scale this value.
    /// </summary>
    Vector3 _originalScale;

    // This is useful for particles where there's a lot of them
    [SerializeField] float _chanceToDisappearSooner;
    /// <summary>
    /// Shared by every instance and kept across scenes. It carries the fractional chance from one
    /// Start to the next.
    /// </summary>
    static float _accumulatedChance;


    private void Start()
    {
        // Multiplying two random values skews the cut toward small amounts. With variance 0.2 and
        // both values 0.5, scale becomes 0.95 of the original.
        transform.localScale = transform.localScale * (1f - _scaleRandomVar * UnityEngine.Random.value * UnityEngine.Random.value);

        _originalScale = transform.localScale;

        // With a chance of 0.25 per instance, the sum reaches 1 on every fourth started instance.
        _accumulatedChance += _chanceToDisappearSooner;

        if (_accumulatedChance >= 1f)
        {
            // The early path uses a lifetime of 0 to 0.15 s and 20 to 100 % of the shrink time.
            _lifeTime = UnityEngine.Random.value * 0.15f;
            _shrinkTime *= 0.2f + UnityEngine.Random.value * 0.8f;

            _accumulatedChance -= 1f;
        }
        else
        {
            // apply randomization on times
            _lifeTime = _lifeTime * (1f - (_shrinkTimeRandomM/2f)) + (_lifeTime * _shrinkTimeRandomM * UnityEngine.Random.value);
            // Spreads each time evenly around its set value. Lifetime 1.0 with multiplier 0.334
            // lands between 0.833 and 1.167, and shrink time 0.4 between 0.333 and 0.467.
            _shrinkTime = _shrinkTime * (1f - (_shrinkTimeRandomM / 2f)) + (_shrinkTime * _shrinkTimeRandomM * UnityEngine.Random.value);
        }

        // create default shrink if there's no overrides
        if (_shrinkXCurve == null)
        {
            // One linear 1 to 0 curve is shared by all three axes, shrinking the object uniformly
            // to nothing.
            _shrinkYCurve = _shrinkZCurve = _shrinkXCurve = new AnimationCurve(new Keyframe(0, 1), new Keyframe(1, 0));
        }
    }

    // the following are useful for when we already know we need to destroy it - if there are any animations
    public void StartShrinking()
    {
        _lifeTime = 0f;
    }

    public void SetShrinkLifeTime(float time)
    {
        // If called before Start, Start still randomises this value; after Start it is used as
        // given.
        _lifeTime = time;
    }

    void Update()
    {
        if (_lifeTime > 0f)
        {
            _lifeTime -= Time.deltaTime;
        }
        else
        {
            _shrinkCounter += Time.deltaTime;

            if (_shrinkCounter <= _shrinkTime)
            {
                // The fraction runs from 0 to 1 over the shrink time; for example 0.2 s into 0.4 s
                // evaluates each curve at 0.5.
                float shrinkFraction = _shrinkCounter / _shrinkTime;

                transform.localScale = new Vector3(_originalScale.x * _shrinkXCurve.Evaluate(shrinkFraction), _originalScale.y * _shrinkYCurve.Evaluate(shrinkFraction),
                    _originalScale.z * _shrinkZCurve.Evaluate(shrinkFraction));
            }
            else
            {
                if (_deparentOnDestroy != null)
                {
                    // Moves the kept child up to this object's parent so it outlives this object,
                    // then removes it 2 s later.
                    _deparentOnDestroy.transform.parent = transform.parent;
                    Destroy(_deparentOnDestroy.gameObject, 2f);
                }

                Destroy(gameObject);
            }
        }
    }
}
