/*
 * Builds the example's weapon page on a fresh player with Scene.Page and sends it Start, then
 * checks what the plug-in makes of the page. That covers a Special row of ten weapons, its layout
 * and menu navigation, the lookup of those weapons on the player, their rarity, ammo and pickups,
 * and a draw that leaves them out online. Start calls InitWeaponList and then
 * GenerateWeaponRarityArray, so entries are read from the toggles before the draw table is built
 * from them. Tests that change toggles or the pickup table call those two again themselves. The
 * last tests call PickupModel.Build, Specials and Spawning directly.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace ExpandedWeapons.Tests
{
    /// <summary>The weapon page as the game starts it, with the example's player and page.</summary>
    public class PageTests : GameTest
    {
        /// <summary>
        /// The labels the Special row shows, in the order of their slots from 8 to 34.
        /// </summary>
        static readonly string[] Labels =
        {
            "SHIELD", "FAN", "BALL", "BOW", "LIGHTSABER", "TINY MINIGUN", "LASER PLANTER", "HOLY SWORD", "GOD MINIGUN", "LAVA WHIP",
        };

        readonly GameObject player = Scene.Player();
        WeaponSelectionHandler page;

        /// <summary>
        /// Three rows give Pistols, Rifles and Heavy. Two leave Rifles as the row above Special,
        /// and one makes the page too small to take the row.
        /// </summary>
        WeaponSelectionHandler Start(int rows = 3)
        {
            page = Scene.Page(player, rows);
            page.gameObject.SendMessage("Start");
            return page;
        }

        Transform Row(string name) => page.transform.Find("Rows").Find(name);
        Toggle[] Grid(string row) => Row(row).Find("Grid").GetComponentsInChildren<Toggle>();
        Transform Weapon(string name) => player.transform.Find("Weapons").Find(name);
        /// <summary>
        /// Single throws unless exactly one entry has the name, so a doubled or missing entry also
        /// fails.
        /// </summary>
        WeaponSelectionHandler.SingleWeaponUI Entry(string name) => page.m_Weapons.Single(w => w.WeaponName == name);

        [Fact]
        public void StartAddsTheSpecialRowThatThePageReads()
        {
            Start();

            Assert.Equal(Labels, Grid("Special").Select(t => t.GetComponentInChildren<TextMeshProUGUI>().text));
            // Each entry's WeaponIndex comes from its slot-numbered child of the player's Weapons,
            // in the same order as the labels.
            Assert.Equal(new byte[] { 8, 9, 11, 13, 15, 18, 28, 29, 30, 34 },
                page.m_Weapons.Where(w => w.Category == "Special").Select(w => w.WeaponIndex));
        }

        [Fact]
        public void SpecialRowIsLaidOutBelowTheSqueezedRows()
        {
            Start();

            Assert.Equal(new[] { "Pistols", "Rifles", "Heavy", "Special" }, page.GetComponentsInChildren<WeaponCategoryTAG>().Select(r => r.name));
            // Rows sit 90 apart, with Special one step below Heavy.
            Assert.Equal(new[] { 200f, 110f, 20f, -70f }, page.GetComponentsInChildren<WeaponCategoryTAG>()
                .Select(r => ((RectTransform)r.transform).anchoredPosition.y));
            Assert.Equal("SPECIAL", Row("Special").Find("Toggle").GetComponentInChildren<TextMeshProUGUI>().text);

            // the labels at font 24 are too long for the row, so the font shrinks until they fit 1448
            var toggles = Grid("Special").Select(t => (RectTransform)t.transform).ToArray();
            // The first toggle's left edge at −22 and the last one's right edge at 1426 span
            // exactly the 1448 the row allows.
            Assert.Equal(-22f, toggles[0].anchoredPosition.x - toggles[0].sizeDelta.x / 2f, 3);
            Assert.Equal(1426f, toggles[9].anchoredPosition.x + toggles[9].sizeDelta.x / 2f, 3);
            // Every label ends up at the same shrunken size.
            Assert.All(Grid("Special"), t => Assert.Equal(24f * 885f / 972f, t.GetComponentInChildren<TextMeshProUGUI>().fontSize, 3));
        }

        [Fact]
        public void SpecialRowIsWiredToTheCategoryTheRowAboveAndTheBackButton()
        {
            Start(rows: 2);

            var special = Grid("Special");
            var above = Grid("Rifles");
            var category = Row("Special").Find("Toggle").GetComponent<Toggle>();
            var back = page.transform.Find("Rows").Find("Back").GetComponent<Button>();
            // Left from the first special toggle leads to the row's category toggle, and the last
            // toggle has nothing to its right.
            Assert.Same(category, special[0].navigation.selectOnLeft);
            Assert.Same(special[0], special[1].navigation.selectOnLeft);
            Assert.Same(special[2], special[1].navigation.selectOnRight);
            Assert.Null(special[9].navigation.selectOnRight);
            // up to the nearest in x: Sniper at 128, Rifle at 278
            Assert.Same(above[0], special[0].navigation.selectOnUp);
            Assert.Same(above[1], special[3].navigation.selectOnUp);
            // Each special toggle goes down to Back, and the toggles above go down to their
            // nearest special ones. Their own right links stay, and Back goes up to the Special
            // category toggle.
            Assert.All(special, t => Assert.Same(back, t.navigation.selectOnDown));
            Assert.Same(special[1], above[0].navigation.selectOnDown);
            Assert.Same(special[2], above[1].navigation.selectOnDown);
            Assert.Same(above[1], above[0].navigation.selectOnRight);
            Assert.Same(category, back.navigation.selectOnUp);
        }

        [Fact]
        public void PageWithOneRowStartsWithoutTheSpecialRow()
        {
            Start(rows: 1);

            // With one row the page is left as the game builds it, with only its two weapons and a
            // logged message.
            Assert.Contains("Weapon menu not found.", Host.Log());
            Assert.Null(Row("Special"));
            Assert.Equal(new[] { "Pistol", "Revolver" }, page.m_Weapons.Select(w => w.WeaponName));
        }

        [Fact]
        public void SpecialEntryFindsItsSlotUnderAnotherName()
        {
            // The child is renamed, yet the lowercase label still finds slot 13, so specials are
            // looked up by slot. The game's own lookup needs an exact match with the name after
            // the space.
            Weapon("13 Bow").name = "13 Crossbow";
            page = Scene.Page(player);
            byte index = 0;

            var weapon = page.GetWeaponObjectFromPlayer("bow", ref index);

            Assert.Equal(13, index);
            Assert.Same(Weapon("13 Crossbow").GetComponent<Weapon>(), weapon);
        }

        [Fact]
        public void MissingSpecialFallsBackToTheGamesLookup()
        {
            Object.DestroyImmediate(Weapon("29 Holy Sword").gameObject);
            page = Scene.Page(player);
            byte index = 7;

            // With slot 29 gone the lookup returns null, logs the slot, and leaves index at the 7
            // passed in.
            Assert.Null(page.GetWeaponObjectFromPlayer("Holy Sword", ref index));
            Assert.Equal(7, index);
            Assert.Contains("No weapon 29 on the player.", Host.Log());
            // An ordinary weapon goes through the game's lookup, which takes 2 from the child name
            // "2 Revolver".
            Assert.Same(Weapon("2 Revolver").GetComponent<Weapon>(), page.GetWeaponObjectFromPlayer("Revolver", ref index));
            Assert.Equal(2, index);
        }

        [Fact]
        public void InitWeaponListSetsTheSpecialsRarityAmmoAndPickup()
        {
            Start();

            var bow = Weapon("13 Bow").GetComponent<Weapon>();
            // Specials get their own rarity and ammo, while an ordinary entry such as Sniper keeps
            // a rarity of 1.
            Assert.Equal(8, Entry("Bow").Rarity);
            Assert.Equal(1, Entry("Sniper").Rarity);
            Assert.Equal(5, bow.startBullets);
            Assert.Equal(200, Weapon("30 God Minigun").GetComponent<Weapon>().startBullets);
            Assert.Equal(10, Weapon("9 Fan").GetComponent<Weapon>().startBullets);
            // The bow's drop and the table's slot 13 are the same pickup, and it carries id 13.
            Assert.Same(bow.weaponDrop, page.m_WeaponObjects[13]);
            Assert.Equal(13, bow.weaponDrop.GetComponent<WeaponPickUp>().id);
            // The log lists each special with its on or off state.
            Assert.Contains("Special weapons: Shield=off", Host.Log());
        }

        [Fact]
        public void OnlyADropWithTheRightIdIsKept()
        {
            var ball = Weapon("11 Ball").GetComponent<Weapon>();
            var fan = Weapon("9 Fan").GetComponent<Weapon>();
            // Scene.Pickup gives a pickup with the given id: the ball's matches its slot 11, but
            // the fan's 5 does not.
            ball.weaponDrop = Scene.Pickup(null, 11);
            fan.weaponDrop = Scene.Pickup(null, 5);
            var own = ball.weaponDrop;
            var other = fan.weaponDrop;

            Start();

            Assert.Same(own, page.m_WeaponObjects[11]);
            // The fan's mismatched drop is replaced by a pickup with id 9.
            Assert.NotSame(other, page.m_WeaponObjects[9]);
            Assert.Equal(9, page.m_WeaponObjects[9].GetComponent<WeaponPickUp>().id);

            // with no pickup in the table to clone, the weapon's own drop is cloned
            fan.weaponDrop = Scene.Pickup(null, 5);
            // Sixty-four empty slots leave nothing in the table to clone, while every index up to
            // 34 stays in range.
            page.m_WeaponObjects = new GameObject[64];
            page.InitWeaponList();
            Assert.Equal(9, fan.weaponDrop.GetComponent<WeaponPickUp>().id);
        }

        [Fact]
        public void SpecialsStayOutOfTheDrawOnline()
        {
            Start();
            // Turning every special on and reading the toggles again puts slot 34 in the offline
            // draw table.
            foreach (var t in Grid("Special")) t.isOn = true;
            page.InitWeaponList();
            page.GenerateWeaponRarityArray();
            Assert.Contains((byte)34, page.m_WeaponRaritiesArray);

            MatchmakingHandler.IsNetworkMatch = true;
            // Online, fifty draws from that same table yield no special. A new table holds only
            // the five ordinary slots, once each.
            Assert.All(Enumerable.Range(0, 50), _ => Assert.False(Specials.IsSpecial(page.GetRandomWeaponIndex())));
            page.GenerateWeaponRarityArray();
            Assert.Equal(new byte[] { 1, 2, 3, 4, 5 }, page.m_WeaponRaritiesArray);
        }

        [Fact]
        public void SpecialsPickupIsModelledOnItsWeapon()
        {
            Start();

            var pickup = page.m_WeaponObjects[34];
            // The pickup gets the whip's visible Model and Part 1 plus a BOX collider, and it
            // shares the held model's mesh rather than a copy.
            Assert.Equal(new[] { "Model", "Part 1", "BOX" }, pickup.transform.Cast<Transform>().Select(t => t.name));
            Assert.Same(Weapon("34 Lava Whip").Find("Model").GetComponent<MeshFilter>().sharedMesh,
                pickup.transform.Find("Model").GetComponent<MeshFilter>().sharedMesh);
        }

        [Fact]
        public void PickupModelKeepsTheVisiblePartsCentredInABox()
        {
            var bow = Weapon("13 Bow");
            // Two copies of the bow's Model, one with its renderer off and one inactive, must both
            // be left out of the pickup.
            var off = Object.Instantiate(bow.Find("Model").gameObject, bow, false);
            off.GetComponent<MeshRenderer>().enabled = false;
            Object.Instantiate(bow.Find("Model").gameObject, bow, false).SetActive(false);
            var pickup = Scene.Pickup(null, 13);
            // The physics material of the pickup's existing box collider, which the new BOX must
            // keep.
            var material = pickup.GetComponentInChildren<BoxCollider>().sharedMaterial;

            PickupModel.Build(pickup, bow.GetComponent<Weapon>());

            Assert.Equal(new[] { "Model", "BOX" }, pickup.transform.Cast<Transform>().Select(t => t.name));
            // The kept model is centred on the pickup, its local position within 1e-5 of the
            // origin.
            Assert.True(pickup.transform.Find("Model").localPosition.magnitude < 1e-5f);
            var box = pickup.transform.Find("BOX").GetComponent<BoxCollider>();
            // the mesh is 0.1 wide, and the box at least 0.3
            Assert.Equal(new Vector3(0.3f, 0.33f, 0.8f).ToString(), box.size.ToString());
            Assert.Same(material, box.sharedMaterial);
            // Freezing x position holds the pickup to the weapons' plane.
            Assert.Equal(RigidbodyConstraints.FreezePositionX, pickup.GetComponent<Rigidbody>().constraints);
        }

        [Fact]
        public void PickupModelWithNothingVisibleIsAHalfCubeWithTheDropsConstraints()
        {
            var shield = Weapon("8 Shield");
            shield.Find("Model").GetComponent<MeshRenderer>().enabled = false;
            shield.GetComponent<Weapon>().weaponDrop = Scene.Pickup(null, 8);
            var pickup = Scene.Pickup(null, 8);
            // Constraints are cleared here, so those found afterwards must come from the shield's
            // own drop.
            pickup.GetComponent<Rigidbody>().constraints = RigidbodyConstraints.None;

            PickupModel.Build(pickup, shield.GetComponent<Weapon>());

            Assert.Equal(new[] { "BOX" }, pickup.transform.Cast<Transform>().Select(t => t.name));
            // With no visible part there is no Model, and the box is a 0.5 cube.
            Assert.Equal(Vector3.one * 0.5f, pickup.transform.Find("BOX").GetComponent<BoxCollider>().size);
            Assert.Equal(RigidbodyConstraints.FreezePositionX | RigidbodyConstraints.FreezeRotationZ, pickup.GetComponent<Rigidbody>().constraints);
        }

        [Fact]
        public void SpawnedPickupsLosePunchForceAndOnlyALightSpecialGainsMass()
        {
            Start();
            var heavy = Scene.Pickup(null, 30);
            // A pickup of special slot 30 that is already heavier, at 80.
            heavy.GetComponent<Rigidbody>().mass = 80f;

            var special = Object.Instantiate(page.m_WeaponObjects[30], null, false);
            var ordinary = Object.Instantiate(page.m_WeaponObjects[1], null, false);

            // Of the cloned table pickups, the special's mass rises to 60 and the ordinary one has
            // 20. PunchForce is gone from both, inactive children included.
            Assert.Equal((60f, 20f), (special.GetComponent<Rigidbody>().mass, ordinary.GetComponent<Rigidbody>().mass));
            Assert.Empty(special.GetComponentsInChildren<PunchForce>(true));
            Assert.Empty(ordinary.GetComponentsInChildren<PunchForce>(true));
            // The pickup already at 80 keeps 80, so mass is only raised.
            Assert.Equal(80f, Object.Instantiate(heavy, null, false).GetComponent<Rigidbody>().mass);
        }

        [Fact]
        public void SpecialsAreFoundBySlotAndLabel()
        {
            Assert.True(Specials.IsSpecial(8));
            Assert.False(Specials.IsSpecial(264));
            // ByLabel ignores case, outer spaces and inner spaces, but needs the whole label.
            Assert.Equal(18, Specials.ByLabel("  tiny MINIGUN ").Index);
            Assert.Equal(18, Specials.ByLabel("TinyMinigun").Index);
            Assert.Null(Specials.ByLabel("Minigun"));

            Assert.Same(Weapon("34 Lava Whip").GetComponent<Weapon>(), Spawning.FindWeapon(player, 34));
            // A weapon whose name has no slot number in front is not found for slot 0.
            var unnumbered = new GameObject("Sword").AddComponent<Weapon>();
            unnumbered.transform.SetParent(player.transform.Find("Weapons"), false);
            Assert.Null(Spawning.FindWeapon(player, 0));
        }
    }
}
