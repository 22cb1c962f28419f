// Stand-in for the Unity engine (UnityEngine): Physics queries answered from the engine driver's pointer target.
using System.Collections.Generic;

namespace UnityEngine
{
    public struct Ray
    {
        public Ray(Vector3 origin, Vector3 direction)
        {
            this.origin = origin;
            this.direction = direction;
        }

        public Vector3 origin { get; set; }

        public Vector3 direction { get; set; }
    }

    public struct RaycastHit
    {
        internal Collider m_Collider;
        internal Vector3 m_Point;

        public Collider collider
        {
            get { return m_Collider; }
        }

        public Vector3 point
        {
            get { return m_Point; }
        }

        public Vector2 textureCoord
        {
            get { return Vector2.zero; }
        }
    }

    public static class Physics
    {
        // The first enabled Collider on the pointer target or its active children (on a layer of the mask).
        internal static Collider PointerCollider(int layerMask = ~0)
        {
            GameObject target = StandIn.Engine.PointerTarget;
            return target == null ? null : System.Array.Find(target.GetComponentsInChildren<Collider>(), c => c.enabled && (layerMask & (1 << c.gameObject.layer)) != 0);
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo)
        {
            return Raycast(ray, out hitInfo, float.PositiveInfinity, ~0);
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            // The ray and maxDistance are ignored, unlike Unity, which casts along the ray; the
            // hit point is the collider's position.
            Collider collider = PointerCollider(layerMask);
            hitInfo = collider == null ? default : new RaycastHit { m_Collider = collider, m_Point = collider.transform.position };
            return collider != null;
        }

        // Active colliders whose object lies within the radius.
        public static Collider[] OverlapSphere(Vector3 position, float radius)
        {
            var found = new List<Collider>();
            foreach (Collider c in EngineCore.FindObjects<Collider>(false, false))
            {
                if (c.enabled && Vector3.Distance(c.transform.position, position) <= radius)
                {
                    found.Add(c);
                }
            }
            return found.ToArray();
        }
    }
}
