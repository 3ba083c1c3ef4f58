/*
 * Reduces mesh geometry to axis-aligned boxes covering only the part within the world height band
 * 6.3 to 7.7, and tests movement against those boxes. AddMesh and AddModel fill the list, storing
 * bounds in this component's local space. Contact converts a move into that space and returns the
 * kind of the first footprint the swept segment touches, or 0 if none.
 */
using System.Collections.Generic;
using UnityEngine;

namespace RiverStrike
{
    /// <summary>Obstacle kinds that RiverFlightObstacles.Contact reports: 1 terrain, 2 island peak,
    /// 3 tall tree, 4 a high obstacle such as a rock or a shore structure.</summary>
    public static class RiverTileModel
    {
        public const int RegionStructure = 4;
    }

    // Bakes tree and rock meshes into footprints within the flight altitude band.
    public sealed class RiverFlightObstacles : MonoBehaviour
    {
        /// <summary>
        /// The bounds are in this transform's local space; the kind is a RiverTileModel value.
        /// </summary>
        struct Footprint { public Bounds bounds; public int kind; }
        readonly List<Footprint> footprints = new List<Footprint>();
        public int Count { get { return footprints.Count; } }
        public void AddMesh(Mesh mesh, Matrix4x4 toWorld, int kind)
        {
            // Meshes that are unreadable on the CPU are skipped because their vertices cannot be
            // read.
            if (!mesh || !mesh.isReadable) return;
            var local = mesh.bounds;
            Vector3 center = toWorld.MultiplyPoint3x4(local.center);
            // Weighting the extents by row 1 of the matrix gives the half-height of the
            // transformed box, which allows a cheap rejection when the mesh cannot reach the band.
            float radius = Mathf.Abs(toWorld.m10) * local.extents.x +
                Mathf.Abs(toWorld.m11) * local.extents.y + Mathf.Abs(toWorld.m12) * local.extents.z;
            if (center.y - radius > 7.7f || center.y + radius < 6.3f) return;
            var v = mesh.vertices; var tri = mesh.triangles;
            bool found = false; Bounds slice = new Bounds();
            // Both vertices inside the band and edge crossings of the two band planes are
            // included. A triangle that passes through the band with no vertex inside it therefore
            // still adds to the slice.
            for (int i = 0; i < tri.Length; i += 3)
            {
                Vector3 a = toWorld.MultiplyPoint3x4(v[tri[i]]), b = toWorld.MultiplyPoint3x4(v[tri[i + 1]]),
                        c = toWorld.MultiplyPoint3x4(v[tri[i + 2]]);
                if (Mathf.Min(a.y, Mathf.Min(b.y, c.y)) > 7.7f ||
                    Mathf.Max(a.y, Mathf.Max(b.y, c.y)) < 6.3f) continue;
                AddVertex(a, ref found, ref slice); AddVertex(b, ref found, ref slice);
                AddVertex(c, ref found, ref slice);
                AddEdge(a, b, ref found, ref slice); AddEdge(b, c, ref found, ref slice);
                AddEdge(c, a, ref found, ref slice);
            }
            if (found)
                footprints.Add(new Footprint{bounds=slice,kind=kind});
        }
        void Include(Vector3 world, ref bool found, ref Bounds slice)
        {
            Vector3 p = transform.InverseTransformPoint(world);
            if (!found) { slice = new Bounds(p, Vector3.zero); found = true; }
            else slice.Encapsulate(p);
        }
        void AddVertex(Vector3 p, ref bool found, ref Bounds slice)
        { if (p.y >= 6.3f && p.y <= 7.7f) Include(p, ref found, ref slice); }
        void AddEdge(Vector3 a, Vector3 b, ref bool found, ref Bounds slice)
        {
            // Near-horizontal edges are skipped to avoid dividing by almost zero; their endpoints
            // are already handled by AddVertex.
            if (Mathf.Abs(a.y - b.y) < .0001f) return;
            for (int plane = 0; plane < 2; plane++)
            {
                float t = ((plane == 0 ? 6.3f : 7.7f) - a.y) / (b.y - a.y);
                if (t >= 0 && t <= 1) Include(Vector3.Lerp(a, b, t), ref found, ref slice);
            }
        }
        public void AddModel(Transform model, int kind)
        {
            foreach (var f in model.GetComponentsInChildren<MeshFilter>())
                AddMesh(f.sharedMesh, f.transform.localToWorldMatrix, kind);
        }
        public int Contact(Vector3 previous, Vector3 next)
        {
            if (!isActiveAndEnabled) return 0;
            Vector3 a = transform.InverseTransformPoint(previous),
                    b = transform.InverseTransformPoint(next);
            foreach (Footprint footprint in footprints)
            {
                var footprintBounds = footprint.bounds;
                // The half-size is 85% of the extents (at least .2) plus a margin of 1.4 in x and
                // 1.7 in z. For example, an x extent of 2 gives 1.7+1.4=3.1.
                Vector2 halfSize = new Vector2(Mathf.Max(.2f, footprintBounds.extents.x * .85f) + 1.4f,
                    Mathf.Max(.2f, footprintBounds.extents.z * .85f) + 1.7f);
                // Footprints whose z range the move cannot reach are skipped before the swept
                // test.
                if (Mathf.Max(a.z, b.z) < footprintBounds.center.z - halfSize.y ||
                    Mathf.Min(a.z, b.z) > footprintBounds.center.z + halfSize.y) continue;
                // Swept test, so a fast move cannot step over a footprint.
                if (RiverContactRules.Swept(a, b, footprintBounds.center, halfSize)) return footprint.kind;
            }
            return 0;
        }
    }
}
