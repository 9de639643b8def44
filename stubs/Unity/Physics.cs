// Stand-in for Unity's physics: colliders are axis-aligned boxes of `size` around their transform's position.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    public struct RaycastHit
    {
        public Vector3 point;
        public float distance;
        public Collider collider;
    }

    public class Collider : Component
    {
        public Vector3 size = new(1, 1, 1);

        // Distance along the ray to the box; a box that holds the ray's start is not hit, as in Unity.
        internal bool Hit(Ray ray, out float distance)
        {
            Vector3 min = transform.position - size / 2, max = transform.position + size / 2;
            float near = 0, far = float.MaxValue;
            for (int i = 0; i < 3; i++)
            {
                float o = ray.origin[i], d = ray.direction[i];
                if (MathF.Abs(d) < 1e-7f)
                {
                    if (o < min[i] || o > max[i]) near = float.MaxValue;
                    continue;
                }
                float t1 = (min[i] - o) / d, t2 = (max[i] - o) / d;
                near = MathF.Max(near, MathF.Min(t1, t2));
                far = MathF.Min(far, MathF.Max(t1, t2));
            }
            distance = near;
            return near > 0 && near <= far;
        }
    }

    public class CharacterController : Component
    {
        public float height = 2;

        // Moves the transform; a fall stops on whatever box lies below.
        public void Move(Vector3 motion)
        {
            // Only downward motion is checked here; Unity's CharacterController also blocks
            // sideways and upward moves against colliders.
            if (motion.y < 0 && Physics.Raycast(new Ray(transform.position, Vector3.down), out var hit, height / 2 - motion.y, ~0))
                motion.y = -MathF.Max(hit.distance - height / 2, 0);
            transform.position += motion;
        }
    }

    public static class Physics
    {
        public static bool queriesHitBackfaces;

        /// <summary>
        /// The trigger option is ignored and every collider counts; Unity uses it to include or
        /// skip triggers.
        /// </summary>
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance, int layerMask, QueryTriggerInteraction query = QueryTriggerInteraction.UseGlobal)
        {
            var hits = new List<RaycastHit>();
            foreach (var c in Object.FindObjectsByType<Collider>(FindObjectsSortMode.None))
                if ((layerMask >> c.gameObject.layer & 1) == 1 && c.Hit(ray, out float d) && d <= maxDistance)
                    hits.Add(new RaycastHit { point = ray.origin + ray.direction * d, distance = d, collider = c });
            return hits.ToArray();
        }

        public static bool Raycast(Ray ray, out RaycastHit hit, float maxDistance, int layerMask)
        {
            hit = RaycastAll(ray, maxDistance, layerMask).OrderBy(h => h.distance).FirstOrDefault();
            return hit.collider is not null;
        }

        public static bool Linecast(Vector3 start, Vector3 end, int layerMask) =>
            Raycast(new Ray(start, end - start), out _, (end - start).magnitude, layerMask);
    }
}
