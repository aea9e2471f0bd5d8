// Stand-in for the game's own content: the native assets that the plug-in loads by address, drawn as blank placeholder
// art, and the content lists (native first) that R2API adds to and RoR2Application.Load turns into catalogs.
using System.Collections.Generic;
using RoR2.Projectile;
using UnityEngine;
using UnityEngine.AddressableAssets;
using Object = UnityEngine.Object;

namespace RoR2
{
    internal static class ContentManager
    {
        /// <summary>
        /// The game loads these from its Addressables catalog out of asset bundles; here each
        /// address maps to an object built in memory by the static constructor, and a repeated
        /// address replaces the earlier entry.
        /// </summary>
        internal static readonly Dictionary<object, Object> assets = new Dictionary<object, Object>();
        internal static readonly List<EquipmentDef> equipment = new List<EquipmentDef>();
        internal static readonly List<CraftableDef> craftables = new List<CraftableDef>();
        internal static readonly List<GameObject> projectiles = new List<GameObject>();
        internal static readonly List<GameObject> bodies = new List<GameObject>();
        internal static readonly EquipmentDef[] native;

        static ContentManager()
        {
            Equipment("RoR2/Base/CommandMissile/CommandMissile.asset", "CommandMissile", "Disposable Missile Launcher");
            EquipmentDef radio = Equipment("RoR2/Base/DroneBackup/DroneBackup.asset", "DroneBackup", "The Back-up");
            native = equipment.ToArray();
            ItemDef fuelCell = ScriptableObject.CreateInstance<ItemDef>();
            fuelCell.name = "EquipmentMagazine";
            Add("RoR2/Base/EquipmentMagazine/EquipmentMagazine.asset", fuelCell);

            GameObject airstrike = new GameObject("CaptainAirstrikeProjectile1");
            airstrike.AddComponent<ProjectileController>();
            ProjectileImpactExplosion explosion = airstrike.AddComponent<ProjectileImpactExplosion>();
            explosion.blastRadius = 8f; explosion.falloffModel = BlastAttack.FalloffModel.SweetSpot;
            projectiles.Add(Prefab("RoR2/Base/Captain/CaptainAirstrikeProjectile1.prefab", airstrike));
            Add("RoR2/Base/Captain/matCaptainAirstrikeAltLaser.mat", Blank(new Material("matCaptainAirstrikeAltLaser", "_TintColor", "_MainTex", "_Cloud1Tex", "_Cloud2Tex", "_RemapTex"), 64));

            // The radio: textures 256x256, its icon a sprite inside a larger atlas.
            Material radioMaterial = Add("RoR2/Base/DroneBackup/matRadio.mat", Blank(new Material("matRadio", "_MainTex", "_EmTex", "_Color", "_EmColor", "_EmPower"), 256));
            radio.pickupModelReference = new AssetReference("RoR2/Base/DroneBackup/PickupRadio.prefab");
            Prefab("RoR2/Base/DroneBackup/PickupRadio.prefab", RadioModel("PickupRadio", radioMaterial));
            radio.pickupIconSpriteReference = new AssetReference("RoR2/Base/DroneBackup/texDroneBackupIcon.png");
            Add("RoR2/Base/DroneBackup/texDroneBackupIcon.png", Sprite.Create(Texture2D.Filled(512, 512, new Color(.5f, .5f, .5f)), new Rect(128f, 256f, 128f, 128f), new Vector2(.5f, .5f)));

            // One body whose rule set shows the radio, one rule by prefab and one by address.
            GameObject display = RadioModel("DisplayRadio", radioMaterial);
            Renderer displayRenderer = display.GetComponentsInChildren<Renderer>(true)[0];
            display.AddComponent<ItemDisplay>().rendererInfos = new[] { new CharacterModel.RendererInfo { renderer = displayRenderer, defaultMaterial = radioMaterial, defaultMaterialAddress = new AssetReference("RoR2/Base/DroneBackup/matRadio.mat") } };
            Prefab("RoR2/Base/DroneBackup/DisplayRadio.prefab", display);
            ItemDisplayRuleSet rules = ScriptableObject.CreateInstance<ItemDisplayRuleSet>();
            rules.SetDisplayRuleGroup(radio, new DisplayRuleGroup { rules = new[] { new ItemDisplayRule { followerPrefab = display }, new ItemDisplayRule { followerPrefabAddress = new AssetReference("RoR2/Base/DroneBackup/DisplayRadio.prefab") } } });
            GameObject body = new GameObject("CommandoBody"), model = new GameObject("mdlCommando");
            model.transform.SetParent(body.transform, false);
            model.AddComponent<CharacterModel>().itemDisplayRuleSet = rules;
            bodies.Add(Prefab("RoR2/Base/Commando/CommandoBody.prefab", body));
        }

        static EquipmentDef Equipment(string address, string name, string englishName)
        {
            EquipmentDef def = Add(address, ScriptableObject.CreateInstance<EquipmentDef>());
            def.name = name; def.nameToken = "EQUIPMENT_" + name.ToUpperInvariant() + "_NAME"; def.canDrop = true;
            Language.english[def.nameToken] = englishName;
            equipment.Add(def);
            return def;
        }

        static GameObject RadioModel(string name, Material material)
        {
            GameObject root = new GameObject(name), mesh = new GameObject("mdlRadio");
            mesh.transform.SetParent(root.transform, false);
            mesh.AddComponent<Renderer>().sharedMaterial = material;
            return root;
        }

        /// <summary>Fills each texture property with a flat grey texture of that size.</summary>
        static Material Blank(Material material, int size)
        {
            foreach (string property in new[] { "_MainTex", "_EmTex", "_Cloud1Tex", "_Cloud2Tex", "_RemapTex" }) material.SetTexture(property, Texture2D.Filled(size, size, new Color(.5f, .5f, .5f)));
            return material;
        }

        static GameObject Prefab(string address, GameObject root) { Engine.ToAsset(root); return Add(address, root); }
        static T Add<T>(string address, T asset) where T : Object { assets[address] = asset; return asset; }
    }
}
