/*
 * Hooks the fighter's Start so that a player holding the weapon with index 34 gets its jointed
 * parts kept on one plane. Start frees the Rigidbody constraints on every child body and attaches
 * WhipFlat. WhipFlat then pins those bodies to the root's x coordinate on every physics step. Both
 * steps do nothing in a network match.
 */
using HarmonyLib;
using UnityEngine;

// Holds the whip's parts flat on the weapon's own axial line.
// Client-side only - on a network match it is left alone.
namespace ExpandedWeapons
{
    internal static class WhipPlane
    {
        private const int WhipIndex = 34;

        /// <summary>
        /// Must be called with the plugin's Harmony instance. If Fighting has no Start method,
        /// nothing is patched.
        /// </summary>
        public static void Apply(Harmony h)
        {
            var start = AccessTools.Method(typeof(Fighting), "Start");
            if (start != null)
            {
                h.Patch(start, postfix: new HarmonyMethod(typeof(WhipPlane), "AfterStart"));
            }
        }

        private static void AfterStart(Fighting __instance)
        {
            GameObject player = __instance.gameObject;
            Weapon held = Spawning.FindWeapon(player, WhipIndex);
            if (held == null || MatchmakingHandler.IsNetworkMatch)
            {
                return;
            }

            // Inactive children are included. The root's own body is skipped, so only the parts
            // are freed and WhipFlat takes over holding them on the plane.
            foreach (Rigidbody body in held.GetComponentsInChildren<Rigidbody>(true))
            {
                if (body.transform != held.transform)
                {
                    body.constraints = RigidbodyConstraints.None;
                }
            }
            // Prevents a second WhipFlat if Start runs again on the same weapon.
            if (held.GetComponent<WhipFlat>() == null)
            {
                held.gameObject.AddComponent<WhipFlat>();
            }
        }
    }

    internal class WhipFlat : MonoBehaviour
    {
        private Rigidbody[] parts;

        private void FixedUpdate()
        {
            if (MatchmakingHandler.IsNetworkMatch)
            {
                return;
            }

            // The child bodies are gathered once, on the first physics step. Bodies added later
            // are not tracked, and destroyed ones appear as null and are skipped.
            if (parts == null)
            {
                var list = new System.Collections.Generic.List<Rigidbody>();
                foreach (Rigidbody body in GetComponentsInChildren<Rigidbody>(true))
                {
                    if (body.transform != transform)
                    {
                        list.Add(body);
                    }
                }
                parts = list.ToArray();
            }

            float xAxis = transform.position.x;
            for (int i = 0; i < parts.Length; i++)
            {
                Rigidbody body = parts[i];
                // Inactive and kinematic bodies are left to whatever controls them.
                if (body == null || !body.gameObject.activeInHierarchy || body.isKinematic)
                {
                    continue;
                }

                Vector3 pos = body.position;
                // The 0.0005 tolerance avoids writing a position when the part is already on the
                // plane.
                if (Mathf.Abs(pos.x - xAxis) > 0.0005f)
                {
                    body.position = new Vector3(xAxis, pos.y, pos.z);
                }

                Vector3 vel = body.velocity;
                if (vel.x != 0f)
                {
                    body.velocity = new Vector3(0f, vel.y, vel.z);
                }

                Vector3 av = body.angularVelocity;
                // Only spin about the x axis is kept, so parts rotate within the y–z plane.
                if (av.y != 0f || av.z != 0f)
                {
                    body.angularVelocity = new Vector3(av.x, 0f, 0f);
                }
            }
        }
    }
}
