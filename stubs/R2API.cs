// Stand-in for R2API (content, language and prefab helpers, and the network compatibility attribute): it adds to the
// content and language table of the game stand-in, and clones prefabs through Object.Instantiate.
using System;
using System.Collections.Generic;
using RoR2;
using UnityEngine;

namespace R2API
{
    public static class ContentAddition
    {
        public static bool AddEquipmentDef(EquipmentDef equipmentDef) => Add(ContentManager.equipment, equipmentDef);
        public static bool AddCraftableDef(CraftableDef craftableDef) => Add(ContentManager.craftables, craftableDef);
        public static bool AddProjectile(GameObject projectile) => Add(ContentManager.projectiles, projectile);

        /// <summary>False for null, a repeat, or once the game has loaded its content into catalogs.</summary>
        static bool Add<T>(List<T> content, T asset) where T : UnityEngine.Object
        {
            if (!asset || content.Contains(asset) || RoR2Application.loaded) return false;
            content.Add(asset);
            return true;
        }
    }

    public static class LanguageAPI
    {
        public static void Add(string key, string value) { Language.english[key] = value; }
    }

    public static class PrefabAPI
    {
        /// <summary>The clone is a prefab: it stays out of the live scene.</summary>
        public static GameObject InstantiateClone(this GameObject g, string nameToUse, bool registerNetwork)
        {
            GameObject clone = UnityEngine.Object.Instantiate(g);
            clone.name = nameToUse;
            Engine.ToAsset(clone);
            return clone;
        }
    }
}

namespace R2API.Utils
{
    public enum CompatibilityLevel { NoNeedForSync, EveryoneMustHaveMod }
    public enum VersionStrictness { DifferentModVersionsAreOk, EveryoneNeedSameModVersion }

    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Class)]
    public sealed class NetworkCompatibility : Attribute
    {
        public CompatibilityLevel CompatibilityLevel { get; }
        public VersionStrictness VersionStrictness { get; }
        public NetworkCompatibility(CompatibilityLevel compatibilityLevel, VersionStrictness versionStrictness) { CompatibilityLevel = compatibilityLevel; VersionStrictness = versionStrictness; }
    }
}
