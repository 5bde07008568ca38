// Stand-in for the Weapon Framework plug-in: the game's weapon slots, a weapon's definition and
// the registry behind its weapon page. The host reads the page to show it and to build pickups.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace WeaponFramework
{
    /// <summary>The game's weapons by their slot numbers.</summary>
    public enum VanillaWeapon
    {
        Shield = 8,
        Fan = 9,
        RandomThrow = 11,
        Crossbow = 13,
        Lightsaber = 15,
        TinyMinigun = 18,
        MineLaser = 28,
        HolySword = 29,
        GunGod = 30,
        LavaWhip = 34,
    }

    /// <summary>One weapon on the framework's page.</summary>
    public class WeaponDefinition
    {
        public string Id;
        public string Name;
        public VanillaWeapon Slot;
        public string Category;
        public int Rarity;
        public int Ammo;
        public float ChargeTime;
        public float ChargePower;
        public bool OnByDefault = true;
        public string Mod;
        public string Description;
        // called with a new pickup of this weapon, to build its model
        public Action<GameObject> ConfigurePickup;

        /// <summary>A definition that uses an existing weapon slot of the game.</summary>
        public static WeaponDefinition FromExisting(string id, string name, VanillaWeapon weapon) =>
            new WeaponDefinition { Id = id, Name = name, Slot = weapon };
    }

    public static class WeaponRegistry
    {
        static readonly List<WeaponDefinition> page = new List<WeaponDefinition>();

        /// <summary>The weapon page: the definitions in the order they were added.</summary>
        public static IReadOnlyList<WeaponDefinition> Weapons => page;

        public static void Add(WeaponDefinition definition)
        {
            if (page.Exists(d => d.Id == definition.Id))
                throw new ArgumentException($"A weapon with the id {definition.Id} is already registered.");
            page.Add(definition);
        }
    }
}
