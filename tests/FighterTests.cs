/*
 * Drives the example's player frame by frame to test three weapons: the bow's draw and release,
 * the shield's armor when a shot hits, and how the lava whip's parts are held to the weapons'
 * plane. Each is checked both offline and with MatchmakingHandler.IsNetworkMatch set. GameTest's
 * constructor has already loaded the plug-in and set an offline fight, and each test builds its
 * own player and fighter. Frame plays one game frame: it sets the delta time and the fire action's
 * flags, then broadcasts Update so the controller and fighting components both run.
 */
using System;
using UnityEngine;
using Xunit;

namespace ExpandedWeapons.Tests
{
    /// <summary>The example's player as a fighter, in frames that the test drives.</summary>
    public class FighterTests : GameTest
    {
        readonly GameObject player = Scene.Player();
        readonly Controller controller;

        /// <summary>
        /// Field initializers run before this body, so player already exists when Scene.Fighter
        /// wires a controller onto it.
        /// </summary>
        public FighterTests() { controller = Scene.Fighter(player); }

        Weapon Bow => controller.fighting.weapon;
        PlayerAction Fire => controller.mPlayerActions.PunchOrFire;
        Transform Part(string name) => player.transform.Find("Weapons").Find("34 Lava Whip").Find(name);

        void Frame(float seconds, bool pressed)
        {
            Time.deltaTime = seconds;
            // WasReleased must be worked out before IsPressed is overwritten, since it needs last
            // frame's value. It is true only on the frame the button goes from held to free.
            Fire.WasReleased = Fire.IsPressed && !pressed;
            Fire.IsPressed = pressed;
            // BroadcastMessage reaches every component on the player and its children, so both
            // Controller.Update and Fighting.Update run, and the latter adds the delta to counter.
            player.BroadcastMessage("Update");
        }

        [Fact]
        public void HoldingDrawsTheBowAndLettingGoShoots()
        {
            Frame(0.1f, true);
            // Each held frame adds the delta times ChargePower over ChargeTime, here 0.1 × 1.4 /
            // 0.6 ≈ 0.233, using the bow's figures as its definition carries them in
            // FrameworkTests.
            Assert.Equal(0.1f * 1.4f / 0.6f, Bow.currentCharge, 4);
            for (int i = 0; i < 7; i++) Frame(0.1f, true);
            // Eight frames would give 1.867, so the charge is capped at 1.4. Counter reaching 0.8
            // means no attack reset it while the button was held.
            Assert.Equal(1.4f, Bow.currentCharge, 4);
            Assert.Equal(0.8f, controller.fighting.counter, 4);

            Frame(0.1f, false);

            Assert.Equal(0f, controller.fighting.counter);
            Assert.Equal(0f, Bow.currentCharge);
        }

        [Fact]
        public void ReleaseFiresFromFifteenPercentAndAlwaysClearsTheCharge()
        {
            // Setting IsPressed before a released frame makes Frame report WasReleased, with the
            // charge placed by hand rather than drawn.
            Fire.IsPressed = true;
            Bow.currentCharge = 0.15f;
            Frame(0.1f, false);
            Assert.Equal((0f, 0f), (controller.fighting.counter, Bow.currentCharge));

            Fire.IsPressed = true;
            Bow.currentCharge = 0.149f;
            Frame(0.1f, false);
            // At 0.149 no attack runs, so counter only gains the frame's 0.1, yet the charge is
            // still cleared.
            Assert.Equal((0.1f, 0f), (controller.fighting.counter, Bow.currentCharge));
        }

        [Fact]
        public void OnlineTheGamesOwnAttackRuns()
        {
            // Online the press goes straight to the game's Attack, which zeroes counter, and the
            // charge of 0.5 is neither drawn nor cleared.
            MatchmakingHandler.IsNetworkMatch = true;
            Bow.currentCharge = 0.5f;

            Frame(0.1f, true);

            Assert.Equal(0f, controller.fighting.counter);
            Assert.Equal(0.5f, Bow.currentCharge);
        }

        [Fact]
        public void AnAIOrADeadFighterDrawsNothing()
        {
            controller.isAI = true;
            Frame(0.1f, true);
            Assert.Equal(0f, Bow.currentCharge);

            controller.isAI = false;
            controller.info.isDead = true;
            Frame(0.1f, true);
            Assert.Equal(0f, Bow.currentCharge);
        }

        (ProjectileCollision Shot, RaycastHit Hit, Armor Armor, BodyPart Part) Shield()
        {
            // The plate carries Collider, Rigidbody, Armor and BodyPart, so the hit's collider and
            // rigidbody both lead to the same armored part, struck by a 30-damage shot.
            var plate = player.transform.Find("Weapons").Find("8 Shield").Find("Plate");
            var shot = new GameObject("Shot").AddComponent<ProjectileCollision>();
            shot.damage = 30f;
            var hit = new RaycastHit { collider = plate.GetComponent<Collider>(), rigidbody = plate.GetComponent<Rigidbody>() };
            return (shot, hit, plate.GetComponent<Armor>(), plate.GetComponent<BodyPart>());
        }

