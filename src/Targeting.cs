/*
 * Drives the aim preview and release-to-fire for this equipment on its owner's machine. A prefix
 * on EquipmentSlot.MyFixedUpdate steps a per-slot AimGate from input each tick and draws a ground
 * ring at the aimed point. A transpiler on the same method swaps two of its justPressed checks for
 * ActivationPressed, which returns the gate's fire flag when this equipment is active. Because the
 * prefix runs before the method body, the patched checks read the flag computed that same tick.
 * Bombardment.Fire reads the same Context to reuse the preview point.
 */
using System.Collections.Generic;
using System.Reflection.Emit;
using System.Runtime.CompilerServices;
using HarmonyLib;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;
namespace UESOrbitalBombardment
{
    [HarmonyPatch]
    internal static class Targeting
    {
        /// <summary>
        /// Weak keys let a context and its indicator reference be collected along with their slot
        /// instead of being held here.
        /// </summary>
        static readonly ConditionalWeakTable<EquipmentSlot, Context> Contexts = new ConditionalWeakTable<EquipmentSlot, Context>();
        internal sealed class Context { internal readonly AimGate Gate = new AimGate(); internal RadiusIndicator Indicator; internal Vector3 Point; internal bool Valid; }
        /// <summary>
        /// Creates a context on first lookup, so every slot, whether ours or not, gets one.
        /// </summary>
        internal static Context For(EquipmentSlot slot) { return Contexts.GetValue(slot, _ => new Context()); }
        /// <summary>
        /// Checks only the active equipment, comparing it against the registered equipment index.
        /// </summary>
        internal static bool IsOurs(EquipmentSlot slot) { return slot && Plugin.Equipment && slot.characterBody && slot.characterBody.inventory && slot.characterBody.inventory.GetEquipmentIndex() == Plugin.Equipment.equipmentIndex; }

        [HarmonyPatch(typeof(EquipmentSlot), nameof(EquipmentSlot.MyFixedUpdate)), HarmonyPrefix]
        static void BeforeTick(EquipmentSlot __instance)
        {
            Context context = For(__instance);
            CharacterBody body = __instance.characterBody;
            bool ours = IsOurs(__instance), owns = body && Util.HasEffectiveAuthority(body.gameObject);
            // Pressing Interact while holding/cycling another stored equipment preserves native swapping and does
            // not open or close bombardment aim.
            bool usable = ours && owns && body.inputBank && body.healthComponent && body.healthComponent.alive &&
                body.isEquipmentActivationAllowed && !body.inventory.GetEquipmentDisabled() && body.inventory.GetActiveEquipment().charges > 0;
            bool interacting = usable && body.inputBank.interact.down && body.inventory.accessibleEquipmentSetCount > 1;
            // The aim point is recomputed on every usable tick; when not usable, Valid is false
            // and Point is reset to default.
            context.Valid = usable && FindPoint(body, out context.Point);
            // With usable false the gate closes, so switching equipment, losing authority or dying
            // drops aim without firing.
            context.Gate.Step(usable, usable && body.inputBank.activateEquipment.justPressed, usable && body.inputBank.activateEquipment.down, context.Valid, interacting);
            // Only the local owner gets the rendered preview.
            if (context.Gate.Aiming && context.Valid)
            {
                // Created lazily and parented to the body; its lines use world coordinates, so the
                // parent's movement doesn't shift them.
                if (!context.Indicator) context.Indicator = RadiusIndicator.Create(body.transform);
                context.Indicator.Set(context.Point);
            }
            else if (context.Indicator) { Object.Destroy(context.Indicator.gameObject); context.Indicator = null; }
        }

