/*
 * A slot that registers itself with its parent unit on start and holds one item, parenting it
 * under the spawn point and snapping it to that point's position and rotation.
 */
using UnityEngine;

public class InventorySlot : MonoBehaviour
{
	[SerializeField] private Transform _spawnPosition;

	private Item _assignedItem;
	
	public Item AssignedItem => _assignedItem;

	private void Start()
	{
		GetComponentInParent<Unit>().RegisterInventorySlot(this);
	}

	public void AssignItem(Item item)
	{
		_assignedItem = item;
		_assignedItem.transform.parent = _spawnPosition;
		item.transform.position = _spawnPosition.position;
		item.transform.rotation = _spawnPosition.rotation;
	}

	public void RemoveItem(Item item)
	{
		// Only the held item clears the slot; passing any other item leaves it unchanged.
		if (_assignedItem == item)
		{
			_assignedItem = null;
		}
	}
}
