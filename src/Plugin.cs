/*
 * Sets up the mod at load by building and registering a new equipment whose model and icon derive
 * from the Drone Backup assets. It adds the equipment's text and a CHEF recipe from the Disposable
 * Missile Launcher plus the EquipmentMagazine item, and registers the bombardment projectile.
 * Every Harmony patch in the assembly is then applied. Any registration failure throws out of
 * Awake. After the game finishes loading, Loaded checks the catalogs and logs the outcome, while
 * RareDrops scales the equipment's weight in basic drop tables so it drops less often.
 */
using System;
using BepInEx; using HarmonyLib; using R2API; using R2API.Utils; using RoR2; using UnityEngine; using UnityEngine.AddressableAssets;

namespace UESOrbitalBombardment
{
    [BepInPlugin(Guid, "UES Orbital Bombardment", Version), BepInDependency("com.bepis.r2api.content_management"), BepInDependency("com.bepis.r2api.language"), BepInDependency("com.bepis.r2api.prefab"), NetworkCompatibility(CompatibilityLevel.EveryoneMustHaveMod, VersionStrictness.EveryoneNeedSameModVersion)]
    public sealed class Plugin : BaseUnityPlugin
    {
        /// <summary>
        /// Guid also names the Harmony instance, so UnpatchSelf in OnDestroy removes only these
        /// patches.
        /// </summary>
        public const string Guid = "obdeza.uesorbitalbombardment", Version = "0.1.1";
        /// <summary>
        /// Set first in Awake; Warn dereferences it, so Warn cannot be used before Awake runs.
        /// </summary>
        internal static Plugin Instance;
        internal static EquipmentDef Equipment, Launcher, Radio;
        internal static CraftableDef Recipe;
        Harmony harmony;

        void Awake()
        {
            Instance = this;
            // Borrow native equipment assets at runtime; the plugin contains no game art.
            Launcher = Load<EquipmentDef>("RoR2/Base/CommandMissile/CommandMissile.asset");
            Radio = Load<EquipmentDef>("RoR2/Base/DroneBackup/DroneBackup.asset");
            // Inert equipment asset. Firing and preview are entirely controlled by patches.
            Equipment = ScriptableObject.CreateInstance<EquipmentDef>();
            Equipment.name = "UESOrbitalBombardment";
            Equipment.nameToken = "UES_ORBITAL_BOMBARDMENT_NAME";
            Equipment.pickupToken = "UES_ORBITAL_BOMBARDMENT_PICKUP";
            Equipment.descriptionToken = "UES_ORBITAL_BOMBARDMENT_DESCRIPTION";
            Equipment.loreToken = "UES_ORBITAL_BOMBARDMENT_LORE";
            Equipment.cooldown = Rules.Cooldown; Equipment.canDrop = true; Equipment.enigmaCompatible = true; Equipment.canBeRandomlyTriggered = false;
            Equipment.colorIndex = ColorCatalog.ColorIndex.Equipment;
            Equipment.pickupModelPrefab = Visuals.Pickup(Load<GameObject>(Radio.pickupModelReference.RuntimeKey));
            Equipment.pickupIconSprite = Visuals.Icon(Load<Sprite>(Radio.pickupIconSpriteReference.RuntimeKey));
            if (!ContentAddition.AddEquipmentDef(Equipment)) throw new InvalidOperationException("Equipment registration failed.");
            LanguageAPI.Add(Equipment.nameToken, "UES Orbital Bombardment");
            LanguageAPI.Add(Equipment.pickupToken, "Hold equipment to aim an orbital bombardment. Release to authorize the strikes.");
            LanguageAPI.Add(Equipment.descriptionToken, "<style=cIsUtility>Hold</style> the equipment button to aim a <style=cIsDamage>24m</style> bombardment zone. <style=cIsUtility>Release</style> to call <style=cIsDamage>12 orbital strikes</style> over <style=cIsUtility>6 seconds</style>, each dealing <style=cIsDamage>1200% damage</style> in a <style=cIsDamage>7m</style> radius and <style=cIsUtility>stunning</style> enemies. Aim away from terrain to cancel. <style=cIsUtility>Craft at CHEF: Disposable Missile Launcher + Fuel Cell.</style>");
            LanguageAPI.Add(Equipment.loreToken, Lore.Text);
            Recipe = ScriptableObject.CreateInstance<CraftableDef>();
            Recipe.name = "CraftableUESOrbitalBombardment"; Recipe.pickup = Equipment;
            // One recipe yielding a single pickup from two ingredients: the launcher equipment and
            // the EquipmentMagazine item.
            Recipe.recipes = new[] { new Recipe { amountToDrop = 1, ingredients = new[] { Ingredient(Launcher), Ingredient(Load<ItemDef>("RoR2/Base/EquipmentMagazine/EquipmentMagazine.asset")) } } };
            if (!ContentAddition.AddCraftableDef(Recipe)) throw new InvalidOperationException("CHEF recipe registration failed.");
            // Runs after the equipment is registered and before patching, so
            // Bombardment.Projectile is already set when any patched method compares against it.
            Bombardment.Register();
            // PatchAll applies every [HarmonyPatch] class in this assembly: Bombardment, Targeting
            // and RareDrops.
            harmony = new Harmony(Guid); harmony.PatchAll(typeof(Plugin).Assembly);
            RoR2Application.onLoad += Loaded;
            Logger.LogInfo("UES Orbital Bombardment loaded: hold equipment to aim, release to fire; CHEF recipe: Missile Launcher + Fuel Cell.");
        }

