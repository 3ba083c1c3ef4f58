/*
 * Geometry tests on the x/z plane for contact, model footprints and bomb blasts.
 */
using UnityEngine;

namespace RiverStrike
{
    public static class RiverContactRules
    {
        public static bool Swept(Vector3 previous, Vector3 next, Vector3 center, Vector2 radii)
        {
            // Dividing by the radii maps the ellipse to a unit circle, so contact means the
            // previous-to-next segment passes within 1 of the origin.
            Vector2 a = new Vector2((previous.x - center.x) / radii.x, (previous.z - center.z) / radii.y);
            Vector2 b = new Vector2((next.x - center.x) / radii.x, (next.z - center.z) / radii.y);
            return RiverGame.SegmentDistance(Vector2.zero, a, b) <= 1;
        }
        public static Vector2 Footprint(GameObject model, float padding)
        {
            var renderers = model.GetComponentsInChildren<Renderer>(); if (renderers.Length == 0) return new Vector2(2, 4);
            Bounds b = renderers[0].bounds; foreach (var r in renderers) b.Encapsulate(r.bounds);
            // Uses 70% of the merged half-extents, with minimums of 0.8 and 1.5, plus padding. A
            // model with no renderers falls back to 2 by 4.
            return new Vector2(Mathf.Max(.8f, b.extents.x * .7f) + padding, Mathf.Max(1.5f, b.extents.z * .7f) + padding);
        }
        public static bool InBlast(Vector3 p, Vector3 center)
        {
            float x = (p.x - center.x) / 32; float z = (p.z - center.z) / 55; return x * x + z * z <= 1;
        }
    }
}
