// Stand-in for the game's own classes, in the global namespace as the game has them: only the
// members that the plug-in reads or patches, doing plainly what the game does there. Harmony finds
// the patched methods and fields by name, so the names are the game's. The patched methods are
// never inlined, so that a caller in this assembly always goes through the patch.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.UI;

/// <summary>The weapon page: its toggles, the pickup table and the draw of the next weapon.</summary>
public class WeaponSelectionHandler : MonoBehaviour
{
    /// <summary>One weapon's entry on the page.</summary>
    public class SingleWeaponUI
    {
        public string WeaponName;
        public string Category;
        public byte WeaponIndex;
        public byte Rarity;
        public bool IsLocallyActive;
    }

    public List<SingleWeaponUI> m_Weapons = new List<SingleWeaponUI>();
    // the pickup prefab of each weapon slot
    public GameObject[] m_WeaponObjects;
    public GameObject m_PlayerObject;
    public List<byte> m_WeaponRaritiesArray = new List<byte>();

    readonly System.Random random = new System.Random();

    [MethodImpl(MethodImplOptions.NoInlining)]
    void Start()
    {
        InitWeaponList();
        GenerateWeaponRarityArray();
    }

    /// <summary>One entry for each toggle in the Grid of each category row, read as they are now.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void InitWeaponList()
    {
        m_Weapons.Clear();
        foreach (var row in GetComponentsInChildren<WeaponCategoryTAG>())
        {
            var grid = row.transform.Find("Grid");
            if (grid == null) continue;
            foreach (var toggle in grid.GetComponentsInChildren<Toggle>())
            {
                byte index = 0;
                GetWeaponObjectFromPlayer(toggle.name, ref index);
                m_Weapons.Add(new SingleWeaponUI
                {
                    WeaponName = toggle.name, Category = row.name, WeaponIndex = index, Rarity = 1, IsLocallyActive = toggle.isOn,
                });
            }
        }
    }

    /// <summary>Each locally active weapon's slot, Rarity times.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void GenerateWeaponRarityArray()
    {
        m_WeaponRaritiesArray.Clear();
        foreach (var w in m_Weapons)
            for (int i = 0; w.IsLocallyActive && i < w.Rarity; i++) m_WeaponRaritiesArray.Add(w.WeaponIndex);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public int GetRandomWeaponIndex() => m_WeaponRaritiesArray[random.Next(m_WeaponRaritiesArray.Count)];

    /// <summary>The weapon on the player's child of "Weapons" named "&lt;slot&gt; &lt;weaponName&gt;".</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public Weapon GetWeaponObjectFromPlayer(string weaponName, ref byte index)
    {
        foreach (Transform t in m_PlayerObject.transform.Find("Weapons"))
        {
            int space = t.name.IndexOf(' ');
            if (space > 0 && t.name.Substring(space + 1) == weaponName && byte.TryParse(t.name.Substring(0, space), out var slot))
            {
                index = slot;
                return t.GetComponent<Weapon>();
            }
        }
        return null;
    }
}

/// <summary>Marks a category row of the weapon page.</summary>
public class WeaponCategoryTAG : MonoBehaviour { }

public class WeaponPickUp : MonoBehaviour
{
    public int id;

    // The game sets the pickup up here; there is nothing of it to do in the stand-in.
    [MethodImpl(MethodImplOptions.NoInlining)]
    void Awake() { }
}

/// <summary>The push a pickup gives when it is punched.</summary>
public class PunchForce : MonoBehaviour { }

public class Weapon : MonoBehaviour
{
    public int startBullets;
    public GameObject weaponDrop;
    public bool isCharged;
    public float maxChargeTime;
    public float currentCharge;

    // The shot leaves; there is no projectile to simulate.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ActuallyShoot() { }
}

public class Fighting : MonoBehaviour
{
    public Weapon weapon;
    // time since the last attack
    public float counter;

    [MethodImpl(MethodImplOptions.NoInlining)]
    void Start() { }

    void Update() => counter += Time.deltaTime;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Attack()
    {
        counter = 0f;
        if (weapon != null) weapon.ActuallyShoot();
    }
}

public class Controller : MonoBehaviour
{
    public Fighting fighting;
    public CharacterActions mPlayerActions;
    public bool mHasControl;
    public CharacterInformation info;
    public bool isAI;
    public bool inactive;

    [MethodImpl(MethodImplOptions.NoInlining)]
    void Update()
    {
        if (mHasControl && mPlayerActions.PunchOrFire.IsPressed) Attack();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    void Attack() => fighting.Attack();
}

/// <summary>A player's input actions; the host sets each frame what the device would.</summary>
public class CharacterActions
{
    public readonly PlayerAction PunchOrFire = new PlayerAction();
}

/// <summary>One input action of the input library.</summary>
public class PlayerAction
{
    public bool IsPressed;
    public bool WasReleased;
}

public class CharacterInformation : MonoBehaviour
{
    public bool isDead;
}

public static class PauseManager
{
    public static bool isPaused;
}

public static class GameManager
{
    public static bool inFight;
    public static bool stillInMenu;
}

public static class MatchmakingHandler
{
    // set by the host
    public static bool IsNetworkMatch;
}

public class ControllerHandler : MonoBehaviour
{
    public static ControllerHandler Instance;
    public GameObject playerPrefab;

    void Awake() => Instance = this;
}

public enum DamageType { Bullet }

public class Armor : MonoBehaviour
{
    public bool bounce;
    public float healthProt;
}

public class BodyPart : MonoBehaviour
{
    public bool isGun;
    public float health = 100f;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void TakeDamageWithParticle(float damage, Vector3 point, Vector3 direction, Controller damager, DamageType type) => health -= damage;
}

public class ProjectileCollision : MonoBehaviour
{
    public float damage = 10f;
    public int bounces;

    /// <summary>
    /// Armor with bounce on sends the shot back unharmed; otherwise the struck body's part takes
    /// the damage less the armor's protection.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void HitObject(RaycastHit hit)
    {
        var armor = hit.collider.GetComponent<Armor>();
        if (armor != null && armor.bounce)
        {
            bounces++;
            return;
        }
        var part = hit.rigidbody.GetComponent<BodyPart>();
        if (part != null)
            part.TakeDamageWithParticle(damage * (1f - (armor != null ? armor.healthProt : 0f)), transform.position, Vector3.zero, null, DamageType.Bullet);
    }
}
