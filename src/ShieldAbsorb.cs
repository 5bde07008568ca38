using HarmonyLib;
using UnityEngine;

namespace ExpandedWeapons
{
    /// <summary>
    /// While a shot hits the shield in single player, the shield's armor
    /// neither bounces it nor protects for that hit, and the held gun's body
    /// part that was struck takes no damage from it. The armor's settings are
    /// restored after the hit.
    /// </summary>
    internal static class ShieldAbsorb
    {
        const string ShieldName = "8 Shield";  // the shield weapon's object name

        // the held gun's body part the current hit struck, null otherwise
        static BodyPart heldHit;

        // called from Plugin.Awake
        public static void Apply(Harmony h)
        {
            // The finalizer runs even if HitObject throws, so the armor is always restored.
            var hit = AccessTools.Method(typeof(ProjectileCollision), "HitObject");
            if (hit != null)
                h.Patch(hit,
                    prefix: new HarmonyMethod(typeof(ShieldAbsorb), nameof(BeforeHit)),
                    finalizer: new HarmonyMethod(typeof(ShieldAbsorb), nameof(AfterHit)));

            // the struck gun's body part is kept from taking damage during
            // such a hit
            var take = AccessTools.Method(typeof(BodyPart), "TakeDamageWithParticle",
                new[] { typeof(float), typeof(Vector3), typeof(Vector3), typeof(Controller), typeof(DamageType) });
            if (take != null)
                h.Patch(take,
                    prefix: new HarmonyMethod(typeof(ShieldAbsorb), nameof(BeforeDamage)));
        }

        // The armor's settings from before the hit.
        struct Saved { public Armor Armor; public float HealthProt; }

        // On a single-player hit to the shield, its armor stops bouncing and
        // protecting for the duration of the hit.
        static void BeforeHit(RaycastHit hit, out Saved __state)
        {
            // cleared first, so AfterHit restores only what was changed here
            __state = default;
            heldHit = null;
            if (hit.collider == null || MatchmakingHandler.IsNetworkMatch || !IsShield(hit.collider.transform)) return;

            var body = hit.rigidbody != null ? hit.rigidbody.GetComponent<BodyPart>() : null;
            if (body != null && body.isGun)
                heldHit = body;

            var armor = hit.collider.GetComponent<Armor>();
            // The armor is changed only when bounce was on, which is why AfterHit sets it back to
            // true.
            if (armor == null || !armor.bounce) return;       // Anything else, and anything without it, is unchanged.

            __state.Armor = armor;
            __state.HealthProt = armor.healthProt;
            armor.bounce = false;
            armor.healthProt = 0f;
        }

        static void AfterHit(Saved __state)
        {
            heldHit = null;
            // A default state has no Armor, so nothing was changed.
            if (__state.Armor == null) return;
            __state.Armor.bounce = true;
            __state.Armor.healthProt = __state.HealthProt;
        }

        /// <summary>
        /// Only the body part struck by this hit is spared; every other part takes damage as usual.
        /// </summary>
        static bool BeforeDamage(BodyPart __instance) => heldHit == null || __instance != heldHit;

        static bool IsShield(Transform t)
        {
            // The shield is recognised by the name on the struck object or on any of its parents.
            for (; t != null; t = t.parent) if (t.name == ShieldName) return true;
            return false;
        }
    }
}
