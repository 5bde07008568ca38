using BepInEx;
using BepInEx.Bootstrap;
using ExpandedWeapons;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The host's part, built in code: the loader adding the plug-in, and the game's objects as its
/// scene would hold them (the player and its weapons, the weapon page, the pickups, a fighter).
/// </summary>
public static class Scene
{
    public const string FrameworkGuid = "stickfight.weaponframework";

    // the page's category rows and the ordinary weapons in them, numbered from slot 1 on
    static readonly string[][] Rows =
    {
        new[] { "Pistols", "Pistol", "Revolver" },
        new[] { "Rifles", "Sniper", "Rifle" },
        new[] { "Heavy", "Minigun" },
    };

    public static readonly (byte Slot, string Name)[] Hidden =
    {
        (8, "Shield"), (9, "Fan"), (11, "Ball"), (13, "Bow"), (15, "Lightsaber"),
        (18, "Tiny Minigun"), (28, "Laser Planter"), (29, "Holy Sword"), (30, "God Minigun"), (34, "Lava Whip"),
    };

    /// <summary>The loader's part: with the framework, its GUID is in the table first.</summary>
    public static void LoadPlugin(bool framework)
    {
        if (framework) Chainloader.PluginInfos[FrameworkGuid] = new BepInPlugin(FrameworkGuid, "Weapon Framework", "1.0.0");
        Chainloader.PluginInfos[Plugin.Guid] = new BepInPlugin(Plugin.Guid, Plugin.Name, Plugin.Version);
        new GameObject("BepInEx_Manager").AddComponent<Plugin>();
    }

    /// <summary>
    /// The player, whose "Weapons" holds the ordinary weapons and the hidden ones, each a
    /// "&lt;slot&gt; &lt;name&gt;" with a Weapon and a visible mesh.
    /// </summary>
    public static GameObject Player()
    {
        var player = new GameObject("Player");
        var weapons = Child(player.transform, "Weapons").transform;
        byte slot = 1;
        foreach (var row in Rows)
            for (int i = 1; i < row.Length; i++) Weapon(weapons, slot++, row[i]);
        foreach (var (s, name) in Hidden) Weapon(weapons, s, name);

        var bow = weapons.Find("13 Bow").GetComponent<Weapon>();
        bow.isCharged = true;
        bow.maxChargeTime = 1f;

        // the shield's plate, held as a gun
        var plate = Child(weapons.Find("8 Shield"), "Plate");
        plate.AddComponent<BoxCollider>();
        var armor = plate.AddComponent<Armor>();
        armor.bounce = true;
        armor.healthProt = 0.5f;
        plate.AddComponent<Rigidbody>();
        plate.AddComponent<BodyPart>().isGun = true;

        // the whip's chain: each part joined to the one before, the first to the weapon
        var whip = weapons.Find("34 Lava Whip");
        var body = whip.gameObject.AddComponent<Rigidbody>();
        body.constraints = RigidbodyConstraints.FreezePositionX;
        for (int i = 1; i <= 3; i++)
        {
            var part = Model(whip, "Part " + i, new Vector3(0.05f, 0.05f, 0.4f));
            part.localPosition = new Vector3(0f, 0f, 0.4f * i);
            var next = part.gameObject.AddComponent<Rigidbody>();
            next.constraints = RigidbodyConstraints.FreezePositionX | RigidbodyConstraints.FreezeRotationY;
            part.gameObject.AddComponent<Joint>().connectedBody = body;
            body = next;
        }
        return player;
    }

    static void Weapon(Transform weapons, byte slot, string name)
    {
        var weapon = Child(weapons, slot + " " + name);
        weapon.AddComponent<Weapon>().startBullets = 10;
        weapon.transform.localPosition = new Vector3(0f, 1f, 0.5f);
        Model(weapon.transform, "Model", new Vector3(0.1f, 0.2f + slot / 100f, 0.8f)).localPosition = new Vector3(0f, 0.1f, 0.3f);
    }

