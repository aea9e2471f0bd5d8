/*
 * Checks what loading the plug-in left behind, mostly by reading the log captured once by Game's
 * static constructor. It covers the registered equipment and recipe, the strike projectile beside
 * the native airstrike prefab, the recoloured art, the radio display rules and the error for a
 * missing asset. It also checks that destroying the loader undoes the plug-in's patches and load
 * handler.
 */
using System;
using System.Linq;
using HarmonyLib;
using RoR2;
using RoR2.Projectile;
using UnityEngine;
using UnityEngine.AddressableAssets;
using Xunit;
using Object = UnityEngine.Object;

namespace UESOrbitalBombardment.Tests
{
    public sealed class LoadTests : Game
    {
        [Fact]
        public void Load_registers_equipment_recipe_projectile_and_recoloured_art()
        {
            Assert.Contains("[Info:UES Orbital Bombardment] UES Orbital Bombardment loaded", LoadLog);
            EquipmentDef equipment = EquipmentCatalog.GetEquipmentDef(EquipmentCatalog.FindEquipmentIndex("UESOrbitalBombardment"));
            Assert.Equal("UES Orbital Bombardment", Language.GetString(equipment.nameToken));
            Assert.Equal(Lore.Text, Language.GetString(equipment.loreToken));
            Assert.Same(equipment, Plugin.Recipe.pickup);
            Assert.Equal(new[] { "CommandMissile", "EquipmentMagazine" }, Plugin.Recipe.recipes.Single().ingredients.Select(ingredient => ingredient.pickup.name));

            var strike = Bombardment.Projectile.GetComponent<ProjectileImpactExplosion>();
            // The native prefab is loaded only for comparison. It must still have radius 8 with
            // SweetSpot falloff while the plug-in's strike has 7 and no falloff, which shows the
            // native asset was left unchanged.
            var native = Addressables.LoadAssetAsync<GameObject>("RoR2/Base/Captain/CaptainAirstrikeProjectile1.prefab").WaitForCompletion().GetComponent<ProjectileImpactExplosion>();
            Assert.Equal((7f, BlastAttack.FalloffModel.None), (strike.blastRadius, strike.falloffModel));
            Assert.Equal((8f, BlastAttack.FalloffModel.SweetSpot), (native.blastRadius, native.falloffModel));

            var diffuse = (Texture2D)equipment.pickupModelPrefab.GetComponentsInChildren<Renderer>(true)[0].sharedMaterial.GetTexture("_MainTex");
            // GetPixels returns a row-major copy, so 181 * width + 136 reads column 136 of row
            // 181.
            Assert.Equal(new Color(.9f, .96f, .9f), diffuse.GetPixels()[181 * diffuse.width + 136]);
            Assert.Equal((128, 128), (equipment.pickupIconSprite.texture.width, equipment.pickupIconSprite.texture.height));
            Assert.NotEqual(new Color(.5f, .5f, .5f), equipment.pickupIconSprite.texture.GetPixels()[0]);
        }

        [Fact]
        public void Missing_native_asset_stops_loading()
        {
            var error = Assert.Throws<InvalidOperationException>(() => Plugin.Load<GameObject>("RoR2/Base/Nothing.prefab"));
            Assert.Equal("Missing native asset: RoR2/Base/Nothing.prefab", error.Message);
        }

        [Fact]
        public void Catalog_check_passes_and_radio_displays_get_recoloured_copies()
        {
            // Loading runs once per process, so the catalog check is read from the log captured
            // then rather than by loading again.
            Assert.Contains("CATALOG PASS: equipment, CHEF equipment recipe, orbital projectile, and 1 radio display rule sets registered.", LoadLog);
            ItemDisplayRuleSet rules = BodyCatalog.allBodyPrefabs[0].GetComponentsInChildren<CharacterModel>(true)[0].itemDisplayRuleSet;
            ItemDisplayRule[] copies = rules.GetEquipmentDisplayRuleGroup(Plugin.Equipment.equipmentIndex).rules;
            Assert.Equal(2, copies.Length);
            GameObject display = copies[0].followerPrefab;
            // Both rules must share one copied prefab, whose single renderer info points at that
            // copy's own renderer and material.
            Assert.All(copies, rule => Assert.Same(display, rule.followerPrefab));
            Assert.Equal("DisplayUES_DisplayRadio", display.name);
            CharacterModel.RendererInfo info = display.GetComponent<ItemDisplay>().rendererInfos.Single();
            Assert.Same(display.GetComponentsInChildren<Renderer>(true)[0], info.renderer);
            Assert.Same(info.renderer.sharedMaterial, info.defaultMaterial);
            Assert.Equal("UES_matRadio", info.defaultMaterial.name);
            Assert.Null(info.defaultMaterialAddress);
        }

        [Fact]
        public void Destroying_the_plugin_removes_its_own_patches_and_load_handler()
        {
            // The finally block re-applies the plug-in's patches for the tests that run after this
            // one in the same process; the destroyed loader itself is not recreated.
            try
            {
                // The stub destroys at once, so the plug-in's OnDestroy has already run when the
                // asserts below look for leftover patches owned by Plugin.Guid and for a leftover
                // onLoad handler.
                Object.Destroy(Loader);
                Assert.DoesNotContain(Harmony.GetAllPatchedMethods(), method => Harmony.GetPatchInfo(method).Owners.Contains(Plugin.Guid));
                Assert.Null(RoR2Application.onLoad);
            }
            finally { new Harmony(Plugin.Guid).PatchAll(typeof(Plugin).Assembly); }
        }
    }
}
