// The start: plays the BepInEx loader's part (a GameObject with the plug-in) and the game's (its load, a run, a player,
// input and fixed steps) through the stand-ins in stubs/.
using RoR2;
using RoR2.Projectile;
using UnityEngine;
using UnityEngine.Networking;
using UESOrbitalBombardment;
using Console = System.Console;

NetworkServer.active = true;
new GameObject("BepInEx_Manager").AddComponent<Plugin>();
RoR2Application.Load();
EquipmentIndex bombardment = EquipmentCatalog.FindEquipmentIndex("UESOrbitalBombardment"), launcher = EquipmentCatalog.FindEquipmentIndex("CommandMissile");
EquipmentDef def = EquipmentCatalog.GetEquipmentDef(bombardment);
Console.WriteLine(Language.GetString(def.nameToken) + ": " + Language.GetString(def.pickupToken));

// Jobs 7 and 8: the console command, refused before a run, then equipping the host's player; the drop weights.
RoR2.Console.SubmitCmd(null, "ues_bombardment");
new GameObject("Run").AddComponent<Run>();
var ground = new GameObject("Ground") { layer = LayerIndex.world.intVal };
BoxCollider box = ground.AddComponent<BoxCollider>();
box.center = new Vector3(0f, -.5f, 0f); box.size = new Vector3(200f, 1f, 200f);
CharacterBody player = Spawn("Player", TeamIndex.Player, new Vector3(0f, 1f, -30f));
player.damage = 12f; player.crit = 0f;
EquipmentLocation location = player.inventory.activeEquipmentLocation;
player.inventory.SetEquipmentIndex(launcher, ref location);
RoR2.Console.SubmitCmd(player.master, "ues_bombardment");
Console.WriteLine("Active equipment: " + Language.GetString(EquipmentCatalog.GetEquipmentDef(player.inventory.GetEquipmentIndex()).nameToken));
BasicPickupDropTable table = ScriptableObject.CreateInstance<BasicPickupDropTable>();
table.GenerateWeightedSelection();
for (int i = 0; i < table.selector.Count; i++) Console.WriteLine($"Drop weight of {EquipmentCatalog.GetEquipmentDef((EquipmentIndex)table.selector.GetChoice(i).value.pickupIndex.value).name}: {table.selector.GetChoice(i).weight:0.##}");

// Jobs 3 to 6: aim at a point on the ground, hold, release, and let the salvo play out.
CharacterBody[] targets = { Spawn("Enemy", TeamIndex.Monster, default), Spawn("Ally", TeamIndex.Player, default), Spawn("Neutral", TeamIndex.Neutral, new Vector3(2f, 0f, 0f)), Spawn("FarEnemy", TeamIndex.Monster, new Vector3(40f, 0f, 0f)) };
player.inputBank.aimOrigin = player.transform.position;
player.inputBank.aimDirection = new Vector3(0f, -1f, 30f);
for (int i = 0; i < 5; i++) Step(true);
LineRenderer[] lines = Object.FindObjectsOfType<LineRenderer>();
LineRenderer ring = System.Array.Find(lines, line => line.gameObject.name == "Radius"), cross = System.Array.Find(lines, line => line.gameObject.name == "CrosshairA");
Vector3 centre = (cross.GetPosition(0) + cross.GetPosition(1)) * .5f;
Console.WriteLine($"Preview ring: centre {centre}, radius {(ring.GetPosition(0) - centre).magnitude:0.##} m");
Console.WriteLine($"Strikes fired: {Steps(6f)}");
foreach (CharacterBody body in targets) Console.WriteLine($"{body.gameObject.name} ({body.teamComponent.teamIndex}) health: {body.healthComponent.health}");
Console.WriteLine("Player charges: " + player.inventory.GetActiveEquipment().charges);

// An aim at the sky fires nothing and keeps the charge.
RoR2.Console.SubmitCmd(player.master, "ues_bombardment");
player.inputBank.aimDirection = Vector3.up;
for (int i = 0; i < 5; i++) Step(true);
Console.WriteLine($"Sky aim: strikes fired {Steps(6f)}, player charges {player.inventory.GetActiveEquipment().charges}");

static CharacterBody Spawn(string name, TeamIndex team, Vector3 position)
{
    CharacterMaster master = new GameObject(name).AddComponent<CharacterMaster>();
    master.teamIndex = team;
    return master.SpawnBody(position, default);
}

// The player's input for one fixed step: the equipment button held or not.
void Step(bool held)
{
    player.inputBank.activateEquipment.PushState(held);
    player.inputBank.interact.PushState(false);
    Engine.Step();
}

// Releases the button and steps for the given seconds, counting the strikes that land.
int Steps(float seconds)
{
    int fired = 0;
    for (float t = 0f; t < seconds; t += Time.fixedDeltaTime) { Step(false); fired += Object.FindObjectsOfType<ProjectileController>().Length; }
    return fired;
}