    static Transform Model(Transform parent, string name, Vector3 size)
    {
        var model = Child(parent, name);
        model.AddComponent<MeshFilter>().sharedMesh = new Mesh { bounds = new Bounds(Vector3.zero, size) };
        model.AddComponent<MeshRenderer>().sharedMaterials = new[] { new Material { name = name } };
        return model.transform;
    }

    /// <summary>
    /// The weapon page: category rows a step apart, each with its category toggle and a grid of
    /// weapon toggles, the back button, and a pickup table holding slot 1's pickup.
    /// </summary>
    public static WeaponSelectionHandler Page(GameObject player, int rowCount = 3)
    {
        var handler = new GameObject("WeaponSelection", typeof(RectTransform)).AddComponent<WeaponSelectionHandler>();
        handler.m_PlayerObject = player;
        var rows = Child(handler.transform, "Rows", true).transform;
        for (int r = 0; r < rowCount; r++)
        {
            var row = Child(rows, Rows[r][0], true);
            row.AddComponent<WeaponCategoryTAG>();
            ((RectTransform)row.transform).anchoredPosition = new Vector2(0f, 200f - 100f * r);
            Toggle(row.transform, "Toggle", Rows[r][0], -120f);
            var grid = Child(row.transform, "Grid", true).transform;
            for (int i = 1; i < Rows[r].Length; i++) Toggle(grid, Rows[r][i], Rows[r][i], -22f + 150f * i).isOn = true;
        }
        var back = Child(rows, "Back", true).AddComponent<Button>();
        back.navigation = new Navigation { mode = Navigation.Mode.Explicit };

        // prefabs are not in the scene, so nothing wakes them
        var prefabs = new GameObject("Prefabs");
        prefabs.SetActive(false);
        handler.m_WeaponObjects = new GameObject[64];
        handler.m_WeaponObjects[1] = Pickup(prefabs.transform, 1);
        return handler;
    }

    static Toggle Toggle(Transform parent, string name, string label, float x)
    {
        var toggle = Child(parent, name, true);
        var rt = (RectTransform)toggle.transform;
        rt.anchoredPosition = new Vector2(x, 0f);
        rt.sizeDelta = new Vector2(120f, 30f);
        Child(toggle.transform, "Background", true);
        var text = Child(toggle.transform, "Label", true).AddComponent<TextMeshProUGUI>();
        text.text = label.ToUpperInvariant();
        text.fontSize = 24f;
        var t = toggle.AddComponent<Toggle>();
        t.navigation = new Navigation { mode = Navigation.Mode.Explicit };
        return t;
    }

    /// <summary>A weapon's pickup: its id, a body, a collider child and the punch force.</summary>
    public static GameObject Pickup(Transform parent, int id)
    {
        var pickup = Child(parent, "Pickup " + id);
        var body = pickup.AddComponent<Rigidbody>();
        body.mass = 20f;
        body.constraints = RigidbodyConstraints.FreezePositionX | RigidbodyConstraints.FreezeRotationZ;
        Child(pickup.transform, "Collider").AddComponent<BoxCollider>().sharedMaterial = new PhysicMaterial();
        pickup.AddComponent<PunchForce>();
        pickup.AddComponent<WeaponPickUp>().id = id;
        return pickup;
    }

    /// <summary>The player as a fighter in a fight, with the bow in hand.</summary>
    public static Controller Fighter(GameObject player)
    {
        var fighting = player.AddComponent<Fighting>();
        fighting.weapon = player.transform.Find("Weapons").Find("13 Bow").GetComponent<Weapon>();
        var controller = player.AddComponent<Controller>();
        controller.fighting = fighting;
        controller.mPlayerActions = new CharacterActions();
        controller.mHasControl = true;
        controller.info = player.AddComponent<CharacterInformation>();
        GameManager.inFight = true;
        return controller;
    }

    static GameObject Child(Transform parent, string name, bool rect = false)
    {
        var go = rect ? new GameObject(name, typeof(RectTransform)) : new GameObject(name);
        go.transform.SetParent(parent, false);
        return go;
    }
}
