/*
 * Adjusts the weapon selection data once the game builds its weapon list, so that weapons in the
 * "Special" category take the rarity, starting ammo and pickup object given by their Specials
 * entry. Weapons are found as children of the player's "Weapons" object, matched by the number at
 * the start of each child's name; WhipPlane uses the same lookup. When no pickup carries the right
 * id, one is cloned from an existing pickup. In network matches, special indices are removed from
 * the rarity list both when it is generated and before each random draw.
 */
using System;
using System.Collections.Generic;
using System.Text;
using HarmonyLib;
using UnityEngine;

namespace ExpandedWeapons
{
    [HarmonyPatch]
    internal static class Spawning
    {
        private static GameObject templates;

        /// <summary>
        /// Reads the leading digits of each child's name as a number, so "34 Lava Whip" gives 34.
        /// Children whose names do not start with a digit are skipped, and the first match is
        /// returned. Returns null when there is no "Weapons" child or no match.
        /// </summary>
        public static Weapon FindWeapon(GameObject player, int index)
        {
            Transform root = player.transform.Find("Weapons");
            if (root == null)
            {
                return null;
            }

            foreach (Transform t in root)
            {
                string name = t.name;
                int val = 0;
                int i = 0;
                while (i < name.Length && char.IsDigit(name[i]))
                {
                    val = val * 10 + (name[i] - '0');
                    i++;
                }
                if (i > 0 && val == index)
                {
                    return t.GetComponent<Weapon>();
                }
            }
            return null;
        }

        [HarmonyPostfix]
        [HarmonyPatch(typeof(WeaponSelectionHandler), "InitWeaponList")]
        private static void AfterInit(
            List<WeaponSelectionHandler.SingleWeaponUI> ___m_Weapons,
            GameObject[] ___m_WeaponObjects,
            GameObject ___m_PlayerObject)
        {
            // The first non-null weapon object with a WeaponPickUp is the fallback source for
            // cloned pickups.
            GameObject donor = null;
            foreach (GameObject p in ___m_WeaponObjects)
            {
                if (p != null && p.GetComponent<WeaponPickUp>() != null)
                {
                    donor = p;
                    break;
                }
            }

            StringBuilder line = new StringBuilder("Special weapons:");
            foreach (WeaponSelectionHandler.SingleWeaponUI w in ___m_Weapons)
            {
                if (w.Category != Specials.Category)
                {
                    continue;
                }

                Special sp = Specials.ByLabel(w.WeaponName);
                Weapon held = FindWeapon(___m_PlayerObject, w.WeaponIndex);
                // Entries whose name matches no Special, or whose weapon the player does not hold,
                // are left untouched.
                if (sp == null || held == null)
                {
                    continue;
                }

                w.Rarity = sp.Rarity;
                // An Ammo of zero keeps the weapon's own starting bullets.
                if (sp.Ammo > 0)
                {
                    held.startBullets = sp.Ammo;
                }

                WeaponPickUp have = held.weaponDrop != null
                    ? held.weaponDrop.GetComponent<WeaponPickUp>()
                    : null;
                if (have == null || have.id != sp.Index)
                {
                    // A pickup is only made when there is something to clone. Otherwise the
                    // weapon's drop is left as it was.
                    if (have != null || donor != null)
                    {
                        held.weaponDrop = MakePickup(
                            have != null ? have.gameObject : donor, sp.Index, held);
                    }
                }

                // The drop is written to the slot numbered by the Special's index, even when no
                // pickup could be made.
                ___m_WeaponObjects[sp.Index] = held.weaponDrop;
                // Builds a log line such as "Special weapons: Shield=on Bow=off".
                line.AppendFormat(" {0}={1}", sp.Label, w.IsLocallyActive ? "on" : "off");
            }
            Plugin.Log.LogInfo(line.ToString());
        }

        private static GameObject MakePickup(GameObject basePickup, byte index, Weapon held)
        {
            // The container is created once, inactive, and kept across scene loads, so every clone
            // parented under it stays inactive in the hierarchy.
            if (templates == null)
            {
                templates = new GameObject("ExpandedWeaponsTemplates");
                templates.SetActive(false);
                UnityEngine.Object.DontDestroyOnLoad(templates);
            }

            GameObject clone = UnityEngine.Object.Instantiate(basePickup, templates.transform, false);
            clone.name = "Pickup " + index;
            clone.GetComponent<WeaponPickUp>().id = index;
            PickupModel.Build(clone, held);
            return clone;
        }

        [HarmonyPostfix]
        [HarmonyPatch(typeof(WeaponSelectionHandler), "GenerateWeaponRarityArray")]
        private static void AfterGenerate(List<byte> ___m_WeaponRaritiesArray)
        {
            if (MatchmakingHandler.IsNetworkMatch)
            {
                // Removes every entry whose value is a special weapon index, so random draws
                // cannot pick them online.
                ___m_WeaponRaritiesArray.RemoveAll(delegate(byte b) { return Specials.IsSpecial(b); });
            }
        }

        [HarmonyPrefix]
        [HarmonyPatch(typeof(WeaponSelectionHandler), "GetRandomWeaponIndex")]
        private static void BeforeDraw(List<byte> ___m_WeaponRaritiesArray)
        {
            // Runs before each draw, so special entries are stripped even if the list changes
            // after generation.
            if (MatchmakingHandler.IsNetworkMatch && ___m_WeaponRaritiesArray != null)
            {
                ___m_WeaponRaritiesArray.RemoveAll(delegate(byte b) { return Specials.IsSpecial(b); });
            }
        }
    }
}
