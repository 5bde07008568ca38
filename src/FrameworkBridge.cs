/*
 * Registers one framework weapon definition per vanilla weapon slot, built through Add, which
 * derives the id and sets the fields every entry shares. A few entries are then adjusted: the bow
 * gets ammo and takes its charge values from Bow's constants, and the god minigun and lava whip
 * get a ConfigurePickup callback that builds their pickup model through ModelledPickup. All
 * definitions are collected first, then handed to WeaponRegistry in one loop, and the total count
 * is logged.
 */
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;
using WeaponFramework;

namespace ExpandedWeapons
{
    /// <summary>
    /// Registers the weapons with Weapon Framework if it is present.
    /// Each one points at its existing slot.
    /// </summary>
    internal static class FrameworkBridge
    {
        /// <summary>Called from Plugin.Awake when the framework is loaded.</summary>
        public static void Register()
        {
            var list = new List<WeaponDefinition>();

            Add(list, VanillaWeapon.Shield,      "SHIELD",        "gadgets",  6, "Blocks bullets.");
            Add(list, VanillaWeapon.Fan,         "FAN",           "control",  4, "Blows everyone in front of you away.");
            Add(list, VanillaWeapon.RandomThrow, "BALL",          "party",    6, null);

            // Add returns the definition it stored, so fields set here still reach the registry.
            var bow = Add(list, VanillaWeapon.Crossbow, "BOW", "rifles",  8,
                          "Hold attack to draw, let go to shoot.");
            bow.Ammo = 5;
            bow.ChargeTime = Bow.DrawTime;
            bow.ChargePower = Bow.Overdraw;

            Add(list, VanillaWeapon.Lightsaber,  "LIGHTSABER",    "melee",    5,
                "A glowing blade. Fast swings, huge damage.");
            Add(list, VanillaWeapon.TinyMinigun, "TINY MINIGUN",  "heavy",    4,
                "A hundred tiny bullets. All spray, no punch.");
            Add(list, VanillaWeapon.MineLaser,   "LASER PLANTER", "gadgets",  3, null);
            Add(list, VanillaWeapon.HolySword,   "HOLY SWORD",    "godlike",  2, null);
            var god = Add(list, VanillaWeapon.GunGod, "GOD MINIGUN", "godlike", 1,
                          "Each hit sticks a golden sword in that strikes for 25 a moment later. 200 shots.");
            god.Ammo = 200;
            // The enum value cast to int is the slot index FindWeapon looks up on the player
            // prefab.
            god.ConfigurePickup = p => ModelledPickup(p, (int)VanillaWeapon.GunGod);
            Add(list, VanillaWeapon.LavaWhip,    "LAVA WHIP",     "lava",     2, null)
                .ConfigurePickup = p => ModelledPickup(p, (int)VanillaWeapon.LavaWhip);

            foreach (var w in list) WeaponRegistry.Add(w);

            Plugin.Log.LogInfo($"Weapon Framework found: the {list.Count} hidden weapons are in its weapon page.");
        }

        /// <summary>
        /// Builds the pickup's model from the weapon in that slot on the
        /// player prefab, if it can be found.
        /// </summary>
        static void ModelledPickup(GameObject pickup, int index)
        {
            var ch = ControllerHandler.Instance;
            // With no controller handler, no player prefab or no weapon found, the pickup is left
            // as it was.
            var held = ch != null && ch.playerPrefab != null
                ? Spawning.FindWeapon(ch.playerPrefab, index) : null;
            if (held != null) PickupModel.Build(pickup, held);
        }

        static WeaponDefinition Add(List<WeaponDefinition> list, VanillaWeapon w,
                                    string name, string category, int rarity,
                                    string description)
        {
            // The id is the name with its spaces removed and lower-cased behind the prefix, so
            // "TINY MINIGUN" becomes "bews.tinyminigun".
            var d = WeaponDefinition.FromExisting(
                "bews." + name.Replace(" ", "").ToLowerInvariant(), name, w);
            d.Category = category;
            d.Rarity = rarity;
            d.Description = description;
            // Off until chosen.
            d.OnByDefault = false;
            d.Mod = "Better Expanded Weapon Spawns";
            list.Add(d);
            return d;
        }
    }
}
