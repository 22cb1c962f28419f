/*
 * Gives an Image its own copy of its material, puts the sprite's texture into that copy, and can
 * also set emission and tint. This runs on Start, and runs again whenever PerformAssignment is
 * called, as ToleranceIcon does after it swaps sprites.
 */
using UnityEngine;
using UnityEngine.UI;

public class AssignUIMaterialTexture : MonoBehaviour
{
    [SerializeField] private bool _shouldAssignOnStart = true;
    [SerializeField] private bool _assignEmmisionColor;
    [SerializeField] private bool _assignEmmisionAmount;

    [SerializeField] private int _emmisionAmount;

    // Start is called before the first frame update
    void Start()
    {
        if (_shouldAssignOnStart)
        {
            PerformAssignment();
        }
    }

    public void PerformAssignment()
    {
        Image image = GetComponent<Image>();

        // The copy means edits reach only this Image and not every Image that shares the source
        // material; each call allocates a new copy.
        Material newMaterial = new Material(image.material);

        Texture2D spriteTexture = image.sprite.texture;

        newMaterial.SetTexture("_Sprite", spriteTexture);

        if (_assignEmmisionAmount)
        {
            newMaterial.SetFloat("_Emission_Amount", _emmisionAmount);
        }

        if (_assignEmmisionColor)
        {
            newMaterial.SetColor("_Color", image.color);
        }

        image.material = newMaterial;
    }
}
