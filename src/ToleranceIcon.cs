/*
 * Shows a shield icon or a lock icon, re-running AssignUIMaterialTexture so the shader gets the
 * new sprite and colour, then lights or dims the icon through the material's emission.
 */
using UnityEngine;
using UnityEngine.UI;

public class ToleranceIcon : MonoBehaviour
{
    [SerializeField] private Image _toleranceImage;
    [SerializeField] private AssignUIMaterialTexture _textureAssignment;

    [SerializeField] private Sprite _shieldSprite;
    [SerializeField] private Color _shieldColor;

    [SerializeField] private Sprite _lockSprite;
    [SerializeField] private Color _lockColor;

    public void SetState(bool isOn, bool isLocked = false)
    {
       if(isLocked)
        {
            _toleranceImage.sprite = _lockSprite;
            _toleranceImage.color = _lockColor;
            // Builds a fresh material copy so the shader's _Sprite texture matches the new sprite.
            _textureAssignment.PerformAssignment();
        }
       else 
        {
            _toleranceImage.sprite = _shieldSprite;
            _toleranceImage.color = _shieldColor;
            _textureAssignment.PerformAssignment();
        }

        // Set after the assignment so it lands on the material now on the image: 1 when on, 0.1
        // when off.
        if (isOn)
        {
            _toleranceImage.material.SetFloat("_Emission_Amount", 1f);
        }
        else
        {
            _toleranceImage.material.SetFloat("_Emission_Amount", 0.1f);
        }
    }
}
