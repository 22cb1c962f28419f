/*
 * Fills a name tag with a player's name and tilts it slightly at random.
 */
using Framework;
using TMPro;
using UnityEngine;

public class PhotoSceneNameTag : MonoBehaviour
{
	[SerializeField] private TextMeshProUGUI _nameText;
	[SerializeField] private RectTransform _rect;

	public void SetupForPlayer(Player player)
	{
		// The integer Random.Range excludes its maximum, so the tilt is a whole degree from -3 to
		// 2.
		_rect.localRotation = Quaternion.Euler(0, 0, Random.Range(-3, 3));
		_nameText.text = player.PlayerName;
	}
}
