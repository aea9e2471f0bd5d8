// Stand-in for the game (namespace RoR2): its content types and catalogs, bodies, input, inventory, equipment slot,
// blasts, drop tables, runs and console, with only the members that the plug-in and its host call.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Networking;
using Object = UnityEngine.Object;

namespace RoR2
{
    public enum EquipmentIndex { None = -1 }
    public enum SceneIndex { Invalid = -1 }
    public enum TeamIndex { None = -1, Neutral, Player, Monster }
    public enum ItemTag { Any }
    public enum IngredientTypeIndex { Item }
    public enum AttackerFiltering { Default, AlwaysHit, NeverHit }
    public enum DamageColorIndex { Default, Bleed }
    [Flags] public enum DamageType { Generic = 0, Stun1s = 1 << 5 }
    [Flags] public enum ConVarFlags { None = 0, SenderMustBeServer = 1 << 3 }

    public static class ColorCatalog
    {
        public enum ColorIndex { None, Equipment }
    }

    public class EquipmentDef : ScriptableObject
    {
        public string nameToken, pickupToken, descriptionToken, loreToken;
        public float cooldown;
        public bool canDrop, enigmaCompatible, canBeRandomlyTriggered;
        public ColorCatalog.ColorIndex colorIndex;
        public GameObject pickupModelPrefab;
        public Sprite pickupIconSprite;
        public AssetReference pickupModelReference, pickupIconSpriteReference;
        public EquipmentIndex equipmentIndex { get; internal set; } = EquipmentIndex.None;
    }

    public class ItemDef : ScriptableObject { }

    public class CraftableDef : ScriptableObject { public Object pickup; public Recipe[] recipes; }

    public class Recipe { public int amountToDrop; public RecipeIngredient[] ingredients; }

    public struct RecipeIngredient
    {
        public IngredientTypeIndex type;
        public Object pickup;
        public ItemTag[] requiredTags, forbiddenTags;
    }

    public static class Language
    {
        internal static readonly Dictionary<string, string> english = new Dictionary<string, string>();
        public static string GetString(string token) => english.TryGetValue(token, out string text) ? text : token;
    }

    public readonly struct PickupIndex : IEquatable<PickupIndex>
    {
        public static readonly PickupIndex none = new PickupIndex(-1);
        public readonly int value;
        public PickupIndex(int value) { this.value = value; }
        public bool Equals(PickupIndex other) => value == other.value;
        public override bool Equals(object obj) => obj is PickupIndex other && Equals(other);
        public override int GetHashCode() => value;
        public static bool operator ==(PickupIndex a, PickupIndex b) => a.value == b.value;
        public static bool operator !=(PickupIndex a, PickupIndex b) => a.value != b.value;
    }

    public struct UniquePickup { public PickupIndex pickupIndex; }

    public static class EquipmentCatalog
    {
        internal static EquipmentDef[] equipmentDefs = Array.Empty<EquipmentDef>();
        public static EquipmentDef GetEquipmentDef(EquipmentIndex index) => index >= 0 && (int)index < equipmentDefs.Length ? equipmentDefs[(int)index] : null;
        public static EquipmentIndex FindEquipmentIndex(string name) => (EquipmentIndex)Array.FindIndex(equipmentDefs, def => def.name == name);
    }

    public static class PickupCatalog
    {
        /// <summary>
        /// Reuses the equipment index as the pickup index (equipment 1 gives pickup 1); the game
        /// numbers pickups in a separate table shared with items, so the two values need not match.
        /// </summary>
        public static PickupIndex FindPickupIndex(EquipmentIndex index) => EquipmentCatalog.GetEquipmentDef(index) ? new PickupIndex((int)index) : PickupIndex.none;
    }

    public static class ProjectileCatalog
    {
        internal static GameObject[] prefabs = Array.Empty<GameObject>();
        public static int GetProjectileIndex(GameObject prefab) => Array.IndexOf(prefabs, prefab);
        public static GameObject GetProjectilePrefab(int index) => index >= 0 && index < prefabs.Length ? prefabs[index] : null;
    }

    public static class CraftableCatalog
    {
        public sealed class RecipeEntry { public PickupIndex result; }

        internal static RecipeEntry[] recipes = Array.Empty<RecipeEntry>();
        public static RecipeEntry[] GetAllRecipes() => recipes;
    }

    public static class BodyCatalog
    {
        public static GameObject[] allBodyPrefabs { get; internal set; } = Array.Empty<GameObject>();
    }

    public static class RoR2Application
    {
        public static Action onLoad;
        internal static bool loaded;

