/*
 * Gizmo drawing helpers: an arrow centred on a point, and the edges swept by a box moving between
 * two points. Arrow saves Gizmos.color and restores it, and the box path does the same with
 * Gizmos.matrix.
 */
using UnityEngine;

namespace UtilityModule
{
     public class GizmoUtils
    {
        public static void Arrow(Vector3 arrowDirection, Vector3 arrowPosition, float length, Color arrowColor)
        {
            Color origColor = Gizmos.color; 
            Gizmos.color = arrowColor;

            // The shaft is centred on arrowPosition, with half its length on each side along the
            // normalized direction.
            Vector3 OriginPoint = arrowPosition - (0.5f * length * arrowDirection.normalized);
            Vector3 TipPoint = arrowPosition + (0.5f * length * arrowDirection.normalized);

            Gizmos.DrawLine(OriginPoint, TipPoint);

            // The head uses the unnormalized direction, so its size grows with the direction's
            // magnitude. A direction parallel to Vector3.up gives a zero cross product, and both
            // head lines then fall back along the shaft.
            Vector3 trihedronVector = Vector3.Cross(Vector3.up, arrowDirection);
            Gizmos.DrawLine(TipPoint, TipPoint - arrowDirection + trihedronVector);
            Gizmos.DrawLine(TipPoint, TipPoint - arrowDirection - trihedronVector);

            Gizmos.color = origColor;
        }


        public static void DrawBoxLines(Transform transform, Vector3 p1, Vector3 p2, Vector3 extents, bool boxes = false)
        {
            // Half the extents along the transform's axes gives the corner offsets. With extents
            // (2, 2, 2), each corner sits one unit along right, up and forward.
            var hx = extents / 2;
            var fwd = transform.forward * hx.z;
            var up = transform.up * hx.y;
            var right = transform.right * hx.x;

            // Optionally draws wire cubes of full size extents at both ends, rotated like the
            // transform. The previous Gizmos.matrix is restored afterwards.
            if(boxes)
            {
                var m = Gizmos.matrix;
                Gizmos.matrix = Matrix4x4.TRS(p1, transform.rotation, Vector3.one);
                Gizmos.DrawWireCube(Vector3.zero, extents);

                Gizmos.matrix = Matrix4x4.TRS(p2, transform.rotation, Vector3.one);
                Gizmos.DrawWireCube(Vector3.zero, extents);
                Gizmos.matrix = m;
            }

            // Eight lines, one per corner, join each corner at p1 to the matching corner at p2.
            Gizmos.DrawLine(p1 - right - up - fwd, p2 - right - up - fwd);
            Gizmos.DrawLine(p1 + right - up - fwd, p2 + right - up - fwd);

            Gizmos.DrawLine(p1 - right + up - fwd, p2 - right + up - fwd);
            Gizmos.DrawLine(p1 + right + up - fwd, p2 + right + up - fwd);

            Gizmos.DrawLine(p1 - right - up + fwd, p2 - right - up + fwd);
            Gizmos.DrawLine(p1 + right - up + fwd, p2 + right - up + fwd);

            Gizmos.DrawLine(p1 - right + up + fwd, p2 - right + up + fwd);
            Gizmos.DrawLine(p1 + right + up + fwd, p2 + right + up + fwd);
        }
    }

}
