/*
 * Switches a health icon between a heart and a lock, each with its own sprite and tint, and shows
 * it lit or unlit through the material's emission amount.
 */
using UnityEngine;
using UnityEngine.UI;

public class HealthIcon : MonoBehaviour
{
	[SerializeField] private Image _healthImage;
	[SerializeField] private AssignUIMaterialTexture _textureAssignment;
	[SerializeField] private Sprite _heartSprite;
	[SerializeField] private Color _heartColor;
	[SerializeField] private Sprite _lockSprite;
	[SerializeField] private Color _lockColor;
	
	public void SetState(bool isOn, bool isLocked = false)
	{
		if (isLocked)
		{
			_healthImage.sprite = _lockSprite;
			_healthImage.color = _lockColor;
			// The texture assignment re-runs after every sprite change, in both branches.
			_textureAssignment.PerformAssignment();
		}
		else
		{
			_healthImage.sprite = _heartSprite;
			_healthImage.color = _heartColor;
			_textureAssignment.PerformAssignment();
		}
		
		// An on icon gets emission 1 and an off icon 0.1, so unlit icons stay faintly visible.
		if (isOn)
		{
			_healthImage.material.SetFloat("_Emission_Amount", 1f);
		}
		else
		{
			_healthImage.material.SetFloat("_Emission_Amount", 0.1f);
		}
	}
}
