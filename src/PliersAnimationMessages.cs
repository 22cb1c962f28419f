/*
 * Receives animation events for pulling a tooth with pliers. SetUpPliers must run first: it stores
 * the tooth and aims the pliers, and Update then keeps them on it. PullToothOut hides the tooth,
 * records it as removed, spawns a physics copy under the spawn point and clears the target.
 * DropTooth then releases that copy.
 */
using Framework;
using UnityEngine;

public class PliersAnimationMessages : MonoBehaviour
{
    [SerializeField] private Transform _pliersTransform;
    [SerializeField] private Transform _spawnToothTransform;
    private Tooth _targetTooth;

    private Rigidbody _spawnedTooth;

    public Tooth TargetTooth => _targetTooth;

    public void PullToothOut()
    {
        if (_targetTooth != null)
        {
            _targetTooth.SetToothVisible(false);
            _targetTooth.GetComponentInParent<CharacterMorphs>().SetToothRemoved(_targetTooth);

            _spawnedTooth = Instantiate(
                _targetTooth.RigidBodyTooth,
                _spawnToothTransform.position,
                _spawnToothTransform.rotation,
                _spawnToothTransform
            );

            _targetTooth = null;
        }
    }

    public void SetUpPliers(Tooth targetTooth)
    {
        _targetTooth = targetTooth;

        _pliersTransform.rotation = _targetTooth.PliersDirection;
    }

    public void DropTooth()
    {
        _spawnedTooth.isKinematic = false;
        _spawnedTooth.useGravity = true;
        _spawnedTooth.transform.parent = null;
        // Impulse along the pliers' backward direction, passed through WithY with a random 1 to 4,
        // then scaled by a random 0.075 to 1.5.
        _spawnedTooth.AddForce((-_pliersTransform.forward).WithY(Random.Range(1f, 4f)) * Random.Range(0.075f, 1.5f), ForceMode.Impulse);
        _spawnedTooth = null;
    }

    private void Update()
    {
        if (_targetTooth != null)
        {
            if(!_targetTooth.UseTransformTarget)
                _pliersTransform.position = _targetTooth.ToothRenderer.bounds.center;
            else
                _pliersTransform.position = _targetTooth.TargetTransform.position;
        }
    }
}
