using UnityEngine;
using SoundManager;

public class ImpactSounds : MonoBehaviour
{
    [SerializeField] EffectSoundBank _impactSounds;
    [SerializeField] bool _emitParticlesToo;
    [SerializeField] bool _emitParticlesFromPoint;
    [SerializeField] float _emitParticleCooldown;
    float _currentParticleCooldown;

    // the following field will be auto-filled at Awake
    ParticleSystem _particles;

    float _spawnTime;

    [SerializeField] bool _fallOffAwayFromPlayer;
    [SerializeField] bool _checkMasses;

    Rigidbody _rigidbody;

    void Awake()
    {
        _rigidbody = GetComponent<Rigidbody>();

        if (_emitParticlesToo)
        {
            _particles = GetComponentInChildren<ParticleSystem>();
        }

        _spawnTime = Time.time;
        // The cooldown clock starts at Awake, so the first burst waits _emitParticleCooldown.
        _currentParticleCooldown = Time.time;
    }

    void OnCollisionEnter(Collision collision)
    {
        // Fetched again when no Rigidbody was found at Awake.
        if (_rigidbody == null)
        {
            _rigidbody = GetComponent<Rigidbody>();

            Debug.Log("Has added new body ");
        }

        float relativeVelocity = collision.relativeVelocity.magnitude;

        // Collisions in the first 0.5 s after Awake are ignored while the object settles.
        if (Time.time - _spawnTime > 0.5f)
        {
            // With _checkMasses on, a body under 10% of this mass stays silent. For example, 0.15
            // kg against 2 kg gives 0.075. Static colliders, and hits on an object without its own
            // body, always play.
            if (!_checkMasses || collision.rigidbody == null || _rigidbody == null || (collision.rigidbody.mass / _rigidbody.mass) > 0.1f)
            {
                EffectSoundInstance soundInstance = _impactSounds.Play(transform.position);

                // we can emit particles here
                if (_emitParticlesToo && soundInstance != null && _particles != null && Time.time - _currentParticleCooldown > _emitParticleCooldown)
                {
                    if (_emitParticlesFromPoint == false)
                    {
                        _particles.Play();
                    }
                    else
                    {
                        // translate, orient and then emit
                        _particles.transform.position = collision.contacts[0].point;
                        _particles.transform.rotation = Quaternion.LookRotation(collision.contacts[0].normal);
                        _particles.Play();
                    }

                    _currentParticleCooldown = Time.time;
                }
            }
        }
    }
}
