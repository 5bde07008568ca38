/*
 * Drives the plug-in from the outside: Main registers it through Scene, builds the player and then
 * takes one of two paths, the framework listing alone or the weapon page followed by the fight.
 * Each step calls the engine messages by hand (Start, Update, FixedUpdate) and sets what the
 * engine would set, such as Time.deltaTime and the attack action's flags, before reading the
 * results back. MatchmakingHandler.IsNetworkMatch is a static shared by every step, so each place
 * that turns it on sets it back to false before going on.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using WeaponFramework;

/// <summary>
/// The start: loads the plug-in as the mod loader does, then plays the game's part and prints
/// what comes back. With --framework, Weapon Framework is loaded too and its page is shown.
/// </summary>
static class Program
{
    static void Main(string[] args)
    {
        bool framework = args.Contains("--framework");
        Scene.LoadPlugin(framework);
        var player = Scene.Player();
        if (framework)
        {
            FrameworkPage(player);
            return;
        }
        WeaponPage(player);
        Fight(player);
    }

    static void WeaponPage(GameObject player)
    {
        var page = Scene.Page(player);
        // Start is sent by hand, as the engine would send it; SendMessage reaches only the scripts
        // on the page's own object, so nothing below it gets Start here.
        page.gameObject.SendMessage("Start");

        Console.WriteLine("\nWeapon page rows:");
        // Enumerating a Transform walks its direct children; the Back button has no
        // WeaponCategoryTAG and is left out.
        foreach (Transform row in page.transform.Find("Rows"))
            if (row.GetComponent<WeaponCategoryTAG>() != null)
                Console.WriteLine($"  {row.name,-8} y {((RectTransform)row).anchoredPosition.y}");
        Console.WriteLine("Special row:");
        var specials = page.transform.Find("Rows").Find("Special").Find("Grid");
        foreach (var toggle in specials.GetComponentsInChildren<Toggle>())
        {
            var rt = (RectTransform)toggle.transform;
            var label = toggle.GetComponentInChildren<TMPro.TextMeshProUGUI>();
            // The x printed is the toggle's left edge, its centre minus half its width: a toggle
            // centred at 128 and 120 wide prints 68.0.
            Console.WriteLine($"  {label.text,-14} x {rt.anchoredPosition.x - rt.sizeDelta.x / 2f,7:0.0}  width {rt.sizeDelta.x,6:0.0}  font {label.fontSize:0.00}");
        }
        Console.WriteLine("Pickups in the table:");
        // Every slot listed in Scene.Hidden must hold a pickup with a WeaponPickUp by now, or this
        // line throws.
        foreach (var (slot, _) in Scene.Hidden)
            Console.WriteLine($"  slot {slot,2}: id {page.m_WeaponObjects[slot].GetComponent<WeaponPickUp>().id,2}, {Describe(page.m_WeaponObjects[slot])}");

        // The three toggles are switched on first, then the list and the rarity array are rebuilt
        // in that order, and only then are the draws made.
        foreach (var name in new[] { "Bow", "God Minigun", "Lava Whip" })
            specials.Find(name).GetComponent<Toggle>().isOn = true;
        page.InitWeaponList();
        page.GenerateWeaponRarityArray();
        Console.WriteLine("Draws offline: " + string.Join(" ", Enumerable.Range(0, 20).Select(_ => page.GetRandomWeaponIndex())));
        // The same page is drawn from again with the network flag on, and the flag is reset at
        // once so the later steps run offline.
        MatchmakingHandler.IsNetworkMatch = true;
        Console.WriteLine("Draws online:  " + string.Join(" ", Enumerable.Range(0, 20).Select(_ => page.GetRandomWeaponIndex())));
        MatchmakingHandler.IsNetworkMatch = false;

        // the game's spawner copies the table's pickup into the scene
        foreach (var slot in new[] { 30, 1 })
        {
            // The copy has no parent, so unlike a pickup under the inactive Prefabs object it is
            // active and its scripts get Awake; slot 1 is the pickup Scene.Page built, with mass
            // 20 and one PunchForce.
            var spawned = UnityEngine.Object.Instantiate(page.m_WeaponObjects[slot], null, false);
            Console.WriteLine($"Spawned pickup {slot}: mass {spawned.GetComponent<Rigidbody>().mass}, " +
                $"PunchForce left {spawned.GetComponentsInChildren<PunchForce>(true).Length}");
        }
    }

    static void Fight(GameObject player)
    {
        var controller = Scene.Fighter(player);
        var fighting = controller.fighting;
        var bow = fighting.weapon;
        var fire = controller.mPlayerActions.PunchOrFire;

        Console.WriteLine("\nBow, attack held:");
        // Eight updates of 0.1 s hold the attack for 0.8 s, short of the bow's maxChargeTime of 1
        // set in Scene.Player.
        Time.deltaTime = 0.1f;
        fire.IsPressed = true;
        for (int i = 1; i <= 8; i++)
        {
            player.BroadcastMessage("Update");
            Console.WriteLine($"  {i * 0.1f:0.0} s: charge {bow.currentCharge:0.000}");
        }
        Release(player, fighting, "released");

        // A single 0.02 s frame stands for a short tap, to set against the long hold above.
        Time.deltaTime = 0.02f;
        fire.IsPressed = true;
        player.BroadcastMessage("Update");
        Console.WriteLine($"Tap of 0.02 s: charge {bow.currentCharge:0.000}");
        Release(player, fighting, "tap released");

        // Scene gives this plate an Armor with bounce on and healthProt 0.5, and a BodyPart marked
        // as a gun.
        var plate = player.transform.Find("Weapons").Find("8 Shield").Find("Plate");
        var armor = plate.GetComponent<Armor>();
        var gun = plate.GetComponent<BodyPart>();
        var shot = new GameObject("Shot").AddComponent<ProjectileCollision>();
        shot.damage = 30f;
        var hit = new RaycastHit { collider = plate.GetComponent<Collider>(), rigidbody = plate.GetComponent<Rigidbody>() };
        // The same shot and plate take both hits, so whatever the first hit changes carries into
        // the second.
        foreach (var online in new[] { false, true })
        {
            MatchmakingHandler.IsNetworkMatch = online;
            shot.HitObject(hit);
            Console.WriteLine($"Shot on the shield {(online ? "online " : "offline")}: bounces {shot.bounces}, " +
                $"gun part health {gun.health}, armour bounce {armor.bounce} healthProt {armor.healthProt}");
        }
        MatchmakingHandler.IsNetworkMatch = false;

        // SendMessage calls Start only on the scripts of the player's own object, not on its
        // weapons.
        player.SendMessage("Start");
        var whip = player.transform.Find("Weapons").Find("34 Lava Whip");
        var part = whip.Find("Part 2").GetComponent<Rigidbody>();
        Console.WriteLine($"\nWhip after Start: part constraints {part.constraints}, weapon's scripts " +
            string.Join(", ", whip.GetComponentsInChildren<MonoBehaviour>().Select(b => b.GetType().Name)));
        // Nothing simulates physics here, so the part is moved and set moving by hand, and only
        // the FixedUpdate broadcast can change these values afterwards.
        part.position += new Vector3(0.3f, 0f, 0f);
        part.velocity = new Vector3(0.5f, 1f, 0f);
        part.angularVelocity = new Vector3(1f, 2f, 3f);
        Console.WriteLine($"  pushed: x {part.position.x:0.000} (weapon's x {whip.position.x:0.000}), velocity {part.velocity}, spin {part.angularVelocity}");
        player.BroadcastMessage("FixedUpdate");
        Console.WriteLine($"  after a physics step: x {part.position.x:0.000}, velocity {part.velocity}, spin {part.angularVelocity}");
    }

    // one frame with attack let go; the shot left when the time since the last attack went down
    static void Release(GameObject player, Fighting fighting, string what)
    {
        var fire = player.GetComponent<Controller>().mPlayerActions.PunchOrFire;
        fire.IsPressed = false;
        fire.WasReleased = true;
        // Taken before the frame, so the comparison after it can tell whether the counter dropped.
        float counter = fighting.counter;
        player.BroadcastMessage("Update");
        // Cleared straight after the frame, so a later Update does not see the same release a
        // second time.
        fire.WasReleased = false;
        Console.WriteLine($"  {what}: {(fighting.counter < counter ? "the shot left" : "nothing fired")}, charge {fighting.weapon.currentCharge:0.000}");
    }

    static void FrameworkPage(GameObject player)
    {
        // The ControllerHandler gets the player as its prefab before the registry is read.
        new GameObject("ControllerHandler").AddComponent<ControllerHandler>().playerPrefab = player;

        Console.WriteLine("\nWeapon Framework's page:");
        foreach (var d in WeaponRegistry.Weapons)
            Console.WriteLine($"  {d.Id,-18} {d.Name,-14} slot {(int)d.Slot,2}  {d.Category,-8} rarity {d.Rarity}  ammo {d.Ammo,3}  " +
                $"charge {d.ChargeTime}/{d.ChargePower}  on {d.OnByDefault}  {d.Mod}  {d.Description}");

        foreach (var d in WeaponRegistry.Weapons.Where(d => d.ConfigurePickup != null))
        {
            // Each pickup is built fresh with no parent and with its slot as its id, then handed
            // to that weapon's ConfigurePickup.
            var pickup = Scene.Pickup(null, (int)d.Slot);
            d.ConfigurePickup(pickup);
            Console.WriteLine($"Pickup of {d.Name}: {Describe(pickup)}");
        }
    }

    // a pickup's parts and its box
    static string Describe(GameObject pickup)
    {
        // Every child but BOX counts as a part; BOX must exist, because its BoxCollider size is
        // read.
        var parts = pickup.transform.Cast<Transform>().Where(t => t.name != "BOX").Select(t => t.name);
        return $"parts [{string.Join(", ", parts)}], box {pickup.transform.Find("BOX").GetComponent<BoxCollider>().size}";
    }
}
