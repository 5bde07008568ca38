using HarmonyLib;
using UnityEngine;

namespace ExpandedWeapons
{
    /// <summary>
    /// Makes the new pickups behave: their punch force is removed, and the
    /// Specials' pickups are made heavier.
    /// </summary>
    internal static class PickupFix
    {
        // the least a Special's pickup weighs
        const float PickupMass = 60f;

        // called from Plugin.Awake
        public static void Apply(Harmony h)
        {
            var awake = AccessTools.Method(typeof(WeaponPickUp), "Awake");
            if (awake != null)
                h.Patch(awake, postfix: new HarmonyMethod(typeof(PickupFix), nameof(AfterAwake)));
        }

        static void AfterAwake(WeaponPickUp __instance)
        {
            // A Special's pickup is made at least as heavy as PickupMass.
            var body = __instance.GetComponent<Rigidbody>();
            // The mass is only ever raised, never lowered.
            if (body != null && body.mass < PickupMass && Specials.IsSpecial(__instance.id))
                body.mass = PickupMass;

            // Any PunchForce on the pickup is switched off and removed.
            foreach (var punch in __instance.GetComponentsInChildren<PunchForce>(true))
            {
                // The component is disabled first because Destroy takes effect only at the end of
                // the frame, and the force must not act before then.
                punch.enabled = false;
                Object.Destroy(punch);
            }
        }
    }
}
