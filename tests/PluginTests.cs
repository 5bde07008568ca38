/*
 * Checks which game methods carry the plug-in's Harmony patches when it loads without Weapon
 * Framework and with it, and what it then adds to the framework's registry. PluginTests unloads
 * and reloads without the framework inside its one test. FrameworkTests loads once with the
 * framework through a class fixture that unloads on disposal, so the GameTest classes load it
 * again without. The shared predicate Patched reads Harmony's patch owners for a method.
 */
using System;
using System.Linq;
using HarmonyLib;
using UnityEngine;
using WeaponFramework;
using Xunit;

namespace ExpandedWeapons.Tests
{
    public class PluginTests
    {
        /// <summary>
        /// Methods patched whether or not the framework is present.
        /// </summary>
        internal static readonly (Type Type, string Method)[] HandPatched =
        {
            (typeof(WeaponPickUp), "Awake"), (typeof(Fighting), "Start"),
            (typeof(ProjectileCollision), "HitObject"), (typeof(BodyPart), "TakeDamageWithParticle"),
        };

        /// <summary>
        /// Methods patched only when the framework is absent; FrameworkTests checks that two of
        /// them are left alone.
        /// </summary>
        static readonly (Type Type, string Method)[] PatchAllPatched =
        {
            (typeof(WeaponSelectionHandler), "Start"), (typeof(WeaponSelectionHandler), "GetWeaponObjectFromPlayer"),
            (typeof(WeaponSelectionHandler), "InitWeaponList"), (typeof(WeaponSelectionHandler), "GenerateWeaponRarityArray"),
            (typeof(WeaponSelectionHandler), "GetRandomWeaponIndex"), (typeof(Controller), "Update"),
            (typeof(Controller), "Attack"), (typeof(Weapon), "ActuallyShoot"),
        };

        /// <summary>
        /// GetPatchInfo gives null for an unpatched method, and comparing with true turns that null
        /// into false. Owners holds the Harmony ids of a method's patches.
        /// </summary>
        internal static bool Patched((Type Type, string Method) m) =>
            Harmony.GetPatchInfo(AccessTools.Method(m.Type, m.Method))?.Owners.Contains(Plugin.Guid) == true;

        [Fact]
        public void AwakeWithoutTheFrameworkPatchesTheGame()
        {
            // Unloading removes the patches and the loaded flag, and the log is emptied so only
            // this load's lines are checked.
            Host.Unload();
            Host.Log();
            Host.Load();

            Assert.All(HandPatched.Concat(PatchAllPatched), m => Assert.True(Patched(m), m.Method));
            Assert.Contains("BetterExpandedWeaponSpawns 1.1.3 loaded.", Host.Log());
        }
    }

    /// <summary>The plug-in loaded with Weapon Framework, once for these tests.</summary>
    public class FrameworkTests : IClassFixture<FrameworkTests.Loaded>
    {
        /// <summary>
        /// xUnit builds this once before the class's first test, hands it to each test, and
        /// disposes it after the last.
        /// </summary>
        public sealed class Loaded : IDisposable
        {
            public readonly string Log;

            public Loaded()
            {
                Host.Unload();
                Host.Log();
                Scene.LoadPlugin(true);
                // The load's log is kept here, since any later Host.Log call would clear it.
                Log = Host.Log();
            }

            // The other tests want the plug-in loaded without the framework.
            public void Dispose() => Host.Unload();
        }

        readonly Loaded loaded;

        public FrameworkTests(Loaded loaded) { this.loaded = loaded; }

        static WeaponDefinition Definition(string id) => WeaponRegistry.Weapons.Single(d => d.Id == id);

        [Fact]
        public void AwakeWithTheFrameworkHandsTheWeaponsOver()
        {
            // With the framework the plug-in hands its ten weapons to the registry instead of
            // patching the page and the controller.
            Assert.Contains("Weapon Framework found: the 10 hidden weapons are in its weapon page.", loaded.Log);
            Assert.Contains("BetterExpandedWeaponSpawns 1.1.3 loaded.", loaded.Log);
            Assert.All(PluginTests.HandPatched, m => Assert.True(PluginTests.Patched(m), m.Method));
            Assert.False(PluginTests.Patched((typeof(WeaponSelectionHandler), "Start")));
            Assert.False(PluginTests.Patched((typeof(Controller), "Update")));

            // Definitions are added in slot order, from 8 to 34.
            Assert.Equal(new[] { 8, 9, 11, 13, 15, 18, 28, 29, 30, 34 }, WeaponRegistry.Weapons.Select(d => (int)d.Slot));
            var tiny = Definition("bews.tinyminigun");
            Assert.Equal(("TINY MINIGUN", "heavy", 4, false), (tiny.Name, tiny.Category, tiny.Rarity, tiny.OnByDefault));
            var bow = Definition("bews.bow");
            // The bow's 0.6 and 1.4 are the charge figures behind FighterTests' 0.1 × 1.4 / 0.6.
            Assert.Equal((5, 0.6f, 1.4f), (bow.Ammo, bow.ChargeTime, bow.ChargePower));
            Assert.Equal(200, Definition("bews.godminigun").Ammo);
            // Only the god minigun and the lava whip get a ConfigurePickup.
            Assert.Equal(new[] { "bews.godminigun", "bews.lavawhip" },
                WeaponRegistry.Weapons.Where(d => d.ConfigurePickup != null).Select(d => d.Id));
        }

        [Fact]
        public void ConfigurePickupModelsThePickupOnThePlayersWeapon()
        {
            var player = Scene.Player();
            // The handler's Awake makes it ControllerHandler.Instance, and its playerPrefab is the
            // player whose held weapon the pickup copies.
            new GameObject("ControllerHandler").AddComponent<ControllerHandler>().playerPrefab = player;
            var pickup = Scene.Pickup(null, 30);

            Definition("bews.godminigun").ConfigurePickup(pickup);

            var held = player.transform.Find("Weapons").Find("30 God Minigun").GetComponentInChildren<MeshFilter>();
            Assert.Equal(new[] { "Model", "BOX" }, pickup.transform.Cast<Transform>().Select(t => t.name));
            // The pickup shares the held weapon's mesh rather than a copy.
            Assert.Same(held.sharedMesh, pickup.transform.Find("Model").GetComponent<MeshFilter>().sharedMesh);
        }

        [Fact]
        public void ConfigurePickupWithoutAPlayerPrefabLeavesThePickup()
        {
            // A handler with no playerPrefab leaves the pickup with only the Collider child that
            // Scene.Pickup gave it.
            new GameObject("ControllerHandler").AddComponent<ControllerHandler>();
            var pickup = Scene.Pickup(null, 34);

            Definition("bews.lavawhip").ConfigurePickup(pickup);

            Assert.Equal(new[] { "Collider" }, pickup.transform.Cast<Transform>().Select(t => t.name));
        }
    }
}
