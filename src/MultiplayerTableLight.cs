/*
 * Sets one table light's material from its unit's state. A unit that is missing, inactive, dead or
 * outside the round gets the dead material. Otherwise the light is on for the highlighted unit and
 * off for every other unit.
 */
using Framework;
using UnityEngine;

public class MultiplayerTableLight : MonoBehaviour
{
    [SerializeField]
    private Renderer[] _lightRenderers;
    
    [SerializeField]
    private Material _onMaterial;
    
    [SerializeField]
    private Material _offMaterial;
    
    [SerializeField]
    private Material _deadMaterial;
    
    [field: SerializeField]
    public Unit AssociatedUnit {get; private set;}
    
    public void SetUnitHighlighted(Unit unitToHighlight, bool highlighted)
    {
        if(AssociatedUnit == null || AssociatedUnit.gameObject.activeInHierarchy == false)
        {
            foreach (var lightRenderer in _lightRenderers)
            {
                // Material slot 1 on each renderer is the one swapped; the early return skips the
                // checks below, which read the unit.
                lightRenderer.SetMaterial(_deadMaterial, 1);
            }
            return;
        }
        
        // Dead units and units with no round participant show the dead material even when
        // highlighted.
        if(!AssociatedUnit.IsAlive || AssociatedUnit?.AssociatedRoundParticipant == null)
        {
            foreach (var lightRenderer in _lightRenderers)
            {
                lightRenderer.SetMaterial(_deadMaterial, 1);
            }
        }
        else
        {
            foreach (var lightRenderer in _lightRenderers)
            {
                lightRenderer.SetMaterial(AssociatedUnit == unitToHighlight && highlighted ? _onMaterial : _offMaterial, 1);
            }
        }
    }
}