        /// <summary>The game's load: gives the content its catalog indexes, builds recipes and bodies, then raises onLoad.</summary>
        public static void Load()
        {
            loaded = true;
            EquipmentCatalog.equipmentDefs = ContentManager.equipment.ToArray();
            for (int i = 0; i < EquipmentCatalog.equipmentDefs.Length; i++) EquipmentCatalog.equipmentDefs[i].equipmentIndex = (EquipmentIndex)i;
            ProjectileCatalog.prefabs = ContentManager.projectiles.ToArray();
            for (int i = 0; i < ProjectileCatalog.prefabs.Length; i++) ProjectileCatalog.prefabs[i].GetComponent<Projectile.ProjectileController>().catalogIndex = i;
            CraftableCatalog.recipes = ContentManager.craftables.SelectMany(craftable => craftable.recipes.Select(recipe => new CraftableCatalog.RecipeEntry { result = craftable.pickup is EquipmentDef def ? PickupCatalog.FindPickupIndex(def.equipmentIndex) : PickupIndex.none })).ToArray();
            BodyCatalog.allBodyPrefabs = ContentManager.bodies.ToArray();
            foreach (GameObject body in BodyCatalog.allBodyPrefabs) foreach (CharacterModel model in body.GetComponentsInChildren<CharacterModel>(true)) model.itemDisplayRuleSet.GenerateRuntimeValues();
            onLoad?.Invoke();
        }
    }

    public class WeightedSelection<T>
    {
        public struct ChoiceInfo { public T value; public float weight; }

        readonly List<ChoiceInfo> choices = new List<ChoiceInfo>();
        public int Count => choices.Count;
        public void Clear() { choices.Clear(); }
        public void AddChoice(T value, float weight) { choices.Add(new ChoiceInfo { value = value, weight = weight }); }
        public ChoiceInfo GetChoice(int i) => choices[i];
        public void ModifyChoiceWeight(int i, float newWeight) { choices[i] = new ChoiceInfo { value = choices[i].value, weight = newWeight }; }
    }

    public class BasicPickupDropTable : ScriptableObject
    {
        public readonly WeightedSelection<UniquePickup> selector = new WeightedSelection<UniquePickup>();

        /// <summary>One choice of weight 1 for each droppable equipment.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void GenerateWeightedSelection()
        {
            selector.Clear();
            // Draws from every droppable def in the catalog at weight 1, with or without a run;
            // the game's table draws from the current run's available drops, scaled by the table's
            // per-tier weights.
            foreach (EquipmentDef def in EquipmentCatalog.equipmentDefs) if (def.canDrop) selector.AddChoice(new UniquePickup { pickupIndex = PickupCatalog.FindPickupIndex(def.equipmentIndex) }, 1f);
        }
    }

    public class SceneDef : ScriptableObject { public SceneIndex sceneDefIndex; }

    public static class SceneCatalog
    {
        public static SceneDef mostRecentSceneDef { get; internal set; }
    }

    /// <summary>The host starts a run by adding this to a GameObject and ends it by destroying that object.</summary>
    public class Run : MonoBehaviour
    {
        public static Run instance { get; private set; }
        void Awake() { instance = this; AdvanceStage(); }
        void OnDestroy() { instance = null; SceneCatalog.mostRecentSceneDef = null; }

        public void AdvanceStage()
        {
            SceneDef next = ScriptableObject.CreateInstance<SceneDef>();
            next.sceneDefIndex = SceneCatalog.mostRecentSceneDef ? SceneCatalog.mostRecentSceneDef.sceneDefIndex + 1 : 0;
            SceneCatalog.mostRecentSceneDef = next;
        }
    }

    public struct LayerIndex
    {
        public static readonly LayerIndex world = new LayerIndex { intVal = 11 };
        public int intVal;
        public int mask => 1 << intVal;
    }

    public static class Util
    {
        /// <summary>
        /// True for any live object while NetworkServer.active is set; the game reads the object's
        /// NetworkIdentity, so a client can hold authority over its own body and the server lacks
        /// it over client-owned objects.
        /// </summary>
        public static bool HasEffectiveAuthority(GameObject gameObject) => gameObject && NetworkServer.active;
        /// <summary>
        /// Prints the event name instead of posting a Wwise sound event as the game does.
        /// </summary>
        public static void PlaySound(string soundString, GameObject gameObject) { System.Console.WriteLine("[Sound] " + soundString); }
        /// <summary>
        /// Ignores the master, so luck never rerolls the chance as it does in the game.
        /// </summary>
        public static bool CheckRoll(float percentChance, CharacterMaster effectOriginMaster) => UnityEngine.Random.Range(0f, 100f) < percentChance;
    }

    public class TeamComponent : MonoBehaviour { public TeamIndex teamIndex = TeamIndex.None; }

    public class HealthComponent : MonoBehaviour
    {
        /// <summary>
        /// Each body starts at 100 and blasts subtract straight from it, so health can go below
        /// zero; the game routes damage through TakeDamage with armor, shields, barrier and death
        /// handling.
        /// </summary>
        public float health = 100f;
        public bool alive => health > 0f;
        public CharacterBody body => GetComponent<CharacterBody>();
    }

