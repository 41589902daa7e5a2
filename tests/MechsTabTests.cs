/*
 * Checks the mechs tab: rows grouped by mod and then by kind, collapsing, right-drag reordering,
 * column sorting, the window size, and save and load. Labels runs one frame and keeps, in printed
 * order, each output line ending in one of the given row labels, so the result shows which rows
 * are drawn and in what order. SelectedByFirstLifterRow clears the selection, clicks the first
 * "Lifter" row and returns what was selected, which tells which lifter is on top.
 */
using System.Linq;
using RimWorld;
using UnityEngine;
using Verse;
using Xunit;

namespace BetterMechRank.Tests
{
    public class MechsTabTests
    {
        private static string[] Labels(World world, params string[] rows) => world.Run("frame").Split('\n').Select(line => rows.FirstOrDefault(line.EndsWith)).Where(row => row != null).ToArray();

        private static string SelectedByFirstLifterRow(World world)
        {
            Find.Selector.ClearSelection();
            return world.Click(world.At("Lifter")).Trim();
        }

        [Fact]
        public void MechsAreGroupedByModThenByKind()
        {
            World world = new World("mod example.moremechs More Mechs", "mod ludeon.rimworld Core", "mod ludeon.rimworld.biotech Biotech",
                "mech Mech_Hauler hauler example.moremechs 1", "mech Mech_Militor militor ludeon.rimworld.biotech 1", "mech Mech_Lifter Lifter ludeon.rimworld 1", "mech Mech_Agrihand agrihand ludeon.rimworld.biotech 1");

            // The expansion's mechs count under Core, so Core shows 3. The other mod's group comes
            // after it, and kinds are in alphabetical order inside each group.
            Assert.Equal(new[] { "Core (3)", "Agrihand (1)", "Agrihand", "Lifter (1)", "Lifter", "Militor (1)", "Militor", "More Mechs (1)", "Hauler (1)", "Hauler" },
                Labels(world, "Core (3)", "Agrihand (1)", "Agrihand", "Lifter (1)", "Lifter", "Militor (1)", "Militor", "More Mechs (1)", "Hauler (1)", "Hauler"));
        }

        [Fact]
        public void OtherTablesAreDrawnUnchanged()
        {
            new World();
            // The table reuses the Mechs columns under another def name. The expected calls are
            // the header and one label per mech, with no group rows.
            PawnTableDef animals = new PawnTableDef { defName = "Animals", columns = PawnTableDefOf.Mechs.columns };
            PawnTable table = new PawnTable(animals, () => Find.CurrentMap.mapPawns.SpawnedColonyMechs, 1000, 1000);
            Event.current = new Event { type = EventType.Repaint };
            GUI.Calls.Clear();

            table.PawnTableOnGUI(default);

            Assert.Equal(new[] { "Name", "Lifter", "Lifter", "Militor", "Hauler" }, GUI.Calls.Select(call => call.What));
        }

        [Fact]
        public void ALeftClickOnAGroupRowCollapsesAndExpandsItAndTheWindowResizes()
        {
            World world = new World();
            float height = world.Drawn("Name")[0].y;

            world.Click(world.At("Core (3)"));
            Assert.Empty(world.Drawn("Lifter (2)"));
            // Collapsing Core moves the Name header down by 146 px and shrinks the window to 209
            // px tall.
            Assert.Equal(height + 146f, world.Drawn("Name")[0].y);
            Assert.Contains("window size 217 x 209", world.Run("frame"));

            world.Click(world.At("Core (3)"));
            Assert.Single(world.Drawn("Lifter (2)"));
            world.Click(world.At("Lifter (2)"));
            Assert.Equal(new[] { "Core (3)", "Lifter (2)", "Militor (1)", "Militor" }, Labels(world, "Core (3)", "Lifter (2)", "Lifter", "Militor (1)", "Militor"));
        }

        [Fact]
        public void ARightDragReordersModsKindsAndMechsAndAQuickClickMovesNothing()
        {
            World world = new World();
            string[] rows = { "Core (3)", "Lifter (2)", "Militor (1)", "More Mechs (1)" };
            string first = SelectedByFirstLifterRow(world);

            // A 0-second drag moves nothing, so the same lifter stays on top.
            world.RightDrag(world.At("Lifter", 1), world.At("Lifter", 0) - new Vector2(0f, 5f), 0f);
            Assert.Equal(first, SelectedByFirstLifterRow(world));

            world.RightDrag(world.At("More Mechs (1)"), world.At("Core (3)") - new Vector2(0f, 5f));
            world.RightDrag(world.At("Militor (1)"), world.At("Lifter (2)") - new Vector2(0f, 5f));
            Assert.Equal(new[] { "More Mechs (1)", "Core (3)", "Militor (1)", "Lifter (2)" }, Labels(world, rows));

            world.RightDrag(world.At("Lifter", 1), world.At("Lifter", 0) - new Vector2(0f, 5f));
            // A full drag of the second lifter above the first changes which lifter is on top.
            Assert.NotEqual(first, SelectedByFirstLifterRow(world));
        }

        [Fact]
        public void AColumnSortOverridesTheSavedMechOrderAndADropClearsIt()
        {
            World world = new World();
            string first = SelectedByFirstLifterRow(world);
            world.RightDrag(world.At("Lifter", 0), world.At("Lifter", 1) + new Vector2(0f, 5f));
            string second = SelectedByFirstLifterRow(world);
            Assert.NotEqual(first, second);

            // Clicking the Name column sorts the rows, which puts the first order back over the
            // dragged one.
            world.Click(world.At("Name"));
            Assert.Equal(first, SelectedByFirstLifterRow(world));

            // Any drop clears the column sort, and the dragged order shows again.
            world.RightDrag(world.At("Militor (1)"), world.At("Lifter (2)") - new Vector2(0f, 5f));
            Assert.Equal(second, SelectedByFirstLifterRow(world));
        }

        [Fact]
        public void TheWindowHeightIsClampedToTheScreen()
        {
            World world = new World(World.Colony.Concat(Enumerable.Repeat("mech Mech_Lifter lifter ludeon.rimworld.biotech 3", 40)).ToArray());

            // Forty more lines of three lifters each would overflow the 1080 px screen, so the
            // height stops at 1045.
            Assert.Contains("window size 217 x 1045", world.Run("frame"));
        }

        [Fact]
        public void CollapsedGroupsAndOrdersSurviveASaveAndALoad()
        {
            World world = new World();
            string file = System.IO.Path.GetTempFileName();
            world.Click(world.At("Militor (1)"));
            world.RightDrag(world.At("More Mechs (1)"), world.At("Core (3)") - new Vector2(0f, 5f));
            world.Run("save " + file);
            // These changes happen after the save, so the load must undo both.
            world.Click(world.At("Militor (1)"));
            world.RightDrag(world.At("Core (3)"), world.At("More Mechs (1)") - new Vector2(0f, 5f));

            world.Run("load " + file);

            Assert.Equal(new[] { "More Mechs (1)", "Core (3)", "Militor (1)" }, Labels(world, "More Mechs (1)", "Core (3)", "Militor (1)", "Militor"));
        }
    }
}
