using System.Collections.Generic;
using UnityEngine;

namespace ExpandedWeapons
{
    /// <summary>
    /// Builds a pickup's model from the held weapon: each visible mesh renderer
    /// is copied onto the pickup where it sat in the weapon, without the
    /// weapon's parts and joints, and one box collider is fitted around them.
    /// </summary>
    internal static class PickupModel
    {
        // Renderers on parts more than this many joints deep are left out.
        const int KeptSegments = 1;

        public static void Build(GameObject pickup, Weapon held)
        {
            // The physics material of the prefab's collider is kept for the
            // new one.
            PhysicMaterial material = null;
            // The material is read before the prefab's children, its collider among them, are
            // destroyed below.
            var old = pickup.GetComponentInChildren<BoxCollider>(true);
            if (old != null) material = old.sharedMaterial;

            // Removal runs in reverse with DestroyImmediate, so childCount shrinks at once. The
            // centring loop further down then sees only the new copies and BOX is not yet added.
            for (int i = pickup.transform.childCount - 1; i >= 0; i--)
                Object.DestroyImmediate(pickup.transform.GetChild(i).gameObject);

            var root = held.transform;
            var depth = SegmentDepths(held);
            var rootInverse = root.worldToLocalMatrix;

            bool any = false;
            var lo = Vector3.zero;
            var hi = Vector3.zero;
            foreach (var r in held.GetComponentsInChildren<MeshRenderer>(true))
            {
                var mesh = r.GetComponent<MeshFilter>();
                if (!r.enabled || mesh == null || mesh.sharedMesh == null) continue;
                if (!ActiveUnder(r.transform, root)) continue;
                if (Depth(r.transform, root, depth) > KeptSegments) continue;

                // The renderer's whole position, orientation and scale in the
                // weapon relative to the weapon, rebased onto the pickup, so
                // the assembled piece sits exactly where it did in the weapon.
                var world = rootInverse * r.transform.localToWorldMatrix;
                var c0 = (Vector3)world.GetColumn(0);
                var c1 = (Vector3)world.GetColumn(1);
                var c2 = (Vector3)world.GetColumn(2);

                var go = new GameObject(r.name) { layer = pickup.layer };
                go.transform.SetParent(pickup.transform, false);
                go.transform.localPosition = world.GetColumn(3);
                // Rotation and scale are rebuilt from the matrix columns, so any shear and the
                // sign of a mirrored scale are lost.
                go.transform.localRotation = Quaternion.LookRotation(c2, c1);
                go.transform.localScale = new Vector3(c0.magnitude, c1.magnitude, c2.magnitude);

                go.AddComponent<MeshFilter>().sharedMesh = mesh.sharedMesh;
                var copy = go.AddComponent<MeshRenderer>();
                copy.sharedMaterials = r.sharedMaterials;

                // The mesh's bounds taken through the same transform, so the
                // collider covers it.
                var bounds = mesh.sharedMesh.bounds;
                // Bits 0, 1 and 2 of k pick the -1 or +1 side on x, y and z, giving all eight box
                // corners.
                for (int k = 0; k < 8; k++)
                {
                    var corner = bounds.center + Vector3.Scale(bounds.extents,
                        new Vector3((k & 1) == 0 ? -1 : 1, (k & 2) == 0 ? -1 : 1, (k & 4) == 0 ? -1 : 1));
                    var w = world.MultiplyPoint3x4(corner);
                    if (!any) { lo = hi = w; any = true; }
                    else { lo = Vector3.Min(lo, w); hi = Vector3.Max(hi, w); }
                }
            }

            // Centred on the pickup.
            var offset = any ? (lo + hi) * 0.5f : Vector3.zero;
            for (int i = 0; i < pickup.transform.childCount; i++)
                pickup.transform.GetChild(i).localPosition -= offset;

            var box = new GameObject("BOX") { layer = pickup.layer };
            box.transform.SetParent(pickup.transform, false);
            var col = box.AddComponent<BoxCollider>();
            // With no renderer kept, a 0.5 cube is used.
            var size = any ? hi - lo : Vector3.one * 0.5f;
            // Only x is widened, to at least 0.3.
            size.x = Mathf.Max(size.x, 0.3f);   // a sliver is never hit, so never picked up
            col.size = size;
            col.sharedMaterial = material;

            // The constraints of the weapon's own drop, if it has one.
            var rb = pickup.GetComponent<Rigidbody>();
            var dropBody = held.weaponDrop != null ? held.weaponDrop.GetComponent<Rigidbody>() : null;
            if (rb != null)
                rb.constraints = dropBody != null ? dropBody.constraints : RigidbodyConstraints.FreezePositionX;
        }

        // How many joints lead from each jointed part of the weapon, following
        // the bodies they are connected to.
        static Dictionary<Transform, int> SegmentDepths(Weapon held)
        {
            var parents = new Dictionary<Transform, Joint>();
            foreach (var joint in held.GetComponentsInChildren<Joint>(true))
                if (joint.transform != held.transform) parents[joint.transform] = joint;

            var depth = new Dictionary<Transform, int>();
            foreach (var start in parents.Keys)
            {
                int steps = 0;
                // The 64-step cap ends the walk if joints link in a cycle.
                for (var t = start; t != null && parents.TryGetValue(t, out var up) && steps < 64; t = up.connectedBody ? up.connectedBody.transform : null)
                    steps++;
                depth[start] = steps;
            }
            return depth;
        }

        // Depth of the segment a renderer belongs to: the first jointed part
        // at or above it on the way to the root.
        static int Depth(Transform t, Transform root, Dictionary<Transform, int> depth)
        {
            for (; t != null && t != root; t = t.parent)
                if (depth.TryGetValue(t, out int d)) return d;
            // Renderers with no jointed part above them count as depth 0 and are kept.
            return 0;
        }

        // Only renderers whose objects are all active up to the weapon are
        // copied.
        static bool ActiveUnder(Transform t, Transform root)
        {
            for (; t != null && t != root; t = t.parent)
                if (!t.gameObject.activeSelf) return false;
            // This is false when t is not under root at all.
            return t == root;
        }
    }
}
