/*
 * Starts the ambience loop on Start and runs an optional two-layer rising drone. Update raises
 * each drone layer's volume multiplier by 0.25 per second until the current volume passes 0.5.
 * After that it holds the base volume at 0.5 and the multiplier at 1. The second layer only ramps
 * while a PillManager exists with four or fewer pills. StartDrone and StopDrone create and destroy
 * the looping instances, and both do nothing when _playDroneSound is false.
 */
using UnityEngine;

public class MusicManager : Framework.SingletonBehaviour<MusicManager>
{
    [SerializeField]
    SoundManager.AmbienceSoundBank _ambienceSound;
    [SerializeField]
    private SoundManager.EffectSoundBank _risingDroneSound;
    [SerializeField]
    private SoundManager.EffectSoundBank _risingDroneSoundLayer2;
    private SoundManager.EffectSoundInstance _risingDroneSoundInstance;
    private SoundManager.EffectSoundInstance _risingDroneSoundLayer2Instance;
    [SerializeField] bool _playDroneSound = true;
    // Start is called before the first frame update
    void Start()
    {
        _ambienceSound.Play();
      
    }

    // Update is called once per frame
    void Update()
    {
        // The instance is null until StartDrone runs and again after StopDrone, so no ramp happens
        // without an active drone.
        if (_risingDroneSoundInstance != null)
        {
            if(_risingDroneSoundInstance.GetCurrentVolume() > 0.5f)
            {
                _risingDroneSoundInstance.SetBaseVolume(0.5f);
                _risingDroneSoundInstance.SetVolumeMultiplier(1f);
            }
            else
            {
                // Rising at 0.25 per second, a multiplier starting at 0 reaches 1 after four
                // seconds.
                _risingDroneSoundInstance.VolumeMultiplier += 0.25f * Time.deltaTime;
            }

        }

        // Outside this condition layer 2 keeps its current volume and neither rises nor is
        // clamped.
        if (PillManager.HasInstance && PillManager.Instance.CurrentPills.Count <= 4 && _risingDroneSoundLayer2Instance != null)
        {
            if (_risingDroneSoundLayer2Instance.GetCurrentVolume() > 0.5f)
            {
                _risingDroneSoundLayer2Instance.SetBaseVolume(0.5f);
                _risingDroneSoundLayer2Instance.SetVolumeMultiplier(1f);
            }
            else
            {
                _risingDroneSoundLayer2Instance.VolumeMultiplier += 0.25f * Time.deltaTime;
            }
        }

    }

    public void StartDrone()
    {
        if (!_playDroneSound)
            return;

        if (_risingDroneSoundInstance == null)
        {
            // The null checks keep repeated StartDrone calls from stacking extra looping
            // instances.
            _risingDroneSoundInstance = _risingDroneSound.Play().SetLooping(true);
        }
        if (_risingDroneSoundLayer2Instance == null)
        {
            _risingDroneSoundLayer2Instance = _risingDroneSoundLayer2.Play().SetLooping(true);
        }
    }

    public void StopDrone()
    {
        if (!_playDroneSound)
            return;

        if (_risingDroneSoundInstance != null)
        {
            _risingDroneSoundInstance.StopAndDestroy();
            // Clearing the reference lets a later StartDrone create a fresh instance.
            _risingDroneSoundInstance = null;
        }
        if(_risingDroneSoundLayer2Instance != null)
        {
            _risingDroneSoundLayer2Instance.StopAndDestroy();
            _risingDroneSoundLayer2Instance = null;
        }
    }


}
