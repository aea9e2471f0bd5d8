// Stand-in for the game's projectiles (namespace RoR2.Projectile): FireProjectile clones the prefab into the scene,
// and an impact explosion blasts once, on its first fixed step, then goes.
using UnityEngine;

namespace RoR2.Projectile
{
    public class ProjectileController : MonoBehaviour
    {
        public float procCoefficient = 1f;
        public int catalogIndex = -1;
        public GameObject owner;
        public float damage;
        public bool crit;
        public DamageType damageType;
    }

    public class ProjectileImpactExplosion : MonoBehaviour
    {
        public float blastRadius, blastDamageCoefficient = 1f, blastProcCoefficient = 1f;
        public BlastAttack.FalloffModel falloffModel;
        public AttackerFiltering blastAttackerFiltering;

        /// <summary>
        /// Blasts on its first fixed step and is gone; the game's version flies and explodes on
        /// impact or when its lifetime runs out.
        /// </summary>
        void FixedUpdate()
        {
            ProjectileController controller = GetComponent<ProjectileController>();
            TeamComponent team = controller.owner ? controller.owner.GetComponent<TeamComponent>() : null;
            new BlastAttack { attacker = controller.owner, inflictor = gameObject, teamIndex = team ? team.teamIndex : TeamIndex.None, position = transform.position, radius = blastRadius, baseDamage = controller.damage * blastDamageCoefficient, crit = controller.crit, damageType = controller.damageType, falloffModel = falloffModel, attackerFiltering = blastAttackerFiltering }.Fire();
            Destroy(gameObject);
        }
    }

    public struct FireProjectileInfo
    {
        public GameObject projectilePrefab, owner;
        public Vector3 position;
        public Quaternion rotation;
        public float damage, force, speedOverride;
        public bool crit;
        public DamageColorIndex damageColorIndex;
        public DamageType? damageTypeOverride;
    }

    public class ProjectileManager
    {
        public static readonly ProjectileManager instance = new ProjectileManager();

        /// <summary>
        /// Ignores the info's rotation, force, speedOverride and damageColorIndex, which the game's
        /// projectile manager applies.
        /// </summary>
        public void FireProjectile(FireProjectileInfo fireProjectileInfo)
        {
            GameObject projectile = Object.Instantiate(fireProjectileInfo.projectilePrefab);
            projectile.transform.position = fireProjectileInfo.position;
            ProjectileController controller = projectile.GetComponent<ProjectileController>();
            controller.owner = fireProjectileInfo.owner;
            controller.damage = fireProjectileInfo.damage;
            controller.crit = fireProjectileInfo.crit;
            controller.damageType = fireProjectileInfo.damageTypeOverride ?? DamageType.Generic;
        }
    }
}