        [Fact]
        public void ShieldAbsorbsAShotOffline()
        {
            var (shot, hit, armor, gun) = Shield();

            shot.HitObject(hit);

            // HitObject adds a bounce whenever armor.bounce is on, so no bounce means bounce was
            // off during the call. Full health means the held gun's part took no damage, and the
            // next assert checks the armor is back to its bounce and 0.5.
            Assert.Equal((0, 100f), (shot.bounces, gun.health));
            Assert.Equal((true, 0.5f), (armor.bounce, armor.healthProt));
        }

        [Fact]
        public void ShieldSparesOnlyTheHeldGunsPartAndIsRestoredWhenTheHitThrows()
        {
            var (shot, hit, armor, part) = Shield();
            part.isGun = false;

            shot.HitObject(hit);
            // 70 = 100 − 30 × (1 − 0): the part took the whole 30, so during the call neither
            // bounce nor the 0.5 protection was in force.
            Assert.Equal(70f, part.health);

            hit.rigidbody = null;
            // A null rigidbody makes HitObject throw, and the armor must still read bounce on and
            // 0.5 afterwards.
            Assert.Throws<NullReferenceException>(() => shot.HitObject(hit));
            Assert.Equal((true, 0.5f), (armor.bounce, armor.healthProt));
        }

        [Fact]
        public void ShieldBouncesOnline()
        {
            var (shot, hit, _, gun) = Shield();
            MatchmakingHandler.IsNetworkMatch = true;

            shot.HitObject(hit);

            // Online the armor keeps bounce on, so HitObject counts one bounce and returns before
            // any damage.
            Assert.Equal((1, 100f), (shot.bounces, gun.health));
        }

        [Fact]
        public void WhipPartIsHeldToTheWeaponsPlane()
        {
            // SendMessage runs Start only on the player object's own components, which sets the
            // whip up.
            player.SendMessage("Start");
            var part = Part("Part 2").GetComponent<Rigidbody>();
            part.position += new Vector3(0.3f, 0f, 0f);
            part.velocity = new Vector3(0.5f, 1f, 0f);
            part.angularVelocity = new Vector3(1f, 2f, 3f);

            // FixedUpdate pulls the part back to the whip's x, zeroes its x velocity and keeps
            // only rotation about x. So 1, 2, 3 becomes 1, 0, 0, and the part moves only in the
            // y-z plane.
            player.BroadcastMessage("FixedUpdate");

            Assert.Equal(Part("Model").parent.position.x, part.position.x, 5);
            Assert.Equal((0f, 1f), (part.velocity.x, part.velocity.y));
            Assert.Equal((1f, 0f, 0f), (part.angularVelocity.x, part.angularVelocity.y, part.angularVelocity.z));
        }

        [Fact]
        public void WhipStartFreesOnlyThePartsAndAddsOneWhipFlat()
        {
            player.SendMessage("Start");
            // Starting twice checks that the whip's setup is not done a second time.
            player.SendMessage("Start");

            var whip = Part("Model").parent;
            Assert.Equal(RigidbodyConstraints.None, Part("Part 1").GetComponent<Rigidbody>().constraints);
            Assert.Equal(RigidbodyConstraints.FreezePositionX, whip.GetComponent<Rigidbody>().constraints);
            Assert.Single(whip.GetComponentsInChildren<WhipFlat>());
        }

        [Fact]
        public void WhipLeavesASmallDriftAndAKinematicPart()
        {
            player.SendMessage("Start");
            var near = Part("Part 1").GetComponent<Rigidbody>();
            var kinematic = Part("Part 3").GetComponent<Rigidbody>();
            kinematic.isKinematic = true;
            // An offset of 0.0004 is left where it is, and a kinematic part keeps its offset of
            // 0.3 and its velocity of 0.5.
            near.position += new Vector3(0.0004f, 0f, 0f);
            kinematic.position += new Vector3(0.3f, 0f, 0f);
            kinematic.velocity = new Vector3(0.5f, 0f, 0f);

            player.BroadcastMessage("FixedUpdate");

            Assert.Equal(0.0004f, near.position.x, 6);
            Assert.Equal((0.3f, 0.5f), (kinematic.position.x, kinematic.velocity.x));
        }

        [Fact]
        public void WhipIsLeftAloneOnline()
        {
            // Online, Start leaves the parts' constraints as they were and adds no WhipFlat.
            MatchmakingHandler.IsNetworkMatch = true;

            player.SendMessage("Start");

            Assert.NotEqual(RigidbodyConstraints.None, Part("Part 1").GetComponent<Rigidbody>().constraints);
            Assert.Empty(Part("Model").parent.GetComponentsInChildren<WhipFlat>());
        }
    }
}