        // Leave the middle justPressed check untouched and redirect the first and last to release-on-aim for ours
        // and native otherwise.
        [HarmonyPatch(typeof(EquipmentSlot), nameof(EquipmentSlot.MyFixedUpdate)), HarmonyTranspiler]
        static IEnumerable<CodeInstruction> ReleaseInsteadOfPress(IEnumerable<CodeInstruction> instructions)
        {
            var code = new List<CodeInstruction>(instructions);
            var getter = AccessTools.PropertyGetter(typeof(InputBankTest.ButtonState), nameof(InputBankTest.ButtonState.justPressed));
            var release = AccessTools.Method(typeof(Targeting), nameof(ActivationPressed));
            var checks = new List<int>();
            for (int i = 0; i < code.Count; i++) if (code[i].Calls(getter)) checks.Add(i);
            // Throwing here makes Harmony fail the patch instead of rewiring the wrong checks when
            // the method has other than three such calls.
            if (checks.Count != 3) throw new System.InvalidOperationException("Equipment input changed: expected three justPressed checks; refusing an unsafe patch.");
            // Starting from the last entry and stepping by two visits indices 2 and 0. Working
            // backward keeps the earlier index valid after each insert.
            for (int i = checks.Count - 1; i >= 0; i -= 2)
            {
                int at = checks[i];
                // The new ldarg.0 takes over the call's labels and exception blocks, so any jump
                // into the check still loads the slot first.
                var owner = new CodeInstruction(OpCodes.Ldarg_0); owner.labels.AddRange(code[at].labels); code[at].labels.Clear();
                owner.blocks.AddRange(code[at].blocks); code[at].blocks.Clear(); code.Insert(at, owner);
                // The button reference already on the stack becomes ActivationPressed's ref
                // argument, and the loaded slot becomes its second argument.
                code[at + 1].opcode = OpCodes.Call; code[at + 1].operand = release;
            }
            return code;
        }
        static bool ActivationPressed(ref InputBankTest.ButtonState button, EquipmentSlot slot)
        {
            // These patches are global. Other slots, and valid Interact swap gestures, retain exact native inspection.
            if (!IsOurs(slot)) return button.justPressed;
            CharacterBody body = slot.characterBody;
            // Uses the same interact-with-several-sets test as BeforeTick, so the gate and this
            // check agree on when swapping takes precedence.
            if (body.inputBank.interact.down && body.inventory.accessibleEquipmentSetCount > 1) return button.justPressed;
            return For(slot).Gate.Fire;
        }
        internal static bool FindPoint(CharacterBody body, out Vector3 point)
        {
            point = default;
            if (!body || !body.inputBank) return false;
            Ray ray = body.inputBank.GetAimRay();
            // The aim ray reaches up to 200m against world geometry only. Surfaces with normal.y
            // under .35, steeper than about 69.5 degrees, are rejected.
            if (!Physics.Raycast(ray, out RaycastHit hit, Rules.MaxRange, LayerIndex.world.mask, QueryTriggerInteraction.Ignore) || hit.normal.y < .35f) return false;
            point = hit.point; return true;
        }
    }

    internal sealed class RadiusIndicator : MonoBehaviour
    {
        const int Segments = 96;
        LineRenderer ring, crossA, crossB;
        internal static RadiusIndicator Create(Transform owner)
        {
            GameObject root = new GameObject("UES Bombardment Radius Preview");
            root.transform.SetParent(owner, false);
            RadiusIndicator indicator = root.AddComponent<RadiusIndicator>();
            indicator.ring = indicator.Line("Radius", Segments, true, .16f);
            indicator.crossA = indicator.Line("CrosshairA", 2, false, .12f);
            indicator.crossB = indicator.Line("CrosshairB", 2, false, .12f);
            return indicator;
        }
        LineRenderer Line(string name, int count, bool loop, float width)
        {
            GameObject go = new GameObject(name); go.transform.SetParent(transform, false); LineRenderer render = go.AddComponent<LineRenderer>();
            render.sharedMaterial = Visuals.LineMaterial; render.useWorldSpace = true; render.loop = loop; render.positionCount = count; render.startWidth = render.endWidth = width;
            render.startColor = render.endColor = new Color(.35f, .9f, 1f, .95f);
            render.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off; render.receiveShadows = false;
            return render;
        }
        internal void Set(Vector3 point)
        {
            for (int i = 0; i < Segments; i++)
            {
                float angle = i * Mathf.PI * 2f / Segments;
                // Each point lies 24m from the aim point in the horizontal plane and is then
                // dropped to the ground, so the ring follows the terrain.
                Vector3 edge = point + new Vector3(Mathf.Cos(angle), 0f, Mathf.Sin(angle)) * Rules.Radius;
                ring.SetPosition(i, Ground(edge));
            }
            // Each crosshair arm extends 1.5m to either side, giving 3m across.
            crossA.SetPosition(0, Ground(point + Vector3.left * 1.5f)); crossA.SetPosition(1, Ground(point + Vector3.right * 1.5f));
            crossB.SetPosition(0, Ground(point + Vector3.back * 1.5f)); crossB.SetPosition(1, Ground(point + Vector3.forward * 1.5f));
        }
        static Vector3 Ground(Vector3 point)
        {
            // Probes from 8m above down 24m, that is to 16m below. A miss keeps the original
            // height, and either result is lifted 0.12m.
            Vector3 high = point + Vector3.up * 8f;
            if (!Physics.Raycast(high, Vector3.down, out RaycastHit hit, 24f, LayerIndex.world.mask, QueryTriggerInteraction.Ignore)) return point + Vector3.up * .12f;
            return hit.point + Vector3.up * .12f;
        }
    }

    internal static class TestCommand
    {
        [ConCommand(commandName = "ues_bombardment", flags = ConVarFlags.SenderMustBeServer, helpText = "Host only, during a run: equip UES Orbital Bombardment for testing. Replaces active equipment.")]
        static void Equip(ConCommandArgs args)
        {
            // Only the server acts; outside a run, or without a sender inventory, it just prints a
            // message.
            if (!NetworkServer.active || !Run.instance || !args.senderMaster || !args.senderMaster.inventory) { MonoBehaviour.print("ues_bombardment requires a host player in an active run."); return; }
            Inventory inventory = args.senderMaster.inventory;
            EquipmentLocation location = inventory.activeEquipmentLocation;
            // Overwrites whatever equipment sits at the inventory's active location.
            inventory.SetEquipmentIndex(Plugin.Equipment.equipmentIndex, ref location);
        }
    }
}
