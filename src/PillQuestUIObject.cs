/*
 * Shows one pill's sprite in a UI image through its own material copy, whose _Sprite texture is
 * the sprite's texture and which is destroyed with the object.
 */
using Framework;
using UnityEngine;
using UnityEngine.UI;

public class PillQuestUIObject : MonoBehaviour
{
    private PillData _pillData;
    [SerializeField] private Image _pillImage;
    private Material _pillMaterial;

    public void SetUp(PillData pillData)
    {
        _pillData = pillData;
        _pillImage.sprite = _pillData.pillSprite;

        // The copy is this object's own and is destroyed with it.
        _pillMaterial = new Material(_pillImage.material);

        Texture2D tex = _pillData.pillSprite.texture;
        
        _pillMaterial.SetTexture("_Sprite", tex);
        _pillImage.material = _pillMaterial;
    }

    private void OnDestroy()
    {
        Destroy(_pillMaterial);
    }

    public void UpdateObject()
    {
        // Drops the alpha to 0.05, leaving the image almost invisible.
        _pillImage.color = Color.white.WithAlpha(0.05f);
    }
}
