using System;
using System.Linq;
using RoR2;
using RoR2.Projectile;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace UESOrbitalBombardment.Tests
{
    public sealed class PlayTests : Game
    {
        public PlayTests() { new GameObject("Run").AddComponent<Run>(); }

        /// <summary>
        /// SingleOrDefault gives null when no line of that name exists, which the tests read as the
        /// ring or crosshair being hidden.
        /// </summary>
        static LineRenderer Line(string name) => Object.FindObjectsOfType<LineRenderer>().SingleOrDefault(line => line.gameObject.name == name);

        [Fact]
        public void Holding_shows_a_24_m_ring_at_the_aim_point_until_release_or_loss_of_readiness()
        {
            CharacterBody player = Player();
            // From (0, 1, -30) along (0, -1, 30), the aim meets the ground's top at the origin.
            // The ring edge must therefore lie 24 from the y axis, lifted .12 above the ground.
            Step(player, true);
            Step(player, true);
            Vector3 edge = Line("Radius").GetPosition(0);
            Assert.Equal(24f, new Vector3(edge.x, 0f, edge.z).magnitude, 3);
            Assert.Equal(.12f, edge.y, 3);
            // Turned to (3, -1, 30), the same ray meets the ground at x = 3, so the midpoint of
            // CrosshairA's ends must move there.
            player.inputBank.aimDirection = new Vector3(3f, -1f, 30f);
            Step(player, true);
            Assert.Equal(3f, (Line("CrosshairA").GetPosition(0) + Line("CrosshairA").GetPosition(1)).x * .5f, 3);
            player.isEquipmentActivationAllowed = false;
            Step(player, true);
            Assert.Null(Line("Radius"));
            player.isEquipmentActivationAllowed = true;
            Assert.Equal((0, 1), (Step(player, false), Charges(player)));
            Step(player, true);
            Assert.NotNull(Line("Radius"));
            Step(player, false);
            Assert.Null(Line("Radius"));
        }

        [Fact]
        public void Release_on_ground_spends_the_charge_and_an_invalid_point_keeps_it()
        {
            CharacterBody player = Player();
            player.inputBank.aimDirection = Vector3.up;
            Assert.Equal(0, HoldAndRelease(player, 1f));
            // The wall spans z from -20.5 to -19.5 and y from 0 to 10. Aiming forward from (0, 1,
            // -30) hits its face at z = -20.5 with normal (0, 0, -1), a point the test expects to
            // be refused.
            var wall = new GameObject("Wall") { layer = LayerIndex.world.intVal };
            wall.transform.position = new Vector3(0f, 5f, -20f);
            wall.AddComponent<BoxCollider>().size = new Vector3(10f, 10f, 1f);
            player.inputBank.aimDirection = Vector3.forward;
            Assert.Equal(0, HoldAndRelease(player, 1f));
            Assert.Equal(1, Charges(player));
            Object.Destroy(wall);
            player.inputBank.aimDirection = new Vector3(0f, -1f, 30f);
            HoldAndRelease(player, 0f);
            Assert.Equal(0, Charges(player));
            Assert.Single(Object.FindObjectsOfType<Salvo>());
        }

        [Fact]
        public void Salvo_drops_12_strikes_of_12_times_damage_over_5_5_s()
        {
            CharacterBody player = Player();
            // steps counts the step after the release and each one after it. The strike's damage
            // of 144 is 12 times the player's damage of 12.
            int fired = HoldAndRelease(player, 0f) + Step(player, false), steps = 1;
            ProjectileController strike = Object.FindObjectsOfType<ProjectileController>().Single();
            Assert.Equal((144f, DamageType.Stun1s, player.gameObject), (strike.damage, strike.damageType, strike.owner));
            // At 0.02 s a step, 5.5 to 5.6 s means 275 to 280 steps before the Salvo is gone.
            while (Object.FindObjectsOfType<Salvo>().Length > 0) { fired += Step(player, false); steps++; }
            Assert.Equal(12, fired);
            Assert.InRange(steps * Time.fixedDeltaTime, 5.5f, 5.6f);
        }

        [Fact]
        public void Blasts_spare_the_owners_team_neutral_and_no_team_while_other_blasts_hit_all()
        {
            CharacterBody player = Player(), enemy = Spawn(TeamIndex.Monster, default, 10000f);
            CharacterBody[] spared = { Spawn(TeamIndex.Player, default), Spawn(TeamIndex.Neutral, new Vector3(1f, 0f, 0f)), Spawn(TeamIndex.None, new Vector3(0f, 0f, 1f)) };
            HoldAndRelease(player);
            Assert.True(enemy.healthComponent.health < 10000f);
            Assert.All(spared, body => Assert.Equal(100f, body.healthComponent.health));
            // A plain monster blast, with NeverHit keeping the enemy out, takes all three spared
            // bodies from 100 to 90. The sparing is therefore limited to the plug-in's blasts.
            new BlastAttack { attacker = enemy.gameObject, teamIndex = TeamIndex.Monster, radius = 5f, baseDamage = 10f, attackerFiltering = AttackerFiltering.NeverHit }.Fire();
            Assert.All(spared, body => Assert.Equal(90f, body.healthComponent.health));
        }

        [Fact]
        public void Aim_gate_needs_a_fresh_press_and_fires_once_only_on_a_valid_release()
        {
            var gate = new AimGate();
            gate.Step(true, false, true, true, false);
            Assert.False(gate.Aiming);
            // (ready, valid, cancel) for the step after the press, then the release.
            foreach ((bool ready, bool valid, bool cancel, bool fire) in new[] { (true, false, false, false), (false, true, false, false), (true, true, true, false), (true, true, false, true) })
            {
                // Each round presses, steps once with the tuple's values, then releases. Only the
                // last tuple, ready, valid and not cancelled, expects Fire.
                gate.Step(true, true, true, true, false);
                gate.Step(ready, false, true, valid, cancel);
                gate.Step(true, false, false, valid, false);
                Assert.Equal(fire, gate.Fire);
            }
            gate.Step(true, false, false, true, false);
            Assert.False(gate.Fire);
        }

        [Fact]
        public void Offset_refuses_an_index_outside_the_salvo()
        {
            Assert.Throws<ArgumentOutOfRangeException>(() => Rules.Offset(-1, 0d, out _, out _));
            Assert.Throws<ArgumentOutOfRangeException>(() => Rules.Offset(Rules.StrikeCount, 0d, out _, out _));
        }

        [Fact]
        public void Strikes_over_missing_ground_are_skipped()
        {
            // Only a 2 by 2 island under the origin is left, spanning x and z from -1 to 1. Just
            // one strike is expected to find ground.
            Object.Destroy(Object.FindObjectsOfType<BoxCollider>().Single().gameObject);
            var island = new GameObject("Island") { layer = LayerIndex.world.intVal };
            island.AddComponent<BoxCollider>().size = new Vector3(2f, 1f, 2f);
            island.transform.position = new Vector3(0f, -.5f, 0f);
            CharacterBody player = Player();
            Assert.Equal(1, HoldAndRelease(player));
        }

        [Fact]
        public void Salvo_stops_when_the_owner_dies_or_the_stage_changes()
        {
            foreach (Action<CharacterBody> end in new Action<CharacterBody>[] { player => player.healthComponent.health = 0f, player => Run.instance.AdvanceStage() })
            {
                CharacterBody player = Player();
                Assert.Equal(1, HoldAndRelease(player, .01f));
                end(player);
                // 300 steps at 0.02 s make 6 s, longer than the salvo, yet no strike may follow.
                Assert.Equal(0, Enumerable.Range(0, 300).Sum(_ => Step(player, false)));
                Assert.Empty(Object.FindObjectsOfType<Salvo>());
            }
        }

        [Fact]
        public void Swap_gesture_cancels_the_aim_keeps_the_charge_and_swaps_sets()
        {
            CharacterBody player = Player();
            Give(player, "CommandMissile", 1);
            Step(player, true);
            Assert.NotNull(Line("Radius"));
            Step(player, true, true);
            Assert.Null(Line("Radius"));
            Assert.Equal(0, Step(player, false, true) + Step(player, false));
            // Holding equipment with interact down switches to set 1, whose charge is 1. Repeating
            // the gesture returns to set 0 with its charge still kept.
            Step(player, true, true);
            Assert.Equal((1, 1), (player.inventory.activeEquipmentLocation.set, Charges(player)));
            Step(player, false, true);
            Step(player, true, true);
            Assert.Equal((0, 1), (player.inventory.activeEquipmentLocation.set, Charges(player)));
            Assert.Empty(Object.FindObjectsOfType<Salvo>());
        }

        [Fact]
        public void Other_equipment_fires_natively_on_press()
        {
            CharacterBody player = Player("CommandMissile");
            Step(player, true);
            Assert.Equal(0, Charges(player));
            Assert.Empty(Object.FindObjectsOfType<Salvo>());
        }
    }
}
