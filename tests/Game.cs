// Loads the plug-in once as the loader does, loads the game, and plays the host's part through the stand-ins, as
// example/ does. Each test starts from an empty scene.
using System;
using System.IO;
using RoR2;
using RoR2.Projectile;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;
using Console = System.Console;
using Object = UnityEngine.Object;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace UESOrbitalBombardment.Tests
{
    public abstract class Game
    {
        internal static readonly GameObject Loader;
        internal static readonly string LoadLog;

        static Game()
        {
            NetworkServer.active = true;
            Loader = new GameObject("BepInEx_Manager");
            LoadLog = Output(() =>
            {
                Loader.AddComponent<Plugin>();
                RoR2Application.Load();
            });
        }

        protected Game()
        {
            foreach (Transform transform in Object.FindObjectsOfType<Transform>()) if (transform.gameObject != Loader) Object.Destroy(transform.gameObject);
            var ground = new GameObject("Ground") { layer = LayerIndex.world.intVal };
            BoxCollider box = ground.AddComponent<BoxCollider>();
            box.center = new Vector3(0f, -.5f, 0f); box.size = new Vector3(200f, 1f, 200f);
        }

        internal static string Output(Action action)
        {
            TextWriter console = Console.Out;
            var output = new StringWriter();
            Console.SetOut(output);
            try { action(); } finally { Console.SetOut(console); }
            return output.ToString();
        }

        internal static CharacterBody Spawn(TeamIndex team, Vector3 position, float health = 100f)
        {
            CharacterMaster master = new GameObject(team.ToString()).AddComponent<CharacterMaster>();
            master.teamIndex = team;
            CharacterBody body = master.SpawnBody(position, default);
            body.healthComponent.health = health;
            return body;
        }

        /// <summary>A player at 30 m from the origin, holding the equipment and aiming at the origin.</summary>
        internal static CharacterBody Player(string equipment = "UESOrbitalBombardment")
        {
            CharacterBody player = Spawn(TeamIndex.Player, new Vector3(0f, 1f, -30f));
            player.damage = 12f;
            Give(player, equipment, 0);
            player.inputBank.aimOrigin = player.transform.position;
            player.inputBank.aimDirection = new Vector3(0f, -1f, 30f);
            return player;
        }

        internal static void Give(CharacterBody body, string equipment, int set)
        {
            var location = new EquipmentLocation { set = set };
            body.inventory.SetEquipmentIndex(EquipmentCatalog.FindEquipmentIndex(equipment), ref location);
        }

        internal static int Charges(CharacterBody body) => body.inventory.GetActiveEquipment().charges;

        /// <summary>One fixed step with the player's buttons; returns the strikes fired in it.</summary>
        internal static int Step(CharacterBody player, bool equipment, bool interact = false)
        {
            player.inputBank.activateEquipment.PushState(equipment);
            player.inputBank.interact.PushState(interact);
            Engine.Step();
            return Object.FindObjectsOfType<ProjectileController>().Length;
        }

        /// <summary>Holds for a few steps, releases, and steps on for the seconds; returns the strikes fired.</summary>
        internal static int HoldAndRelease(CharacterBody player, float seconds = 6f)
        {
            for (int i = 0; i < 3; i++) Step(player, true);
            int fired = Step(player, false);
            for (float t = 0f; t < seconds; t += Time.fixedDeltaTime) fired += Step(player, false);
            return fired;
        }
    }
}
