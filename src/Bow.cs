using HarmonyLib;
using UnityEngine;

namespace ExpandedWeapons
{
    /// <summary>
    /// Hold attack to draw. Nothing is fired while held; releasing looses the shot.
    /// </summary>
    [HarmonyPatch]
    internal static class Bow
    {
        internal const float DrawTime = 0.6f;      // seconds from nocked to drawn
        const float MinDraw = 0.15f;      // 15%
        internal const float Overdraw = 1.4f;

        /// <summary>
        /// Charged weapons get this handling only outside network matches; online they fall through
        /// to the game's own attack.
        /// </summary>
        static bool IsCharged(Fighting f) =>
            f != null && f.weapon != null &&
            f.weapon.isCharged &&
            !MatchmakingHandler.IsNetworkMatch;

        [HarmonyPrefix, HarmonyPatch(typeof(Controller), "Attack")]
        static bool BeforeAttack(Fighting ___fighting) => !IsCharged(___fighting);

        [HarmonyPostfix, HarmonyPatch(typeof(Controller), "Update")]
        static void AfterUpdate(Controller __instance, Fighting ___fighting,
            CharacterActions ___mPlayerActions, bool ___mHasControl,
            CharacterInformation ___info)
        {
            if (!IsCharged(___fighting) || ___mPlayerActions == null || __instance.isAI) return;
            if (__instance.inactive || PauseManager.isPaused ||
                (___info != null && ___info.isDead) ||
                (!GameManager.inFight && !GameManager.stillInMenu)) return;

            var weapon = ___fighting.weapon;

            if (___mHasControl && ___mPlayerActions.PunchOrFire.IsPressed)
            {
                // charged here, past full
                float max = weapon.maxChargeTime * Overdraw;
                // The rate is max / DrawTime, so a full overdraw always takes 0.6 s whatever
                // maxChargeTime is. With maxChargeTime 1, the cap is 1.4 and the charge grows by
                // about 2.33 per second.
                weapon.currentCharge = Mathf.Min(max, weapon.currentCharge + Time.deltaTime * max / DrawTime);
            }
            else if (___mPlayerActions.PunchOrFire.WasReleased && weapon.currentCharge > 0f)
            {
                bool fired = false;
                // Releasing below 15% of maxChargeTime (0.15 when it is 1) fires nothing, and the
                // charge is cleared below.
                if (___mHasControl && weapon.currentCharge >= weapon.maxChargeTime * MinDraw)
                {
                    // the shot leaves with what was drawn, and the outcome is
                    // read back rather than assumed
                    float counter = ___fighting.counter;
                    // This calls Fighting.Attack directly, so the prefix on Controller.Attack does
                    // not block it.
                    ___fighting.Attack();
                    // A drop in counter is taken as proof the shot went out.
                    fired = ___fighting.counter < counter;
                }

                // a shot that did not leave is cleared; one that did is
                // cleared by AfterShoot
                if (!fired) weapon.currentCharge = 0f;
            }
        }

        // The charge is spent once the shot is fired.
        [HarmonyPostfix, HarmonyPatch(typeof(Weapon), "ActuallyShoot")]
        static void AfterShoot(Weapon __instance)
        {
            if (__instance.isCharged && !MatchmakingHandler.IsNetworkMatch)
                __instance.currentCharge = 0f;
        }
    }
}
