/*
 * BepInEx entry point: Awake stores the logger in Log, then either registers the weapons with
 * Weapon Framework or applies this assembly's attribute patches, and then applies the three
 * hand-made patch sets.
 */
using BepInEx;
using BepInEx.Logging;
using HarmonyLib;

namespace ExpandedWeapons
{
    [BepInPlugin(Guid, Name, Version)]
    [BepInDependency(FrameworkGuid, BepInDependency.DependencyFlags.SoftDependency)]
    public class Plugin : BaseUnityPlugin
    {
        public const string Guid = "stickfight.betterexpandedweaponspawns";
        public const string Name = "BetterExpandedWeaponSpawns";
        public const string Version = "1.1.3";

        const string FrameworkGuid = "stickfight.weaponframework";

        internal static ManualLogSource Log;

        void Awake()
        {
            // Set first, because FrameworkBridge and the patches write to Plugin.Log.
            Log = Logger;
            var harmony = new Harmony(Guid);

            // With Weapon Framework loaded the weapons are registered with it;
            // without it, this mod's own patches add them to the menu.
            if (BepInEx.Bootstrap.Chainloader.PluginInfos.ContainsKey(FrameworkGuid))
                FrameworkBridge.Register();
            else
                harmony.PatchAll(typeof(Plugin).Assembly);

            // Applied in both cases, since these classes patch through Harmony.Patch by hand and
            // PatchAll does not cover them.
            PickupFix.Apply(harmony);
            WhipPlane.Apply(harmony);
            ShieldAbsorb.Apply(harmony);

            Log.LogInfo($"{Name} {Version} loaded.");
        }
    }
}
