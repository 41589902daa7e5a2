/*
 * Checks that starting a World patches the three hooked methods under the mod's Harmony id and
 * draws both the tab and the gizmo, and that the line reader prints an error for an unknown line
 * or mod and keeps reading.
 */
using System.Linq;
using HarmonyLib;
using RimWorld;
using Xunit;

namespace BetterMechRank.Tests
{
    public class StartTests
    {
        [Fact]
        public void StartingTheGameAppliesTheThreePatches()
        {
            World world = new World();

            foreach (var method in new[] { AccessTools.Method(typeof(PawnTable), "PawnTableOnGUI"), AccessTools.PropertyGetter(typeof(MainTabWindow_PawnTable), "RequestedTabSize"), AccessTools.Method(typeof(MechanitorControlGroupGizmo), "GizmoOnGUI") })
            {
                // Owners lists the Harmony id of every patch on the method.
                Patches patches = Harmony.GetPatchInfo(method);
                Assert.Contains("ZalbeZa.BetterMechRank", patches.Owners);
            }
            Assert.Single(world.Drawn("Core (3)"));
            Assert.Single(world.Drawn("Group 1"));
        }

        [Fact]
        public void UnknownLinesAndModsPrintAnErrorAndTheRunGoesOn()
        {
            World world = new World("mod ludeon.rimworld.biotech Biotech");

            // The mech of the unknown mod is not added. Only the lifter is added, and "groups"
            // then lists it as group 1's only mech.
            string[] printed = world.Run("fly", "mech Mech_Ghost ghost example.unknown 1", "mech Mech_Lifter lifter ludeon.rimworld.biotech 1", "groups").Split('\n');

            Assert.Equal("error: unknown line: fly", printed[0]);
            Assert.Equal("error: unknown mod: example.unknown", printed[1]);
            string lifter = world.Program.Mechanitor.controlGroups[0].MechsForReading.Single().ThingID;
            Assert.Equal("added " + lifter, printed[2]);
            Assert.Equal("Group 1: " + lifter, printed[3]);
        }
    }
}