    public class InputBankTest : MonoBehaviour
    {
        public struct ButtonState
        {
            public bool down;
            bool wasDown;
            public bool justPressed => down && !wasDown;
            public void PushState(bool newState) { wasDown = down; down = newState; }
        }

        public ButtonState activateEquipment, interact;
        public Vector3 aimOrigin, aimDirection;
        public Ray GetAimRay() => new Ray(aimOrigin, aimDirection);
    }

    public struct EquipmentLocation { public int set; }

    public struct EquipmentState { public EquipmentIndex equipmentIndex; public int charges; }

    public class Inventory : MonoBehaviour
    {
        readonly List<EquipmentState> sets = new List<EquipmentState>();
        int active;
        public bool equipmentDisabled;
        public int accessibleEquipmentSetCount => sets.Count;
        public EquipmentLocation activeEquipmentLocation => new EquipmentLocation { set = active };
        public bool GetEquipmentDisabled() => equipmentDisabled;
        public EquipmentState GetActiveEquipment() => active < sets.Count ? sets[active] : new EquipmentState { equipmentIndex = EquipmentIndex.None };
        public EquipmentIndex GetEquipmentIndex() => GetActiveEquipment().equipmentIndex;

        public void SetEquipmentIndex(EquipmentIndex newEquipmentIndex, ref EquipmentLocation location)
        {
            while (sets.Count <= location.set) sets.Add(new EquipmentState { equipmentIndex = EquipmentIndex.None });
            sets[location.set] = new EquipmentState { equipmentIndex = newEquipmentIndex, charges = 1 };
        }

        internal void SpendCharge() { sets[active] = new EquipmentState { equipmentIndex = sets[active].equipmentIndex, charges = sets[active].charges - 1 }; }
        internal void SwitchToNextSet() { active = (active + 1) % sets.Count; }
    }

    public class CharacterMaster : MonoBehaviour
    {
        public TeamIndex teamIndex;
        public Inventory inventory => GetComponent<Inventory>();
        void Awake() { gameObject.AddComponent<Inventory>(); }

        public CharacterBody SpawnBody(Vector3 position, Quaternion rotation)
        {
            var bodyObject = new GameObject(gameObject.name + "Body");
            bodyObject.transform.position = position;
            bodyObject.AddComponent<HealthComponent>();
            bodyObject.AddComponent<TeamComponent>().teamIndex = teamIndex;
            bodyObject.AddComponent<InputBankTest>();
            bodyObject.AddComponent<EquipmentSlot>();
            CharacterBody body = bodyObject.AddComponent<CharacterBody>();
            body.master = this;
            return body;
        }
    }

    public class CharacterBody : MonoBehaviour
    {
        public CharacterMaster master;
        public float damage, crit;
        public bool isEquipmentActivationAllowed = true;
        public HealthComponent healthComponent => GetComponent<HealthComponent>();
        public TeamComponent teamComponent => GetComponent<TeamComponent>();
        public InputBankTest inputBank => GetComponent<InputBankTest>();
        public Inventory inventory => master ? master.inventory : null;
    }

    public class EquipmentSlot : MonoBehaviour
    {
        public CharacterBody characterBody => GetComponent<CharacterBody>();
        void FixedUpdate() { MyFixedUpdate(Time.fixedDeltaTime); }

        /// <summary>Reads justPressed exactly three times: use, swap sets, or "not ready".</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void MyFixedUpdate(float deltaTime)
        {
            CharacterBody body = characterBody;
            // Never reads the body's isEquipmentActivationAllowed, which the game's slot checks
            // before using equipment.
            if (!body || !Util.HasEffectiveAuthority(gameObject) || !body.inputBank || !body.inventory) return;
            InputBankTest input = body.inputBank;
            bool swap = input.interact.down && body.inventory.accessibleEquipmentSetCount > 1;
            if (input.activateEquipment.justPressed && !swap && body.inventory.GetActiveEquipment().charges > 0) ExecuteIfReady();
            else if (input.activateEquipment.justPressed && swap) body.inventory.SwitchToNextSet();
            else if (input.activateEquipment.justPressed) Util.PlaySound("Play_UI_equipment_notReady", gameObject);
        }

        public bool ExecuteIfReady()
        {
            Inventory inventory = characterBody.inventory;
            if (!PerformEquipmentAction(EquipmentCatalog.GetEquipmentDef(inventory.GetEquipmentIndex()))) return false;
            // Only lowers the count: no cooldown starts and no charge comes back, whereas the game
            // recharges spent charges over the equipment's cooldown.
            inventory.SpendCharge();
            return true;
        }

