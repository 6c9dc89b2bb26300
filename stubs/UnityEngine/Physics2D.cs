// Stand-in for the Unity engine: 2D colliders and their overlap test.
using System;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Only useTriggers is honored here, unlike Unity's filter, which can also restrict by layer,
    /// depth and normal angle.
    /// </summary>
    public struct ContactFilter2D
    {
        public bool useTriggers;
    }

    public abstract class Collider2D : Behaviour
    {
        public bool isTrigger;
        public Vector2 offset;

        // Fills results with the other active colliders that overlap this one; returns their count
        public int Overlap(ContactFilter2D contactFilter, Collider2D[] results)
        {
            int count = 0;
            foreach (var go in Host.Objects.Where(g => g.activeInHierarchy).ToList())
                foreach (var other in go.components.OfType<Collider2D>())
                {
                    if (count >= results.Length) return count;
                    if (other == this || !other.enabled || (other.isTrigger && !contactFilter.useTriggers)) continue;
                    if (Overlaps(this, other)) results[count++] = other;
                }
            return count;
        }

        static bool Overlaps(Collider2D a, Collider2D b)
        {
            if (a is BoxCollider2D ba && b is BoxCollider2D bb)
            {
                Vector2 ca = ba.Center, cb = bb.Center;
                // Box size here ignores the transform's scale, unlike Unity, where the collider's
                // world extent grows with the object's scale.
                return Math.Abs(ca.x - cb.x) < (ba.size.x + bb.size.x) / 2 && Math.Abs(ca.y - cb.y) < (ba.size.y + bb.size.y) / 2;
            }
            if (a is EdgeCollider2D) (a, b) = (b, a);
            return a is BoxCollider2D box && b is EdgeCollider2D edge && edge.Touches(box);
        }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = new Vector2(1, 1);
        internal Vector2 Center => (Vector2)transform.position + offset;
    }

    public class EdgeCollider2D : Collider2D
    {
        public Vector2[] points = new Vector2[0];

        // Does any segment cross the box (Liang–Barsky)
        internal bool Touches(BoxCollider2D box)
        {
            Vector2 origin = (Vector2)transform.position + offset, c = box.Center;
            float minX = c.x - box.size.x / 2, maxX = c.x + box.size.x / 2, minY = c.y - box.size.y / 2, maxY = c.y + box.size.y / 2;
            for (int i = 0; i + 1 < points.Length; i++)
            {
                Vector2 p = origin + points[i], d = points[i + 1] - points[i];
                float t0 = 0, t1 = 1;
                if (Clip(-d.x, p.x - minX, ref t0, ref t1) && Clip(d.x, maxX - p.x, ref t0, ref t1)
                    && Clip(-d.y, p.y - minY, ref t0, ref t1) && Clip(d.y, maxY - p.y, ref t0, ref t1))
                    return true;
            }
            return false;
        }

        static bool Clip(float p, float q, ref float t0, ref float t1)
        {
            if (p == 0) return q >= 0;
            float r = q / p;
            if (p < 0) { if (r > t1) return false; if (r > t0) t0 = r; }
            else { if (r < t0) return false; if (r < t1) t1 = r; }
            return true;
        }
    }
}