        void Loaded()
        {
            // Runs from RoR2Application.onLoad so the pickup, projectile and craftable catalogs it
            // queries are populated.
            PickupIndex pickup = PickupCatalog.FindPickupIndex(Equipment.equipmentIndex);
            // There are three checks: the equipment got an index, the projectile catalog maps the
            // prefab's index back to the same prefab, and some recipe's result is the equipment's
            // pickup. Visuals.AddDisplays is called, and its count logged, only when all three
            // pass.
            if (Equipment.equipmentIndex == EquipmentIndex.None || ProjectileCatalog.GetProjectilePrefab(ProjectileCatalog.GetProjectileIndex(Bombardment.Projectile)) != Bombardment.Projectile || !Array.Exists(CraftableCatalog.GetAllRecipes(), recipe => recipe.result == pickup)) Logger.LogError("Equipment or CHEF recipe catalog registration failed."); else Logger.LogInfo("CATALOG PASS: equipment, CHEF equipment recipe, orbital projectile, and " + Visuals.AddDisplays() + " radio display rule sets registered.");
        }
        /// <summary>
        /// Every ingredient is built as type Item with empty required and forbidden tag lists.
        /// </summary>
        static RecipeIngredient Ingredient(UnityEngine.Object pickup) { return new RecipeIngredient { type = IngredientTypeIndex.Item, pickup = pickup, requiredTags = Array.Empty<ItemTag>(), forbiddenTags = Array.Empty<ItemTag>() }; }
        /// <summary>
        /// Blocks until the Addressables load completes and throws if the asset is missing, so a
        /// bad key stops Awake instead of leaving a null reference.
        /// </summary>
        internal static T Load<T>(object key) where T : UnityEngine.Object { var asset = Addressables.LoadAssetAsync<T>(key).WaitForCompletion(); if (!asset) throw new InvalidOperationException("Missing native asset: " + key); return asset; }
        internal static void Warn(string message) { Instance.Logger.LogWarning(message); }
        /// <summary>
        /// Removes the onLoad hook and this plugin's patches; harmony is null when Awake threw
        /// before creating it.
        /// </summary>
        void OnDestroy() { RoR2Application.onLoad -= Loaded; harmony?.UnpatchSelf(); }
    }

    [HarmonyPatch(typeof(BasicPickupDropTable), "GenerateWeightedSelection")]
    internal static class RareDrops
    {
        /// <summary>
        /// ___selector is the table's private selector field, read after the original method has
        /// filled it.
        /// </summary>
        [HarmonyPostfix] static void Reweight(WeightedSelection<UniquePickup> ___selector)
        {
            // Skipped until the equipment has a catalog index, because the pickup lookup needs it.
            if (!Plugin.Equipment || Plugin.Equipment.equipmentIndex == EquipmentIndex.None) return;
            PickupIndex pickup = PickupCatalog.FindPickupIndex(Plugin.Equipment.equipmentIndex);
            for (int i = 0; i < ___selector.Count; i++)
            {
                var choice = ___selector.GetChoice(i);
                // Each matching entry's weight is multiplied by DropWeight, so a weight of 1.0
                // becomes 0.1.
                if (choice.value.pickupIndex == pickup) ___selector.ModifyChoiceWeight(i, choice.weight * Rules.DropWeight);
            }
        }
    }
}
