/*
 * Checks how the equipment enters play outside its own use: its weight in a basic drop table next
 * to a native equipment, and the ues_bombardment console command. Without a Run the command
 * answers with an error and leaves the held equipment alone; once a Run exists it equips the host
 * with one charge.
 */
using System.Linq;
using RoR2;
using UnityEngine;
using Xunit;

namespace UESOrbitalBombardment.Tests
{
    public sealed class ConsoleAndDropTests : Game
    {
        [Fact]
        public void Drop_tables_weigh_the_equipment_at_a_tenth()
        {
            BasicPickupDropTable table = ScriptableObject.CreateInstance<BasicPickupDropTable>();
            table.GenerateWeightedSelection();
            // Finds the one selector choice whose pickup is the named equipment; Single throws if
            // the table lists it twice or not at all.
            float Weight(string name) => Enumerable.Range(0, table.selector.Count).Select(table.selector.GetChoice).Single(choice => choice.value.pickupIndex == PickupCatalog.FindPickupIndex(EquipmentCatalog.FindEquipmentIndex(name))).weight;
            Assert.Equal(.1f, Weight("UESOrbitalBombardment"));
            Assert.Equal(1f, Weight("CommandMissile"));
        }

        [Fact]
        public void Console_command_is_refused_outside_a_run_and_equips_the_host_in_one()
        {
            CharacterBody player = Player("CommandMissile");
            Assert.Equal("ues_bombardment requires a host player in an active run.", Output(() => RoR2.Console.SubmitCmd(player.master, "ues_bombardment")).Trim());
            Assert.Equal(EquipmentCatalog.FindEquipmentIndex("CommandMissile"), player.inventory.GetEquipmentIndex());
            new GameObject("Run").AddComponent<Run>();
            RoR2.Console.SubmitCmd(player.master, "ues_bombardment");
            Assert.Equal(Plugin.Equipment.equipmentIndex, player.inventory.GetEquipmentIndex());
            Assert.Equal(1, Charges(player));
        }
    }
}
