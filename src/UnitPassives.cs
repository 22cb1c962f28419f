/*
 * Holds a unit's passives and the bonus chance they have built up. On a trigger it runs the
 * matching passives one after another through PassiveManager.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Framework;
using System.Linq;

public class UnitPassives : MonoBehaviour
{
    public Unit AssignedUnit { get; private set; }
    [SerializeField] private List<PassiveData> _currentUnitPassives = new List<PassiveData>();
    public float BasePassiveChance { get; private set; }

	private List<PassiveData> _currentPassiveOptions = new();

	private void Start()
    {
        // PassiveManager applies heals and tolerance to this unit, so Unit must be on the same
        // GameObject.
        AssignedUnit = GetComponent<Unit>();
	}

	public void OfferPassiveOptions()
	{
		// Filters a copy of every passive, dropping those whose required unlock is not both
		// unlocked and in the match; iterating a second copy allows the removal.
		var availablePassiveOptions = PassiveData.AllPassiveDatas.ToList();

		foreach (var passive in PassiveData.AllPassiveDatas.ToList())
		{
			if (passive.requiredUnlock != null && !MatchSettings.IsUnlockedAndIsInMatch(passive.requiredUnlock, RoundManager.IsMultiplayer))
			{
				availablePassiveOptions.Remove(passive);
			}
		}
	}

	public IEnumerator TryUseUnitPassives(PassiveData.ETriggerType requiredTriggerType)
    {
        // Removing non-matching passives from a copy keeps the matching ones in their original
        // order.
        var activatablePassives = _currentUnitPassives.ToList();

        foreach (var unitPassive in _currentUnitPassives)
        {
            if (unitPassive.triggerType != requiredTriggerType)
            {
                activatablePassives.Remove(unitPassive);
            }
        }

        if (activatablePassives.Count > 0)
        {
            foreach (PassiveData passiveData in activatablePassives)
            {
                // Each passive finishes, including its delay and effect, before the next one
                // starts.
                yield return PassiveManager.Instance.UsePassive(passiveData, this);
            }
        }
    }

    public void IncreaseBasePassiveChance(float amount)
    {
        // Starts at zero and only grows; PassiveManager adds it to each passive's own chance.
        BasePassiveChance += amount;
    }

    public bool HasSpecificPassive(PassiveData specificPassive)
    {
        if (_currentUnitPassives.Contains(specificPassive))
        {
            return true;
        }

        return false;
    }
}
