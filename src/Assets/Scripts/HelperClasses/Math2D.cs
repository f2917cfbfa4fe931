/*
 * Finds where segments p1–p2 and p3–p4 cross; it returns false for parallel segments or when the
 * crossing lies outside either segment.
 */
namespace Assets.Scripts.HelperClasses
{
    using UnityEngine;

    public static class Math2D
    {
        public static bool GetIntersection(Vector2 p1, Vector2 p2, Vector2 p3, Vector3 p4, out Vector2 intersection)
        {
            intersection = Vector2.zero;
            float denom = (p2.x - p1.x) * (p4.y - p3.y) - (p2.y - p1.y) * (p4.x - p3.x);
            if (Mathf.Approximately(denom, 0f))
            {
                return false;
            }

            float t = ((p3.x - p1.x) * (p4.y - p3.y) - (p3.y - p1.y) * (p4.x - p3.x)) / denom;
            float u = ((p3.x - p1.x) * (p2.y - p1.y) - (p3.y - p1.y) * (p2.x - p1.x)) / denom;
            // t and u are fractions along each segment: (0,0)-(2,0) against (1,-1)-(1,1) gives
            // denom 4, t 0.5 and u 0.5, so the point is (1,0).
            if (t < 0f || t > 1f || u < 0f || u > 1f)
            {
                return false;
            }

            intersection.x = p1.x + (t * (p2.x - p1.x));
            intersection.y = p1.y + (t * (p2.y - p1.y));
            return true;
        }
    }
}
