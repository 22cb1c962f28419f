using Framework;
using UnityEngine;
using UnityEngine.UI;

public class PillQuestUIObject : MonoBehaviour
{
    private PillData _pillData;
    [SerializeField] private Image _pillImage;

    public void SetUp(PillData pillData)
    {
        _pillData = pillData;
        _pillImage.sprite = _pillData.pillSprite;

        Material newMat = new Material(_pillImage.material);

        Texture2D tex = _pillData.pillSprite.texture;
        
        newMat.SetTexture("_Sprite", tex);
        _pillImage.material = newMat;
    }

    public void UpdateObject()
    {
        _pillImage.color = Color.white.WithAlpha(0.05f);
    }
}
