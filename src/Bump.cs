using UnityEngine;

public class Bump : MonoBehaviour
{
    [field: SerializeField] public bool IsHeadBump { get; private set; }

	// Local fields/properties.
	float _targetScale;
	float _currentScale;

	// Private methods.
	void Start()
	{
		// _currentScale starts at zero, so the bump begins with zero scale until a target is set.
		this.transform.localScale = Vector3.one * _currentScale;
	}

	void Update()
	{
		if ( _currentScale < _targetScale )
		{
			// The scale grows by 0.2 per second, so going from 0 to 1 takes 5 seconds. It never
			// shrinks, and the last frame can overshoot the target.
			_currentScale += 0.2f * Time.deltaTime;
			this.transform.localScale = Vector3.one * _currentScale;
		}
	}

    // Public methods
    public void SetTargetScale( float scaleToSet )
    {
        _targetScale = scaleToSet;
    }
}
