/*
 * Routes pointer events through a 3D surface that shows a render texture. A physics ray finds the
 * texture coordinate hit, which is scaled to texture pixels and handed to an inner raycaster.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class VirtualScreen : GraphicRaycaster
{
    [Header("Screen")] 
    [SerializeField] private Collider collider;
    [SerializeField] private Camera camera;
    [SerializeField] private GraphicRaycaster graphicCaster;

    public Vector3 NormalizedVirtualPos { get; private set; } = Vector3.zero;

    protected override void Awake()
    {
        base.Awake();
        // Disabled so the inner raycaster runs only when this class forwards an event to it.
        graphicCaster.enabled = false;
    }

    public override void Raycast(PointerEventData eventData, System.Collections.Generic.List<RaycastResult> resultAppendList)
    {
        if (Physics.Raycast(eventCamera.ScreenPointToRay(eventData.position), out RaycastHit hit))
        {
            if (hit.collider == collider)
            {
                Vector3 res = new Vector3(hit.textureCoord.x, hit.textureCoord.y);

                NormalizedVirtualPos = res;
                
                // For example, UV (0.25, 0.5) on a 1024×512 texture becomes (256, 256), and
                // eventData keeps this rewritten position afterwards.
                res.x *= camera.targetTexture.width;
                res.y *= camera.targetTexture.height;

                eventData.position = res;
                
                graphicCaster.Raycast(eventData, resultAppendList);
            }
        }
    }
}
