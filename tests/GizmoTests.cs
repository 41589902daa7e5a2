/*
 * Checks the mechanitor's control group gizmos. Each case builds a World, feeds it mouse input,
 * and reads back the recorded GUI calls (kind, rect, text) to check the grid layout, group names,
 * tooltips, disabling, and what clicks and right drags do to the groups. Group numbers start at 1,
 * as in the gizmo labels. Portrait turns a mech into a point inside its drawn portrait.
 */
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using RimWorld;
using UnityEngine;
using Verse;
using Xunit;
using static System.FormattableString;

namespace BetterMechRank.Tests
{
    public class GizmoTests
    {
        private readonly World world = new World();

        /// <summary>
        /// Index 1 reads controlGroups[0], so Group(4) is the fourth group.
        /// </summary>
        private List<Pawn> Group(int index) => world.Program.Mechanitor.controlGroups[index - 1].MechsForReading;

        /// <summary>
        /// across and down are fractions of the mech's first recorded portrait rect: 0.5, 0.5 is
        /// its centre, and 0.2, 0.7 is low on its left side.
        /// </summary>
        private Vector2 Portrait(Pawn mech, float across = 0.5f, float down = 0.5f)
        {
            Rect rect = world.Drawn("Portrait " + mech.ThingID)[0];
            return new Vector2(rect.x + rect.width * across, rect.y + rect.height * down);
        }

        [Fact]
        public void PortraitsAreLaidInTheGridWithARedBackForUncontrolledMechs()
        {
            world.Run(Enumerable.Repeat("mech Mech_Lifter lifter ludeon.rimworld.biotech 1", 3).ToArray());

            // Group 1 holds five mechs after the three lifters join. Their portraits are 23 px
            // squares stepping 23 px right from x 17.5 at y 1096, so the third is at x 63.5.
            Assert.Equal(Enumerable.Range(0, 5).Select(i => new Rect(17.5f + i * 23f, 1096f, 23f, 23f)), Group(1).Select(mech => world.Drawn("Portrait " + mech.ThingID).Single()));
            // The only red back drawn is the one behind the second mech of group 2.
            Assert.Equal(world.Drawn("Portrait " + Group(2)[1].ThingID), GUI.Calls.Where(call => call.Kind == "DrawRectFast").Select(call => call.Rect));
            Assert.Equal(2, world.Drawn("(NoMechs)").Count);
            // Two of the four gizmos draw the grayscale background here; once the mechanitor is
            // downed, all four do.
            Assert.Equal(2, world.Drawn("UI/Widgets/DesButBG [GrayscaleGUI]").Count);
        }

        [Fact]
        public void MergedGroupsAreNamedTogether()
        {
            List<MechanitorControlGroup> groups = world.Program.Mechanitor.controlGroups;
            MechanitorControlGroupGizmo gizmo = new MechanitorControlGroupGizmo(groups[1]);
            ((List<MechanitorControlGroup>)AccessTools.Field(typeof(MechanitorControlGroupGizmo), "mergedControlGroups").GetValue(gizmo)).AddRange(new[] { groups[3], groups[0] });
            // Draw calls are only recorded on a repaint, and clearing the list first leaves only
            // this gizmo's calls.
            Event.current = new Event { type = EventType.Repaint };
            GUI.Calls.Clear();

            gizmo.GizmoOnGUI(default, 130f, new GizmoRenderParms());

            Assert.Contains(GUI.Calls, call => call.What == "Groups 2, 1, 4");
        }

        [Fact]
        public void TheTooltipListsEachMechsEnergyAndWhyTheGizmoIsDisabled()
        {
            world.Run("up 20 1120 0", "frame");
            // Energy shows as a percent, with the untranslated key after it.
            Assert.Contains(" - Lifter (100% EnergyLower)\n - Lifter (100% EnergyLower)", GUI.Calls.Single(call => call.Kind == "Tip").What);

            world.Program.Mechanitor.Pawn.Downed = true;

            Assert.Equal(4, world.Drawn("UI/Widgets/DesButBG [GrayscaleGUI]").Count);
            Assert.Contains("DisabledCommand: MechanitorDowned", GUI.Calls.Single(call => call.Kind == "Tip").What);
            // Disabled, the settings button opens nothing.
            Assert.DoesNotContain("opened", world.Click(world.At("UI/Icons/MechRechargeSettings")));
        }