        /// <summary>Native equipment acts; equipment that the game does not know does nothing.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool PerformEquipmentAction(EquipmentDef equipmentDef) => Array.IndexOf(ContentManager.native, equipmentDef) >= 0;
    }

    public class BlastAttack
    {
        public enum FalloffModel { None, Linear, SweetSpot }

        public struct HitPoint { public HealthComponent healthComponent; }

        public delegate bool CustomFilter(HitPoint hitPoint);

        public GameObject attacker, inflictor;
        public TeamIndex teamIndex;
        public Vector3 position;
        public float radius, baseDamage;
        public bool crit;
        public DamageType damageType;
        public FalloffModel falloffModel;
        public AttackerFiltering attackerFiltering;
        public CustomFilter filterCallback;

        /// <summary>Hits live bodies in the radius but the attacker under NeverHit and those the filter refuses; crits double.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Fire()
        {
            foreach (HealthComponent target in Object.FindObjectsOfType<HealthComponent>())
            {
                float distance = (target.transform.position - position).magnitude;
                // Ignores teamIndex, so allies and neutral bodies in range are hit unless
                // filterCallback refuses them, where the game skips the attacker's team without
                // friendly fire. SweetSpot gets the same linear falloff as Linear, 1 - distance /
                // radius: a body 4 m away in an 8 m blast takes half of baseDamage, doubled on a
                // crit.
                if (!target.alive || distance > radius || attackerFiltering == AttackerFiltering.NeverHit && target.gameObject == attacker || filterCallback != null && !filterCallback(new HitPoint { healthComponent = target })) continue;
                target.health -= baseDamage * (crit ? 2f : 1f) * (falloffModel == FalloffModel.None ? 1f : 1f - distance / radius);
            }
        }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ConCommandAttribute : Attribute { public string commandName, helpText; public ConVarFlags flags; }

    public struct ConCommandArgs { public CharacterMaster senderMaster; }

    public static class Console
    {
        /// <summary>Runs the [ConCommand] method of that name from the assemblies that build on the game.</summary>
        public static void SubmitCmd(CharacterMaster sender, string cmd)
        {
            string game = typeof(Console).Assembly.GetName().Name;
            // Takes the whole string as the command name, so no arguments are split off, and
            // ignores the attribute's flags such as SenderMustBeServer, which the game's console
            // enforces.
            MethodInfo command = AppDomain.CurrentDomain.GetAssemblies().Where(assembly => !assembly.IsDynamic && assembly.GetReferencedAssemblies().Any(reference => reference.Name == game))
                .SelectMany(assembly => assembly.GetTypes()).SelectMany(type => type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                .FirstOrDefault(method => method.GetCustomAttribute<ConCommandAttribute>()?.commandName == cmd);
            if (command == null) System.Console.WriteLine("Unknown command: " + cmd);
            else command.Invoke(null, BindingFlags.DoNotWrapExceptions, null, new object[] { new ConCommandArgs { senderMaster = sender } }, null);
        }
    }

    public class ItemDisplay : MonoBehaviour
    {
        public CharacterModel.RendererInfo[] rendererInfos;
        public bool canBeEliteRecolored = true;
    }

    public class CharacterModel : MonoBehaviour
    {
        public struct RendererInfo
        {
            public Renderer renderer;
            public Material defaultMaterial;
            public AssetReference defaultMaterialAddress;
        }

        public ItemDisplayRuleSet itemDisplayRuleSet;
    }

    public struct ItemDisplayRule { public GameObject followerPrefab; public AssetReference followerPrefabAddress; }

    public struct DisplayRuleGroup { public ItemDisplayRule[] rules; }

    /// <summary>Groups are kept by asset; lookups by equipment index see them once GenerateRuntimeValues has run.</summary>
    public class ItemDisplayRuleSet : ScriptableObject
    {
        readonly Dictionary<Object, DisplayRuleGroup> groups = new Dictionary<Object, DisplayRuleGroup>();
        DisplayRuleGroup[] equipmentGroups = Array.Empty<DisplayRuleGroup>();
        public void SetDisplayRuleGroup(Object keyAsset, DisplayRuleGroup displayRuleGroup) { groups[keyAsset] = displayRuleGroup; }
        public DisplayRuleGroup GetEquipmentDisplayRuleGroup(EquipmentIndex equipmentIndex) => equipmentIndex >= 0 && (int)equipmentIndex < equipmentGroups.Length ? equipmentGroups[(int)equipmentIndex] : default;

        public void GenerateRuntimeValues()
        {
            equipmentGroups = new DisplayRuleGroup[EquipmentCatalog.equipmentDefs.Length];
            foreach (KeyValuePair<Object, DisplayRuleGroup> pair in groups) if (pair.Key is EquipmentDef def && def.equipmentIndex != EquipmentIndex.None) equipmentGroups[(int)def.equipmentIndex] = pair.Value;
        }
    }
}
