/*
 * Registers a projectile cloned from the Captain airstrike and replaces this equipment's
 * activation with a server-side salvo. When the equipment fires, Fire picks a ground point and
 * spawns a Salvo object there. The point is the owner's validated preview point or a fresh aim-ray
 * hit. Salvo launches up to twelve strikes on the schedule in Rules, then destroys itself. It also
 * destroys itself early when the run, server, owner or scene no longer matches. FilterAllies
 * rewrites each blast from that projectile so only bodies on another real team are hit.
 */
using System;
using HarmonyLib;
using R2API;
using RoR2;
using RoR2.Projectile;
using UnityEngine;
using UnityEngine.Networking;
namespace UESOrbitalBombardment
{
    [HarmonyPatch]
    internal static class Bombardment
    {
        internal static GameObject Projectile;

        internal static void Register()
        {
            // Plugin.Load throws on a missing asset, and a failed AddProjectile throws here, so
            // either failure propagates out of Plugin.Awake.
            Projectile = PrefabAPI.InstantiateClone(Plugin.Load<GameObject>("RoR2/Base/Captain/CaptainAirstrikeProjectile1.prefab"), "UESOrbitalStrikeProjectile", true);
            ProjectileImpactExplosion explosion = Projectile.GetComponent<ProjectileImpactExplosion>();
            explosion.blastRadius = Rules.StrikeRadius;
            explosion.blastDamageCoefficient = 1f;
            explosion.blastProcCoefficient = 1f;
            explosion.falloffModel = BlastAttack.FalloffModel.None;
            // NeverHit is overwritten on each blast by FilterAllies, which switches to AlwaysHit
            // plus a team callback.
            explosion.blastAttackerFiltering = AttackerFiltering.NeverHit;
            Projectile.GetComponent<ProjectileController>().procCoefficient = 1f;
            if (!ContentAddition.AddProjectile(Projectile)) throw new InvalidOperationException("Orbital projectile registration failed.");
        }

        [HarmonyPatch(typeof(EquipmentSlot), nameof(EquipmentSlot.PerformEquipmentAction)), HarmonyPrefix]
        private static bool Fire(EquipmentSlot __instance, EquipmentDef __0, ref bool __result)
        {
            // Returning true lets the native action run for every other equipment; returning false
            // skips it, and __result reports whether activation succeeded.
            if (__0 != Plugin.Equipment) return true;
            __result = false;
            CharacterBody body = __instance.characterBody;
            if (!NetworkServer.active || !body || !body.healthComponent || !body.healthComponent.alive || !body.isEquipmentActivationAllowed || !body.inventory || body.inventory.GetEquipmentDisabled()) return false;
            Vector3 point;
            Targeting.Context preview = Targeting.For(__instance);
            // The preview point is used only when this machine has authority and the gate fired on
            // a valid point this tick. Otherwise the server recomputes the point from the body's
            // aim ray, and activation fails when no walkable surface is hit.
            if (Util.HasEffectiveAuthority(body.gameObject) && preview.Gate.Fire && preview.Valid) point = preview.Point;
            else if (!Targeting.FindPoint(body, out point)) return false;
            GameObject root = new GameObject("UES Orbital Bombardment Salvo");
            root.AddComponent<Salvo>().Initialize(body, point);
            __result = true;
            return false;
        }

        [HarmonyPatch(typeof(BlastAttack), nameof(BlastAttack.Fire)), HarmonyPrefix]
        private static void FilterAllies(BlastAttack __instance)
        {
            if (!__instance.inflictor) return;
            ProjectileController projectile = __instance.inflictor.GetComponent<ProjectileController>();
            if (!projectile || ProjectileCatalog.GetProjectilePrefab(projectile.catalogIndex) != Projectile) return;
            TeamIndex team = __instance.teamIndex;
            // An existing callback is kept and chained only when filtering was already AlwaysHit;
            // under any other mode it is dropped.
            BlastAttack.CustomFilter prior = __instance.attackerFiltering == AttackerFiltering.AlwaysHit ? __instance.filterCallback : null;
            __instance.attackerFiltering = AttackerFiltering.AlwaysHit;
            // A hit is kept only if its body has a team component whose team is not None, not
            // Neutral and not the blast's own team.
            __instance.filterCallback = hit => hit.healthComponent && hit.healthComponent.body && hit.healthComponent.body.teamComponent && hit.healthComponent.body.teamComponent.teamIndex != TeamIndex.None && hit.healthComponent.body.teamComponent.teamIndex != TeamIndex.Neutral && hit.healthComponent.body.teamComponent.teamIndex != team && (prior == null || prior(hit));
        }
    }

    internal sealed class Salvo : MonoBehaviour
    {
        CharacterBody owner;
        Vector3 center;
        SceneIndex scene;
        float age, damage;
        double rotation;
        int next;

        internal void Initialize(CharacterBody body, Vector3 point)
        {
            owner = body; center = point;
            // Damage is snapshotted at cast time, so later changes to the owner's damage stat
            // don't affect this salvo. The random rotation, in radians, turns the whole strike
            // pattern.
            damage = body.damage * Rules.DamageCoefficient; rotation = UnityEngine.Random.Range(0f, Mathf.PI * 2f);
            scene = SceneCatalog.mostRecentSceneDef ? SceneCatalog.mostRecentSceneDef.sceneDefIndex : SceneIndex.Invalid;
            Util.PlaySound("Play_captain_shift_call", body.gameObject);
        }

        void FixedUpdate()
        {
            // Never resolve a salvo outside the run that started it.
            if (!NetworkServer.active || !Run.instance || !owner || !owner.healthComponent || !owner.healthComponent.alive || !SceneCatalog.mostRecentSceneDef || SceneCatalog.mostRecentSceneDef.sceneDefIndex != scene) { Destroy(gameObject); return; }
            // Several strikes can launch in one tick if their times have passed. Strike 0 launches
            // on the first tick, since LaunchTime(0) is 0 and age starts at 0.
            while (next < Rules.StrikeCount && age >= Rules.LaunchTime(next))
            {
                // next is incremented whether or not the strike lands, so an offset with no ground
                // still uses up its slot.
                Rules.Offset(next++, rotation, out float x, out float z);
                Vector3 start = center + new Vector3(x, 0f, z) + Vector3.up * 6f;
                // The ray starts 6m above the salvo's height and reaches 12m below it. Ground with
                // normal.y under .35 skips the strike.
                if (Physics.Raycast(start, Vector3.down, out RaycastHit hit, 18f, LayerIndex.world.mask, QueryTriggerInteraction.Ignore) && hit.normal.y >= .35f)
                    ProjectileManager.instance.FireProjectile(new FireProjectileInfo { projectilePrefab = Bombardment.Projectile, position = hit.point + Vector3.up * .1f, rotation = Quaternion.Euler(0f, UnityEngine.Random.Range(0f, 360f), 0f), owner = owner.gameObject, damage = damage, force = 1500f, crit = Util.CheckRoll(owner.crit, owner.master), speedOverride = 0f, damageColorIndex = DamageColorIndex.Bleed, damageTypeOverride = DamageType.Stun1s });
            }
            age += Time.fixedDeltaTime;
            // With the values in Rules, strike 11 launches once age reaches 5.5s, and the object
            // is destroyed in that same tick.
            if (next >= Rules.StrikeCount) Destroy(gameObject);
        }
    }
}