        [Fact]
        public void TheButtonsOpenTheRechargeSettingsAndTheWorkModeMenu()
        {
            Assert.StartsWith("opened: Dialog_RechargeSettings\n", world.Click(world.At("UI/Icons/MechRechargeSettings")));
            // A press at this point opens the work mode menu, and gizmo 1 reports OpenedFloatMenu.
            Assert.StartsWith("opened: FloatMenu\ngizmo 1: OpenedFloatMenu\n", world.Run("down 95 1074 0"));
        }

        [Fact]
        public void ClicksSelectTheGroupOneMechOrOneMore()
        {
            Assert.StartsWith($"selected: {Group(1)[0]}, {Group(1)[1]}\n", world.Click(world.At("Group 1")));
            Assert.StartsWith($"selected: {Group(2)[0]}\n", world.Click(Portrait(Group(2)[0])));
            // Shift keeps the earlier selection and adds the clicked mech.
            Assert.StartsWith($"selected: {Group(2)[0]}, {Group(1)[1]}\n", world.Click(Portrait(Group(1)[1]), 0, "shift"));
        }

        [Fact]
        public void ARightDragReordersAGroupOrMovesAMechToAnotherAndAQuickClickMovesNothing()
        {
            Pawn first = Group(1)[0], second = Group(1)[1], militor = Group(2)[0], hauler = Group(2)[1];

            // A drag lasting 0 seconds counts as a quick click and moves nothing.
            world.RightDrag(Portrait(first), Portrait(second, 0.7f, 0.7f), 0f);
            Assert.Equal(new[] { first, second }, Group(1));

            // Dropped low on the target (0.7 down), the dragged mech lands after it. Dropped high
            // (0.2 down), it lands before it, as the next two steps show.
            world.RightDrag(Portrait(first), Portrait(second, 0.2f, 0.7f));
            Assert.Equal(new[] { second, first }, Group(1));
            world.RightDrag(Portrait(first), Portrait(second, 0.2f, 0.2f));
            Assert.Equal(new[] { first, second }, Group(1));

            world.RightDrag(Portrait(militor), Portrait(second, 0.2f, 0.2f));
            // The second "(NoMechs)" label belongs to group 4, so the hauler moves there and group
            // 2 is left empty.
            world.RightDrag(Portrait(hauler), world.At("(NoMechs)", 1));
            Assert.Equal(new[] { first, militor, second }, Group(1));
            Assert.Empty(Group(2));
            Assert.Equal(new[] { hauler }, Group(4));

            // A drop far outside every gizmo, followed by a right click on an empty group, leaves
            // group 1 as it was.
            world.RightDrag(Portrait(first), new Vector2(700f, 500f));
            world.Click(world.At("(NoMechs)"), 1);
            Assert.Equal(new[] { first, militor, second }, Group(1));
        }

        [Fact]
        public void WhileDraggingTheDropLineIsDrawn()
        {
            Vector2 from = Portrait(Group(1)[0]);
            Rect target = world.Drawn("Portrait " + Group(1)[1].ThingID)[0];
            Vector2 to = new Vector2(target.x + 5f, target.y + 5f);
            world.RightHold(from, to);

            // The drop line is 2 px wide, stands at the target's left edge, and spans its full
            // height.
            Assert.Equal(new[] { new Rect(target.x, target.y, 2f, target.height) }, world.Drawn("RGBA(0.95, 0.82, 0.35, 1)"));
            // Releasing the button ends the held drag.
            world.Run(Invariant($"up {to.x} {to.y} 1"));
        }
    }
}
