/*
 * Shows or hides the nail mesh by enabling or disabling its renderer.
 */
using UnityEngine;
using Framework;

public class FingerNail : MonoBehaviour
{
    [SerializeField]
    private SkinnedMeshRenderer _nailRenderer;

    public void SetNailActive(bool active) => _nailRenderer.enabled = active;
}
